/*
 * Completes when a named public event, found by reflection on TargetType, fires. Begin resolves
 * the event as static or instance, collects instances to listen on according to TargetType, and
 * attaches one handler per target. Invoked decides whether one firing is enough or one from every
 * target is needed. End removes the handlers by matching index in the two parallel lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionEvent : TutorialCondition {
    public const string Name = "Conditions/Event";
	public const string Description = "Срабатывает при выполнении события. Результат роли не играет - лишь сам факт выполнения.";

    public TypeSerialized TargetType;
    public string EventName;
    public EventType Type;
    /// <summary>
    /// This value is reported as the stage's cost, in place of the fixed 1 used by other
    /// conditions.
    /// </summary>
    public byte Cost = 2;

    public override int GetCost() {
        return Cost;
    }

    // ReSharper disable once InconsistentNaming

    List<object> InvokeTargets = new List<object>();
    private EventInfo ev;
    // One handler a target, so that in AllTargets mode each target counts once.
    private List<Delegate> dels = new List<Delegate>();

    public enum EventType {
        Static,
        AnyTarget,
        AllTargets
    }

    private byte invokeCount;

    protected override void Begin() {
        invokeCount = 0;

        // Static mode looks only at public static events; the other modes look at public instance
        // events.
        ev = TargetType.Type.GetEvent(EventName, BindingFlags.Public | (Type == EventType.Static ? BindingFlags.Static : BindingFlags.Instance));
        if (ev == null) {
            Debug.LogError("Event not found!");
            Complete();
            return;
        }

        if (Type == EventType.Static) {
            // A null target stands for the static event, which is how AddEventHandler expects a
            // static event's target.
            InvokeTargets.Add(null);
        }
        else if (typeof (EntityBase).IsAssignableFrom(TargetType)) {
            foreach (EntityBase entity in Owner.Targets) {
                // Requires an exact type match, so targets of subclasses of TargetType are
                // skipped.
                if (entity.GetType() == TargetType.Type)
                    InvokeTargets.Add(entity);
            }
        }
        else if (typeof (iComponentData).IsAssignableFrom(TargetType)) {
            foreach (EntityBase entity in Owner.Targets) {
                iComponentData component = entity.GetData(TargetType);
                // A target without the component is skipped, since null would subscribe as if
                // the event were static.
                if (component != null)
                    InvokeTargets.Add(component);
            }
        }
        else if (typeof(PlayerStored).IsAssignableFrom(TargetType)) {
            // Player-stored types listen on the single matching component of the current player.
            InvokeTargets.Add(Player.Current.GetComponent(TargetType));
        }
        else {
            // Any other type listens on the owner's UI target GameObjects.
            foreach (GameObject o in Owner.UITargets) {
                InvokeTargets.Add(o);
            }
        }

        if (InvokeTargets.Count == 0) {
            Debug.Log(
                "No targets found/selected. Was unable to subscribe to non-static event!");
            Complete();
            return;
        }

        dels.Clear();
        foreach (object targ in InvokeTargets) {
            // Each handler captures its own target, so Invoked knows which one fired.
            Delegate del = Delegates.Make(ev, () => Invoked(targ));
            dels.Add(del);
            ev.AddEventHandler(targ, del);
        }
    }

    protected override void End() {
        for (int i = InvokeTargets.Count - 1; i >= 0; i--) {
            ev.RemoveEventHandler(InvokeTargets[i], dels[i]);
        }
    }

    protected void Invoked(object _target) {
            Debug.Log("Invoked!");

        // Static and AnyTarget complete on the first firing. Example: AllTargets with 3 targets
        // completes on the third distinct firing.
        if (Type != EventType.AllTargets)
            Complete();
        else {
            // Each target counts once: its handler comes off as it fires. The counter is a byte,
            // so AllTargets with more than 255 targets wraps around and never completes.
            ev.RemoveEventHandler(_target, dels[InvokeTargets.IndexOf(_target)]);
            invokeCount++;
            if (invokeCount >= InvokeTargets.Count)
                Complete();
        }
    }
}
