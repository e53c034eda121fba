/*
 * Completes once the boat quest manager reports a full load, recording this in done under key d so
 * that a restored quest completes on start.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

/// <summary>
/// Загрузить корабль и отправить его
/// </summary>
[Serializable]
public class QuestLogicLoadShip : QuestLogic
{
    public new const string Name = "Quests/LoadShip";
    public new const string Description = "Полностью загрузить корабль и отправить его";

    private bool done;
    /// <summary>
    /// Kept so that OnEnd unsubscribes from the same manager instance.
    /// </summary>
    private QuestManagerBoat mng;

    protected override void OnStart()
    {
        mng = Player.Current.GetComponent<QuestManagerBoat>();
        // A saved done flag, or a player without the boat manager, completes the objective
        // immediately.
        if (done || mng == null)
        {
            Complete();
            return;
        }

        mng.onFullLoad += OnFullLoad;
    }

    private void OnFullLoad()
    {
        done = true;
        Complete();
    }

    protected override void OnEnd()
    {
        if (mng != null)
            mng.onFullLoad -= OnFullLoad;
    }

    public override JsonObject Serialize()
    {
        JsonObject json = base.Serialize();
        json["d"] = done;
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        done = JSONHelper.Get(_data, "d", false);
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this, Language.Get("QuestLoadShip"), Language.Get("QuestLoadShip_hint"), done);
    }

    public override void Show()
    {
        ShowObject(Player.Current.Entities.GetEntity("Desk_ship"), false);
    }
}
