/*
 * Item objective with four modes chosen by QuestKind. Collect and Spend keep their own counter,
 * which ItemCheck feeds from the player's item-change event and which is saved under key p. Store
 * and Bring read the current stock instead. Bring also listens for the owning quest being claimed
 * and then takes the items away. Completion is checked at start and after each change of the
 * tracked item, and both subscriptions are removed in OnQuestEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

using UnityEngine;

using Object = UnityEngine.Object;

/// <summary>
/// Собрать указанное количество предметов
/// </summary>
[Serializable]
public class QuestLogicCollect : QuestLogic
{
    public new const string Name = "Quests/Collect";
    public new const string Description = "Собрать указанное количество предметов. Разные варианты логики.";

    public enum Kind
    {
        /// <summary>
        /// Суммарно получить указанное количество предметов. Не обязательно иметь их на складе.
        /// </summary>
        Collect,
        /// <summary>
        /// Иметь на складе указанное количество предметов.
        /// </summary>
        Store,
        /// <summary>
        /// Набрать указанное количество предметов и отдать их квестодателю.
        /// </summary>
        Bring,
        /// <summary>
        /// Потратить указанное количество предметов
        /// </summary>
        Spend,
    }

    /// <summary>
    /// Тип квеста
    /// </summary>
    [Tooltip("Collect - Суммарно получить указанное количество предметов. Не обязательно иметь их на складе.\nStore - Иметь на складе указанное количество предметов.\nBring - Набрать указанное количество предметов и отдать их квестодателю.Spend - Потратить указанное количество предметов")]
    public Kind QuestKind;
    /// <summary>
    /// Требуемые предметы
    /// </summary>
    [Tooltip("Требуемые предметы")]
    public Item Item;
    /// <summary>
    /// Read only by Collect and Spend, although ItemCheck also adds to it for Store and Bring.
    /// </summary>
    private int progress;

    protected override string Autoname()
    {
        return "Collect: " +
               (Item != null && Item.Data != null ? Item.Data.name : "null");
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        if (QuestKind == Kind.Bring)
        {
            // Only Bring needs the claim event, because the items are removed when the quest is
            // handed in.
            CBQuestManager.OnQuestClaimed += OnClaim;
        }

        Player.Current.Items.ItemsUpdatedEvent += ItemCheck;
    }

    protected override void OnStart()
    {
        if (IsCompleted())
        {
            Complete();
        }
    }

    protected override void OnQuestEnd()
    {
        CBQuestManager.OnQuestClaimed -= OnClaim;
        Player.Current.Items.ItemsUpdatedEvent -= ItemCheck;
    }

    private void OnClaim(QuestData _questData, List<Item> _items)
    {
        QuestActions questActions = Root as QuestActions;
        // Matches the claim against the quest that owns this objective's root, so claims of other
        // quests leave the inventory alone.
        if (questActions != null && _questData == questActions.OwnerQuest)
        {
            // Removes the required count and unsubscribes at once, so the items are taken only
            // once for this objective.
            Player.Current.Items.RemoveItem(Item.id, (int)Item.Count, null, Mimenia.SDK.Plugins.StatisticTag.CBQuest);
            CBQuestManager.OnQuestClaimed -= OnClaim;
        }
    }

    private bool IsCompleted()
    {
        return GetProgress() >= (int)Item.Count;
    }

    private void ItemCheck(int _pId, int _pCount)
    {
        // Ignores other items and zero changes.
        if (_pId != Item.id || _pCount == 0) return;

        if (QuestKind == Kind.Spend)
        {
            // Spending arrives as a negative change, and negating it lets the positive-only sum
            // count spent items: a change of -5 adds 5, while gains are then skipped.
            _pCount = -_pCount;
        }

        if (_pCount > 0)
        {
            progress += _pCount;
        }

        if (IsCompleted())
        {
            Complete();
        }
        // Listeners are told after every change of the item, even losses that add nothing to the
        // counter.
        onProgressUpdate.Execute();
    }

    private int GetProgress()
    {
        switch (QuestKind)
        {
            case Kind.Collect:
            case Kind.Spend:
                {
                    return progress;
                }
            default:
                {
                    // Store and Bring measure the stock held right now, so losing items lowers
                    // their progress.
                    return Player.Current.Items.ItemCount(Item.id);
                }
        }
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("Quest" + QuestKind) + ": " + Item.name.CapitalLocalize() + " x " + Item.Count, GetItemHint(Item.Data),
            Item.Data.icon, GetProgress(), (int)Item.Count);
    }

    public override void Show()
    {
        if (QuestKind != Kind.Spend)
        {
            List<Extensions.Producer> _producers = Extensions.GetProducers(Item, Extensions.ProducerType.Everything);
            if (_producers.Count > 0)
            {
                GameObject _spawnZone = null;
                List<GameObject> _objects = new List<GameObject>(_producers.Count);
                foreach (var _producer in _producers)
                {
                    // Regular producers are preferred; a spawn zone is shown only when no other
                    // producer exists, and with several spawn zones the last one listed wins.
                    if (_producer.Type != Extensions.ProducerType.SpawnZone)
                        _objects.Add(_producer.Object);
                    else
                        _spawnZone = _producer.Object;
                }
                if (_objects.Count > 0)
                {
                    ShowObject(_objects);
                }
                else if (_spawnZone != null)
                {
                    ShowObject(_spawnZone);
                }
            }
            else
            {
                // With no producer on the map, the shop opens on the first entity type that can
                // produce the item.
                List<EntityData> _datas = Extensions.GetProducerTypes(Item);
                if (_datas.Count > 0)
                {
                    ShopWindow.Show(_datas[0]);
                }
            }
        }
        else
        {
            // For Spend, looks through every QuestManagerBasic subtype attached to the player for
            // a quest using this item and shows its target. If none is found, it falls back to the
            // citizen quest target.
            ScriptInfo _info = ScriptInfo.Get(typeof(Mimenia.SDK.Quests.QuestManagerBasic), false);
            foreach (var _type in _info.Subtypes)
            {
                var _test = Player.Current.GetComponent(_type) as Mimenia.SDK.Quests.QuestManagerBasic;
                if (_test == null)
                    continue;

                var _quest = _test.FindQuest(Item.Data);
                if (_quest != null)
                {
                    var _target = _test.GetTarget(_quest);
                    if (_target != null)
                    {
                        ShowObject(_target);
                        return;
                    }
                }
            }

            var _citizenTarget = Player.Current.CitizenQuests.GetTarget(null);
            if (_citizenTarget != null)
                ShowObject(_citizenTarget);
        }
    }

    public override JsonObject Serialize()
    {
        JsonObject json = base.Serialize();
        switch (QuestKind)
        {
            // Store and Bring save nothing here, since their progress is read live.
            case Kind.Collect:
            case Kind.Spend:
                {
                    json["p"] = progress;
                    break;
                }
        }

        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        // Progress is read back for every kind, after the base state.
        base.Deserialize(_data);
        progress = JSONHelper.Get(_data, "p", 0);
    }
}
