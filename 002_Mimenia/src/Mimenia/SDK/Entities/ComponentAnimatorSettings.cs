/*
 * Animator settings: the state an entity starts in, "idle" unless changed.
 */
namespace Mimenia.SDK.Entities
{
	public class ComponentAnimatorSettings : ComponentSettingsBase
	{
		public string DefaultState = "idle";
	}
}
