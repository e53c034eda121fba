/*
 * Counts global quest completions of one QuestType, which defaults to Citizen, and completes after
 * Count of them. The counter is increased in CompleteCheck, saved under p and rechecked in
 * OnStart. Show points to the target of the manager matching the type.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

/// <summary>
/// Жители
/// </summary>
[Serializable]
public class QuestLogicQuestsComplete : QuestLogic
{
    public new const string Name = "Quests/CompleteQuests";
    public new const string Description = "Завершить определенное количество квестов указанного вида";

    protected int progress;
    /// <summary>
    /// Тип квеста
    /// </summary>
    [UnityEngine.SerializeField]
    private QuestType Type = QuestType.Citizen;
    /// <summary>
    /// Требуемое количество выполненных квестов
    /// </summary>
    public int Count = 5;

    protected override string Autoname()
    {
        return "CompleteQuests: " + Type + " x " + Count;
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        QuestManagerBasic.OnGlobalQuestComplete += CompleteCheck;
    }

    protected override void OnStart()
    {
        if (progress >= Count) Complete();
    }

    protected override void OnEnd()
    {
        QuestManagerBasic.OnGlobalQuestComplete -= CompleteCheck;
    }

    private void CompleteCheck(QuestManagerBasic _questManagerBasic, QuestInfo _questInfo)
    {
        // Null infos and other types are ignored.
        if (_questInfo == null || _questInfo.type != Type)
            return;
        // Increments before comparing, so with Count 5 the fifth matching completion calls
        // Complete; listeners are notified afterwards.
        if (++progress >= Count) Complete();
        onProgressUpdate.Execute();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize() + " x " + Count,
            Language.Get("QuestCompleteQuests_hint"),
            Icons.citizen.GetSprite(), progress, Count);
    }

    public override void Show()
    {
        QuestManagerBasic mng = null;
        // Picks the manager for the quest type; any other type leaves mng null and shows nothing.
        switch (Type)
        {
            case QuestType.Board:
                mng = Player.Current.GetComponent<QuestManagerBoard>();
                break;
            case QuestType.Boat:
                mng = Player.Current.GetComponent<QuestManagerBoat>();
                break;
            case QuestType.Citizen:
                mng = Player.Current.GetComponent<QuestManagerCitizen>();
                break;
        }

        if (mng == null)
            return;

        ShowObject(mng.GetTarget(null), false);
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
