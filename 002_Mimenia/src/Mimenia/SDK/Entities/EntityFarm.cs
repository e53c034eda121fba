namespace Mimenia.SDK.Entities
{
	// A field or an animal pen. The FarmBarnAnimatorsController of its view animates the crops or
	// the animals and says which it holds; animals wander the zones of the UnitPathMono in the
	// view. AnimatorName names the crop's clips ("grow_{name}_{stage}", "ready_{name}", ...), the
	// entity's own name unless the controller sets one.
	public class EntityFarm : EntityProducer
	{
		public bool IsAnimal
		{
			get
			{
				FarmBarnAnimatorsController controller = GetViewComponentInChildren<FarmBarnAnimatorsController>();
				return controller != null && controller.IsAnimal;
			}
		}

		public string AnimatorName
		{
			get
			{
				FarmBarnAnimatorsController controller = GetViewComponentInChildren<FarmBarnAnimatorsController>();
				return controller != null && !string.IsNullOrEmpty(controller.AnimatorName) ? controller.AnimatorName : EntityData.name;
			}
		}

		public UnitPath GetPath()
		{
			UnitPathMono path = GetViewComponentInChildren<UnitPathMono>();
			return path != null ? path.Path : null;
		}
	}
}
