/*
 * Runs a tourist that buys a limited number of items and then walks back to the wharf, where it is
 * removed. ItemCounter starts at -1 in Awake to mean "not yet set". Init rolls the counter between
 * the serialized bounds, or skips initialisation entirely when the counter is already 0. Each
 * completed quest lowers the counter, and each sale sends the tourist either on to the wharf or,
 * after a five-second delay, to a new quest. OnStop handles arrival: at the wharf it destroys the
 * view and raises OnBack, and anywhere else it greets and takes a quest.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using System;
using System.Collections;
using UnityEngine;

//===============================================================================
public class EntityTourist : EntityCitizen
{
    /// <summary>
    /// Raised after the tourist reaches the wharf and its view object is destroyed; TouristSpawner
    /// uses it to check whether every tourist is back.
    /// </summary>
    public Action OnBack;

    [SerializeField]
    private int itemCounterMin = 3;
    [SerializeField]
    private int itemCounterMax = 5;

    public int ItemCounter { get; set; }

    //===============================================================================
    private void Awake()
    {
        // -1 lets Init tell a fresh tourist from one whose counter was assigned from outside
        // before Init ran.
        ItemCounter = -1;
    }

    //===============================================================================
    protected override void Init()
    {
        // A counter of 0 means nothing is left to buy, so neither base initialisation nor the
        // OnSold handler is set up.
        if (ItemCounter == 0)
            return;
        
        base.Init();

        // Range with ints excludes the maximum, so the +1 makes itemCounterMax reachable: with 3
        // and 5 the roll is 3, 4 or 5.
        if (ItemCounter == -1)
            ItemCounter = UnityEngine.Random.Range(itemCounterMin, itemCounterMax + 1);

        OnSold += (citizen, info) =>
        {
            // A tourist that has run out of items, or is already heading for the wharf, keeps
            // going there; otherwise the next quest is requested through a coroutine on the view
            // object.
            if (ItemCounter == 0 || Target == Wharf.Instance.EntityWharf)
                StartMoving(Wharf.Instance.EntityWharf);
            else
                ViewObject.StartCoroutine(WaitAndTakeQuest());
        };
    }

    //===============================================================================
    public void BackToShip()
    {
        // Current movement is stopped first so the wharf becomes the new target.
        MoveStop();
        StartMoving(Wharf.Instance.EntityWharf);
    }

    //===============================================================================
    protected override void OnStop(Unit _unit)
    {
        // Arrival logic runs only once the unit has actually stopped.
        if (unit == null || unit.IsMoving)
            return;
        
        // With no wharf to return to, the tourist is removed at once and OnBack is not raised.
        if (Wharf.Instance == null || Wharf.Instance.EntityWharf == null)
        {
            ViewObjectDestroy();
            return;
        }

        if (Target == Wharf.Instance.EntityWharf)
        {
            ViewObjectDestroy();
            OnBack.Execute();
            return;
        }

        // Clearing Target keeps the wharf check from firing on later stops until BackToShip or
        // OnSold sets the wharf again.
        Target = null;
        PlayHello(unit.appearance.IdleAnimationStates.GetRandom());
        TakeQuest();
    }

    //===============================================================================
    public IEnumerator WaitAndTakeQuest()
    {
        yield return new WaitForSeconds(5);
        TakeQuest();
    }

    //===============================================================================
    protected override void CompleteQuest()
    {
        base.CompleteQuest();

        PlayJoy();

        // Runs after the base completion; once the counter reaches 0, the next OnSold sends the
        // tourist to the wharf.
        ItemCounter--;
    }

    //===============================================================================
    protected override bool CanTakeQuest()
    {
        // A quest is refused in the IDLE state, while a quest is already held, and for any player
        // other than the current one.
        if (CurrentEntityState == EntityState.IDLE)
            return false;

        if (Quest != null || !Player.IsCurrent())
            return false;

        return true;
    }
}
