namespace Mimenia.SDK.Tutorial
{
	// A step as its controller lists it (ITutorialStageController.GetStages).
	public interface ITutorialStage
	{
		bool IsComplete { get; }

		int GetCost();
	}
}
