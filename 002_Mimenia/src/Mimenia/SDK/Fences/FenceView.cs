using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Fences
{
	// The look of one fence tile. HouseFenceBuilder makes it a gate (SetDoor) or a plain piece
	// (SetFence) as it builds the fence, then calls Set on every tile once all exist. A tap on a
	// tile selects its fence for deletion.
	public class FenceView : MonoBehaviour, IClickable
	{
		public Sprite FenceSprite;
		public Sprite DoorSprite;

		public FenceTile Tile { get; set; }

		public bool IsDoor { get; private set; }

		// A gate opens with the Animator's "openGate" state, so a tile whose Animator has no
		// controller cannot show one and stays a gap.
		public bool SetDoor()
		{
			Animator animator = GetComponent<Animator>();
			if (animator == null || animator.runtimeAnimatorController == null) return false;
			IsDoor = true;
			return true;
		}

		public void SetFence()
		{
			IsDoor = false;
			Animator animator = GetComponent<Animator>();
			if (animator != null) animator.enabled = false;
		}

		// Shows the chosen piece: the gate or fence sprite, mirrored for tiles on the left or right
		// side of a cell so the pieces run along the side they stand on.
		public void Set()
		{
			SpriteRenderer sprite = GetComponent<SpriteRenderer>();
			if (sprite == null) return;

			Sprite chosen = IsDoor ? DoorSprite : FenceSprite;
			if (chosen != null) sprite.sprite = chosen;
			if (Tile != null) sprite.flipX = Tile.Direction == Direction.LEFT || Tile.Direction == Direction.RIGHT;
		}

		public void OnTap()
		{
			if (HouseFenceBuilder.Instance != null) HouseFenceBuilder.Instance.OnClick(this);
		}
	}
}
