using UnityEngine;

// Animator ids. The state names are the field names; the id* parameter names are not in the code.
public static class Hash
{
	public static readonly int stay_hello = Animator.StringToHash("stay_hello");
	public static readonly int stay_wait = Animator.StringToHash("stay_wait");
	public static readonly int stay_3 = Animator.StringToHash("stay_3");
	public static readonly int stay_joy = Animator.StringToHash("stay_joy");
	public static readonly int walk = Animator.StringToHash("walk");
	public static readonly int Hello = Animator.StringToHash("Hello");
	public static readonly int idMove = Animator.StringToHash("move");
	public static readonly int idSpeed = Animator.StringToHash("speed");
	public static readonly int idDead = Animator.StringToHash("dead");
	public static readonly int idAttack = Animator.StringToHash("attack");
}
