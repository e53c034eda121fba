/*
 * Counts completions reported through QuestManagerBasic.OnCompleteQuestType and completes after
 * Count of them, saving progress under p and pointing the player to the railway station.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

/// <summary>
/// Жителей ЖД
/// </summary>
[Serializable]
public class QuestLogicRailway : QuestLogic
{
    public new const string Name = "Quests/RailwayQuests";
    public new const string Description = "Выполнить определенное количество жд квестов";

    protected int progress;

    /// <summary>
    /// Тип квеста
    /// </summary>
    private QuestType Type = QuestType.Citizen;
    /// <summary>
    /// Требуемое количество выполненных квестов
    /// </summary>
    public int Count = 5;

    protected override string Autoname()
    {
        // Type is private, not serialized and only initialised to Citizen in this class, so the
        // name and the filter both use Citizen.
        return "CompleteQuests: " + Type + " x " + Count;
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        QuestManagerBasic.OnCompleteQuestType += CompleteCheck;
    }

    protected override void OnStart()
    {
        if (progress >= Count) Complete();
    }

    protected override void OnEnd()
    {
        QuestManagerBasic.OnCompleteQuestType -= CompleteCheck;
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
                                   Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize() + " x " + Count,
                                   Language.Get("QuestCompleteQuests_hint"),
                                   Icons.citizen.GetSprite(), progress, Count);
    }

    private void CompleteCheck(QuestType questType)
    {
        if (questType != Type)
            return;
        // Increments before comparing, so the Count-th matching completion calls Complete before
        // listeners are notified.
        if (++progress >= Count) Complete();
        onProgressUpdate.Execute();
    }

    public override void Show()
    {

        // Always shows the station, whatever the progress.
        ShowObject(RailwayStation.Instance.gameObject);
    }

    public override JsonObject Serialize()
    {
        JsonObject json = base.Serialize();
        json["p"] = progress;
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        progress = JSONHelper.Get(_data, "p", 0);
    }
}
