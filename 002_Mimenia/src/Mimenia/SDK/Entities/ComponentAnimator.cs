/*
 * Animator component type, named "ANIM" for short and "Animator" in full.
 */
namespace Mimenia.SDK.Entities
{
	public class ComponentAnimator : ComponentBase<ComponentAnimatorSettings, ComponentAnimatorData>
	{
		public override string NameShort()
		{
			return "ANIM";
		}

		public override string NameFull()
		{
			return "Animator";
		}
	}
}
