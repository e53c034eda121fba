/*
 * Tracks a build objective by counting the player's entities that match either one EntityData or
 * one EntityCategory, and completes once that count reaches Count. OnQuestBegin turns a negative
 * Count into an absolute target. It then subscribes to the global builder confirm and built
 * events, which OnOwnerEnd removes again. Every event is passed to CheckComplete(EntityData),
 * which filters by the selection and recounts through GetProgress, while TrySpeedUp also listens
 * to confirm and finishes the current builder job. Only Count is persisted, so the rewritten
 * absolute target is what a reload restores.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;

using UnityEngine;

/// <summary>
/// Построить
/// </summary>
[Serializable]
public class QuestLogicBuild : QuestLogic
{
    public const string Name = "Quests/Build";
    public const string Description = "Построить указанное количество зданий.";

    public enum Kind
    {
        ByKind,
        ByCategory,
    }

    [Tooltip("Тип выбора")]
    public Kind SelectionType;
    public EntityData Data;
    public EntityCategory Category;
    /// <summary>
    /// Требуемое количество сущностей
    /// </summary>
    /// <remarks>
    /// Если ввести отрицательное число, то заданием будет построить ЕЩЁ указанное число сущностей.
    /// Т.е. -1 - это построить 1 новое здание.
    /// </remarks>
    [Tooltip("Требуемое количество сущностей. Если ввести отрицательное число, то заданием будет построить ЕЩЁ указанное число сущностей. Т.е. -1 - это построить 1 новое здание.")]
    public int Count = 1;
    [Tooltip("Автоматически ускорять при постройке")]
    public bool AutomaticSpeedUp;
    /// <summary>
    /// When false, GetProgress removes entities that are still EntityBuilder instances, so only
    /// finished buildings count.
    /// </summary>
    [Tooltip("Вкючать ли незавершенные строения в расчет")]
    public bool IncludeIncomplete;

    protected override string Autoname()
    {
        return "Build: " + GetObjectiveName();
    }

    protected override void OnQuestBegin()
    {
        base.OnQuestBegin();
        if (Count < 0)
        {
            // Converts the relative target into an absolute one: with 3 matching buildings and
            // Count = -1, Count becomes 3 - (-1) = 4. Because Count is serialized, a restored
            // quest holds 4 and is no longer negative, so it is not shifted again.
            Count = GetProgress() - Count;
        }
        // Confirm and built both lead to CheckComplete, so progress is rechecked when a
        // construction is confirmed and again when it finishes.
        EntityBuilder.OnGlobalConfirm += CheckComplete;
        EntityBuilder.OnGlobalConfirm += TrySpeedUp;
        EntityBuilder.OnGlobalBuilt += CheckComplete;
    }

    private void TrySpeedUp(EntityBuilder _entityBuilder, bool _b)
    {
        EntityData data = _entityBuilder.Entity;
        // Same match rule as CheckComplete: in category mode a Fence entity also counts toward a
        // Decoration target, in line with the fence count that GetProgress adds for Decoration.
        if ((SelectionType == Kind.ByCategory && (data.Category == Category || (data.Category == EntityCategory.Fence && Category == EntityCategory.Decoration))) ||
           (SelectionType == Kind.ByKind && data == Data))
        {
            if (!AutomaticSpeedUp) return;

            var _jobData = _entityBuilder.GetData<ComponentJobQueueData>();

            // Finishing the builder's current queued job is what speeds the construction up; an
            // empty queue leaves it untouched.
            if (_jobData.GotJob())
            {
                _jobData.DoCurrentJob();
            }
        }
    }

    protected override void OnStart()
    {
        // Covers targets already met before the start, since the events only fire on new builds.
        if (GetProgress() >= Count)
        {
            Complete();
        }

    }

    protected override void OnOwnerEnd()
    {
        EntityBuilder.OnGlobalConfirm -= CheckComplete;
        EntityBuilder.OnGlobalBuilt -= CheckComplete;
        EntityBuilder.OnGlobalConfirm -= TrySpeedUp;
    }

    private void CheckComplete(EntityBase _entityBase, bool _b)
    {
        CheckComplete(_entityBase.EntityData);
    }

    private void CheckComplete(EntityBuilder _entityBuilder, bool _b)
    {
        CheckComplete(_entityBuilder.Entity);
    }

    private void CheckComplete(EntityData _data)
    {
        // Entities outside the selection are ignored, so unrelated builds neither complete the
        // quest nor refresh progress.
        if (!(SelectionType == Kind.ByCategory && (_data.Category == Category || (_data.Category == EntityCategory.Fence && Category == EntityCategory.Decoration))) &&
            !(SelectionType == Kind.ByKind && _data == Data))
            return;

        if (GetProgress() >= Count)
        {
            Complete();
        }
        // Listeners are notified on every matching event, including after Complete has been
        // called.
        onProgressUpdate.Execute();
    }

    public override QuestActions.Objective GetObjectivesInfo()
    {
        return new QuestActions.Objective(this,
            Language.Get("QuestBuild") + ": " + GetObjectiveName().CapitalLocalize() + " x " + Count,
            Language.Get(GetObjectiveName() + "_info"),
            SelectionType == Kind.ByKind
                ? (Data != null ? Data.icon : null)
                : EntityDatabase.instance.GetSettings(Category).Icon, GetProgress(), Count);
    }

    public override void Show()
    {
        if (SelectionType == Kind.ByKind)
        {
            // Shows the nearest construction site of this kind, or opens the shop for it when
            // there is none.
            var _entities = Player.Current.Entities.GetEntities<EntityBuilder>(Data);
            if (_entities.Count == 0)
            {
                ShopWindow.Show(Data);
                return;
            }

            ShowObject(GameCamera.instance.FindNearest(_entities), false);
        }
        else
        {
            var _entities = Player.Current.Entities.GetEntities<EntityBuilder>(Category);
            if (_entities.Count == 0)
            {
                ShopWindow.Show(Category);
                return;
            }

            ShowObject(GameCamera.instance.FindNearest(_entities), false);
        }
    }

    public virtual int GetProgress()
    {
        var _entities = SelectionType == Kind.ByKind ? Player.Current.Entities.GetEntities(Data) : Player.Current.Entities.GetEntities(Category);
        if (!IncludeIncomplete)
        {
            _entities.RemoveAll(t => t is EntityBuilder);
        }
        // For Decoration, fences from HouseFenceBuilder are added on top of the counted entities;
        // the test reads Category even in ByKind mode.
        return Category == EntityCategory.Decoration
            ? (_entities.Count + HouseFenceBuilder.Instance.GetFenceCount()) : _entities.Count;
    }

    private string GetObjectiveName()
    {
        // The category name in category mode, else the data's name, or the literal null when Data
        // is unset; the same string keys the _info localization.
        return (SelectionType == QuestLogicBuild.Kind.ByCategory) ? Category.ToString() : (Data != null ? Data.name : "null");
    }

    public override JsonObject Serialize()
    {
        JsonObject json = base.Serialize();
        // Only Count is written, under key c; the selection fields are not written here.
        json["c"] = Count;
        return json;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        JSONHelper.Get(_data, "c", ref Count);
    }
}
