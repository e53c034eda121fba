/*
 * Completes when any citizen among the owner's targets raises OnSold. Begin keeps only
 * EntityCitizen targets, and logs an error and completes at once if there are none. End detaches
 * from the kept citizens.
 */
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Mimenia.SDK.Quests;

public class TutorialConditionCitizenQuestDone : TutorialCondition {
    public const string Name = "Conditions/QuestDoneCitizen";
    private List<EntityCitizen> citizens;

    protected override void Begin() {
        if (Owner.Targets.Count == 0) {
            Debug.LogError("No targets selected. Can't select a quest");
            Complete();
            return;
        }

        citizens = new List<EntityCitizen>();

        // Non-citizen targets are skipped; the reverse order only affects the order of
        // subscription.
        for (int i = Owner.Targets.Count - 1; i >= 0; i--) {
            EntityCitizen citi = Owner.Targets[i] as EntityCitizen;
            if (citi != null) citizens.Add(citi);
        }
        if (citizens.Count == 0) {
            Debug.LogError("No customers selected! Aborting!");
            Complete();
            return;
        }

        foreach (EntityCitizen citizen in citizens)
            citizen.OnSold += citizen_OnSold;
    }

    /// <summary>
    /// Neither the citizen that sold nor the quest passed in is checked; any sale completes the
    /// stage.
    /// </summary>
    void citizen_OnSold(EntityCitizen arg1, QuestInfo arg2) {
        Complete();
    }

    protected override void End() {
        // Begin may not have reached the list creation; if End runs after an early exit, citizens
        // is null.
        if (citizens != null)
            foreach (EntityCitizen citizen in citizens)
                citizen.OnSold -= citizen_OnSold;

        citizens = null;
    }
}
