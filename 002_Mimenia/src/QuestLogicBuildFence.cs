using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;

/// <summary>
/// Построить заборы
/// </summary>
[Serializable]
public class QuestLogicBuildFence : QuestLogicBuild
{
    public new const string Name = "Quests/BuildFence";
    public new const string Description = "Построить указанное количество заборов.";

    /// <summary>
    /// Counts houses that have a fence of Data's id (a fence is a house's, HouseFenceBuilder), so Data
    /// must be set; SelectionType and Category are ignored here.
    /// </summary>
    public override int GetProgress()
    {
        int _count = 0;
        foreach (var _entity in Player.Current.Entities.GetEntities(EntityCategory.House))
        {
            if (HouseFenceBuilder.Instance.FenceExists(_entity.ID, Data.id))
            {
                _count++;
            }
        }
        return _count;
    }
}
