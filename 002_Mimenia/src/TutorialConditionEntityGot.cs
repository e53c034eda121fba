/*
 * Waits until the player owns at least Count entities of one kind. Begin counts at once; if that
 * falls short, every global build event for that kind triggers a recount until End detaches.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;


public class TutorialConditionEntityGot : TutorialCondition {

    public const string Name = "Conditions/EntityGot";

    public EntityData Entity;

    [Tooltip("Включать ли ещё не достроенные здания в расчёт?")]
    public bool IncludeNotComplete;

    [Tooltip("Необходимое минимальное количество сущностей данного вида для продолжения. Строящиеся не включены в расчёт")]
    public int Count = 1;

    protected override void Begin() {

        if (CountOwned() >= Count) {
            Complete();
            return;
        }

        // After this point each finished building of the kind recounts the owned entities.
        EntityBuilder.OnGlobalBuilt += OnBuilt;

	}

	protected override void End() {
        EntityBuilder.OnGlobalBuilt -= OnBuilt;
	}

    void OnBuilt(EntityBase _entityBase, bool _isBuilt) {
        // Events for unfinished builds or for other kinds are ignored.
        if (_isBuilt && _entityBase.EntityData == Entity && CountOwned() >= Count)
            Complete();
    }

    /// <summary>
    /// Example: 2 finished entities and 1 EntityBuilder of the kind, with Count 3, give 2 and keep
    /// waiting. With IncludeNotComplete set they give 3 and the stage completes.
    /// </summary>
    int CountOwned() {
        List<EntityBase> lst = Player.Current.Entities.GetEntities(Entity);
        int c = 0;
        for (int i = lst.Count-1; i >= 0; i--) {
            if (IncludeNotComplete || !(lst[i] is EntityBuilder))
                c++;
        }
        return c;
    }

}
