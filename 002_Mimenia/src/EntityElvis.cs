using Mimenia.SDK.Quests;

// The festival's special customer: before the festival starts he asks for a number of quests,
// Required, from the citizen quest manager's ElvisFestRequirement (L is the player's level);
// Progress counts the ones done.
public class EntityElvis : EntityCitizen
{
	public int Progress { get; set; }

	public int Required
	{
		get
		{
			QuestManagerCitizen manager = Player.CitizenQuests;
			if (manager == null || manager.ElvisFestRequirement == null) return 0;
			try
			{
				B83.ExpressionParser.Expression expression = B83.ExpressionParser.Expression.Parse(manager.ElvisFestRequirement.Text);
				if (expression.Parameters.ContainsKey("L")) expression.Parameters["L"].Value = Player.level;
				return (int) expression.Value;
			}
			catch
			{
				return 0;
			}
		}
	}

	protected override void CompleteQuest()
	{
		base.CompleteQuest();
		Progress++;
	}
}
