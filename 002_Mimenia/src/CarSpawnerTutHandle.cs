/*
 * Tutorial step that turns the car spawner on or off from its IsEnabled field, then completes at
 * once.
 */
using Mimenia.SDK.Tutorial;


public class CarSpawnerTutHandle : TutorialAction
{
	public const string Name = "CB/CarSpawnerStatus";
	
	public bool IsEnabled = true;
	
	protected override void Begin()
	{
		CarSpawner.Instance.IsEnabled = IsEnabled;
		Complete();
	}
}
