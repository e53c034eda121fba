/*
 * Completes when any customer among the owner's targets is waiting with a ready quest. Begin keeps
 * only EntityCustomer targets and completes at once, with an error, if there are none. Otherwise
 * it checks now, then again on every item change of the current player and every customer arrival,
 * until End detaches.
 */
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionQuestDone : TutorialCondition {
    public const string Name = "Conditions/QuestDoneCustomer";
    private List<EntityCustomer> customers;

    protected override void Begin() {
        if (Owner.Targets.Count == 0) {
            Debug.LogError("No targets selected. Can't select a quest");
            Complete();
            return;
        }
        customers = new List<EntityCustomer>();

        for (int i = Owner.Targets.Count - 1; i >= 0; i--) {
            EntityCustomer customer = Owner.Targets[i] as EntityCustomer;
            if (customer != null) customers.Add(customer);
        }
        if (customers.Count == 0) {
            Debug.LogError("No customers selected! Aborting!");
            Complete();
            return;
        }

        Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent += ItemsCheck;

        foreach (EntityCustomer customer in customers) {
            // On an early match the loop stops, so later customers are never subscribed, and End's
            // unsubscribe finds nothing to remove for them.
            if (customer.IsWaitingForQuest && customer.Quest.ready) {
                Complete();
                break;
            }
            customer.OnArrived += CustomerCheck;
        }
    }

    /// <summary>
    /// The item id and count are ignored; any change triggers a full recheck.
    /// </summary>
    void ItemsCheck(int _pId, int _pCount) {
        Check();
    }

    void CustomerCheck(EntityCustomer _entityCustomer) {
        Check();
    }

    void Check() {
        foreach (EntityCustomer customer in customers) {
            if (customer.IsWaitingForQuest && customer.Quest.ready) {
                Complete();
                break;
            }
        }
    }

    protected override void End() {
        Mimenia.SDK.Player.Current.Items.ItemsUpdatedEvent -= ItemsCheck;
        if (customers != null)
            foreach (EntityCustomer customer in customers)
                customer.OnArrived -= CustomerCheck;
        customers = null;
    }
}
