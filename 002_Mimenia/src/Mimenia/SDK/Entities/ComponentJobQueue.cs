/*
 * Job queue component type, named "JOB", with its update run once per second through
 * ComponentUpdate.
 */
namespace Mimenia.SDK.Entities
{
	[ComponentUpdate(UpdateEvent.PerSecond)]
	public class ComponentJobQueue : ComponentBase<ComponentJobQueueSettings, ComponentJobQueueData>
	{
		public override string NameShort()
		{
			return "JOB";
		}

		public override string NameFull()
		{
			return "Job Queue";
		}
	}
}
