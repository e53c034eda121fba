/*
 * Completes when one particular map area becomes unlocked. The area is kept as AreaIndex and
 * resolved through AreaManager by the Target property. In Auto mode, SelectArea picks the cheapest
 * locked area below the player's level when the quest begins or objectives are initialised. In
 * Manual mode, AreaIndex is the configured value. Completion comes from OnStart if the area is
 * already unlocked, or else from the global Area unlock event, which is subscribed in OnQuestBegin
 * and removed in OnEnd.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Items;

/// <summary>
/// Купить территорию
/// </summary>
[Serializable]
public class QuestLogicBuyArea : QuestLogic
{
    public new const string Name = "Quests/BuyArea";
    public new const string Description = "Купить определённую территорию";

    public enum SelectionKind
    {
        /// <summary>
        /// Выбор зоны покупки вручную
        /// </summary>
        [UnityEngine.Tooltip("Выбор зоны покупки вручную")]
        Manual,
        /// <summary>
        /// Выбирает самую дешевую ещё не купленную зону
        /// </summary>
        [UnityEngine.Tooltip("Выбирает самую дешевую ещё не купленную зону")]
        Auto,
    }

    public SelectionKind Kind;
    public int AreaIndex = -1;
    public ItemFloat[] RewardPerCoin = new ItemFloat[0];

    private Area Target
    {
        get { return AreaManager.instance[AreaIndex]; }
        // Null maps to -1, so a failed auto selection leaves no target and ShouldAbandon returns
        // true.
        set { AreaIndex = value != null ? value.Index : -1; }
    }

    public override Item[] GetBonusReward()
    {
        if (RewardPerCoin.Length == 0 || Target == null) return null;
        // Scales RewardPerCoin by the target area's price; there is no bonus without rates or a
        // target.
        return ItemHelper.Convert(RewardPerCoin, Target.Price);
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        SelectArea();
        Area.OnGlobalUnlocked += CheckUnlocked;
    }

    public override void InitObjectives(bool _forced = false)
    {
        // An existing target is kept unless the call is forced.
        if (Target != null && !_forced) return;
        SelectArea();
    }

    private void SelectArea()
    {
        // Skipped for Manual and when IsLoaded is set, so an already chosen index is not replaced.
        if (Kind != SelectionKind.Auto || IsLoaded) return;

        Area _target = null;
        int _minPrice = int.MaxValue;
        foreach (var _a in AreaManager.instance.Areas)
        {
            // Only locked areas whose Level is below the player's level qualify. The strict
            // less-than keeps the first of equally priced areas: prices 500, 300, 300 select the
            // first 300.
            if (_a.Unlocked || _a.Level >= Player.Current.level) continue;

            if (_a.Price < _minPrice)
            {
                _minPrice = _a.Price;
                _target = _a;
            }
        }

        Target = _target;
    }

    public override bool ShouldAbandon()
    {
        return Target == null;
    }

    protected override void OnStart()
    {
        if (CheckComplete()) Complete();
    }

    protected override void OnEnd()
    {
        Area.OnGlobalUnlocked -= CheckUnlocked;
    }

    private void CheckUnlocked(Area _area, bool _b)
    {
        // Reacts only to the target area, and only when the flag is true.
        if (_area.Index != AreaIndex || !_b)
            return;

        onProgressUpdate.Execute();
        Complete();
    }

    private bool CheckComplete()
    {
        return AreaManager.GetUnlocked(AreaIndex);
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("QuestBuyArea") + ": " +
            (Target != null ? Target.name.CapitalLocalize() : "???"),
            Language.Get("QuestBuyArea_hint"),
            Icons.area.GetSprite(),
            CheckComplete());
    }

    public override void Show()
    {
        if (Target == null) return;
        ShowObject(Target.gameObject);
    }

    public override JsonObject Serialize()
    {
        JsonObject _json = base.Serialize();
        // The index is saved under key i only in Auto mode; Manual relies on the configured
        // AreaIndex.
        if (Kind == SelectionKind.Auto)
            _json["i"] = AreaIndex;
        return _json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        if (Kind == SelectionKind.Auto)
            AreaIndex = JSONHelper.Get(_data, "i", -1);
    }
}
