/*
 * Counts completed quests whose owner id equals Target's id, and completes after Count of them.
 * Progress is saved under p, and both OnQuestBegin and OnStart complete at once when it already
 * meets Count. With IgnoreTimeouts set, a citizen whose MainGenerator is Target is given a new
 * quest when it fires the sold event, as long as the count is unmet.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

/// <summary>
/// Выполнить определенное количество заданий у жителей
/// </summary>
[Serializable]
public class QuestLogicCompleteTasks : QuestLogic
{
    public new const string Name = "Quests/CompleteTasks";
    /// <summary>
    /// Требуемый тип задания
    /// </summary>
    public TaskData Target;
    /// <summary>
    /// Требуемое количество заданий
    /// </summary>
    public int Count = 1;
    /// <summary>
    /// Ignore skips
    /// </summary>
    public bool IgnoreTimeouts;

    private int Progress;
    
    protected override void OnQuestBegin()
    {
        // Returns before subscribing, so an objective that is already met listens to nothing.
        if (Progress >= Count)
        {
            Complete();
            return;
        }
        QuestManagerBasic.OnGlobalQuestComplete += CheckComplete;
        if (IgnoreTimeouts)
        {
            EntityCitizen.OnGlobalSold += Refresh;
        }
    }

    protected override void OnEnd()
    {
        QuestManagerBasic.OnGlobalQuestComplete -= CheckComplete;
        if (IgnoreTimeouts)
        {
            EntityCitizen.OnGlobalSold -= Refresh;
        }
    }

    private void Refresh(EntityCitizen _entityCitizen, QuestInfo _questInfo)
    {
        if (_entityCitizen.MainGenerator == Target && Progress < Count)
        {
            _entityCitizen.GiveQuest();
        }
    }

    private void CheckComplete(QuestManagerBasic _questManagerBasic, QuestInfo _questInfo)
    {
        // Only completions owned by Target count, and each adds exactly one.
        if (_questInfo.OwnerID != Target.id) return;
        Progress++;
        onProgressUpdate.Execute();
        if (Progress >= Count)
        {
            Complete();
        }
    }

    protected override void OnStart()
    {
        if (Progress >= Count)
        {
            Complete();
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestCompleteTasks", Target.name.CapitalLocalize()), Target.icon, Progress, Count);
    }

    public override void Show()
    {
        var _citizens = Player.Active.Entities.GetEntities<EntityCitizen>();
        // Comparing r to l sorts citizens that currently hold a quest first, so a matching citizen
        // with an active task is shown before an idle one.
        _citizens.Sort((l, r) => (r.Quest != null).CompareTo(l.Quest != null));

        foreach (var _citizen in _citizens)
        {
            if (_citizen.MainGenerator == Target)
            {
                ShowObject(_citizen, false);
                break;
            }
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject json = base.Serialize();
        json["p"] = Progress;
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        Progress = JSONHelper.Get(_data, "p", 0);
    }
}
