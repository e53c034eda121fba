using UnityEngine;

// An animal or figure living in a building's yard (MapObject.Type.YardUnit): while enabled it
// wanders the yard, along the zones of a UnitPathMono in its parents when there is one, or else
// at random inside YardSize around where it was placed.
public class YardUnit : Unit
{
	public Vector2 YardSize = new Vector2(2f, 2f);

	public float Speed = 0.5f;

	private Vector3 home;
	private bool homeSet;

	protected override float GetSpeed()
	{
		return Speed;
	}

	protected virtual void OnEnable()
	{
		if (Trans == null) Trans = transform;
		if (!homeSet)
		{
			home = Trans.localPosition;
			homeSet = true;
		}
		if (appearance == null) InitManual();

		UnitPathMono path = GetComponentInParent<UnitPathMono>();
		if (path != null && !path.Path.IsEmtpy())
			MoveAround(path.Path);
		else
			MoveAround(home, YardSize);
	}
}
