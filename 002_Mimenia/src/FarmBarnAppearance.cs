using UnityEngine;

// The look of a farm animal walking its pen: it faces the way it walks (the sprite root is
// mirrored when heading left) and runs the animator's walk flag while on the move.
public class FarmBarnAppearance : MonoBehaviour
{
	public Animator animator;

	// The node that is mirrored; the object itself when unset.
	public Transform FlipNode;

	public string MoveFlag = "IsMoving";

	public void OnMove(Vector3 _target, Vector3 _start)
	{
		Vector3 direction = _target - _start;
		Transform node = FlipNode != null ? FlipNode : transform;
		if (Mathf.Abs(direction.x) > 0.01f)
		{
			Vector3 scale = node.localScale;
			scale.x = Mathf.Abs(scale.x) * (direction.x < 0f ? -1f : 1f);
			node.localScale = scale;
		}
		SetMoving(true);
	}

	public void OnStop()
	{
		SetMoving(false);
	}

	private void SetMoving(bool _moving)
	{
		if (animator != null && animator.runtimeAnimatorController != null && !string.IsNullOrEmpty(MoveFlag))
			animator.SetBool(MoveFlag, _moving);
	}
}
