/*
 * Action stage that holds an ordered list of child stages, stored as components on its own
 * GameObject, whose Owner is set back to this branch. Subclasses supply the events and the
 * stepping logic. This base adds and removes children and sums their costs. It also forwards
 * Targets, UITargets, Conditions and IsWeak to its own owner, so children share the owner's lists.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public abstract class TutorialBranch<T> : TutorialAction, ITutorialStageController where T:TutorialStage {


    public abstract event Action<ITutorialStageController> OnStartEvent;

    public abstract event Action<ITutorialStageController> OnStopEvent;

    public abstract void StateChange(TutorialStage _stage);

    public abstract void TryContinue();


    public virtual TutorialStage currentStage
    {
        // An index of -1, including the result of setting a stage that is not in Stages, makes
        // this return null.
        get { return stageIndex >= 0 && stageIndex < Stages.Count ? Stages[stageIndex] : null; }
        protected set { stageIndex = Stages.IndexOf(value as T);}
    }

    protected int stageIndex;

    [HideInInspector]
    public List<T> Stages = new List<T>();

    public bool IsWeak
    {
        get { return Owner.IsWeak; }
        set { Owner.IsWeak = value; }
    }

    /// <summary>
    /// Example: children costing 1, 0 and 2 give 3; null entries add nothing.
    /// </summary>
    public override int GetCost() {
        int c = 0;
        foreach (T Stage in Stages) {
            if (Stage != null) {
                c += Stage.GetCost();
            }
        }
        return c;
    }

    /// <summary>
    /// A negative position appends; otherwise the stage is inserted at that position, and a
    /// position past Count throws from List.Insert.
    /// </summary>
    public virtual TutorialStage AddStage(Type _type, int _position = -1) {
        TutorialStage ts = (TutorialStage)gameObject.AddComponent(_type);
        ts.hideFlags = HideFlags.HideInInspector;
        ts.Owner = this;

        if (_position < 0)
            Stages.Add(ts as T);
        else
            Stages.Insert(_position, ts as T);

        return ts;
    }

    public TP AddStage<TP>(int _position = -1) where TP: TutorialStage {
        return (TP)AddStage(typeof(TP), _position);
    }

    protected TutorialStage LastStage() {
        if (Stages.Count == 0)
            return null;

        return Stages[Stages.Count - 1];
    }

    public void RemoveStage(TutorialStage _stage)
    {
        // Only a stage found in Stages is destroyed.
        if (!Stages.Remove(_stage as T))
            return;
        _stage.Destroy();
    }

    public void RemoveStage(int _position)
    {
        RemoveStage(Stages[_position]);
    }

    public void UpdateFromObjects()
    {

    }

    public List<EntityBase> Targets
    {
        get { return Owner.Targets; }
    }

    public List<GameObject> UITargets
    {
        get { return Owner.UITargets; }
    }

    public List<Func<bool>> Conditions
    {
        get { return Owner.Conditions; }
    }

    public Transform GetNode() {
        return View.Transform;
    }

    protected virtual void OnEnable() {
        RefreshLinks();
    }

    /// <summary>
    /// Reassigns Owner on every child and recurses into nested controllers, so the links hold after
    /// the component is re-enabled.
    /// </summary>
    public void RefreshLinks() {
        foreach (TutorialStage tutorialStage in Stages) {
            if (tutorialStage != null) {
                tutorialStage.Owner = this;
                ITutorialStageController stageController = tutorialStage as ITutorialStageController;
                if (stageController != null)
                    stageController.RefreshLinks();
            }
        }
    }

    public List<ITutorialStage> GetStages()
    {
        var stages = new List<ITutorialStage>(Stages.Count);
        // Returns a new list, so callers that change it leave Stages untouched.
        foreach (TutorialStage tutorialStage in Stages.ToArray())
        {
            stages.Add(tutorialStage);
        }
        return stages;
    }

    #region INTERFACE IMPLEMENTATION

    ITutorialStageController ITutorialStageController.Root { get { return Root; } }

    #endregion
}
