/*
 * Runs the window a citizen customer opens to show what it wants, what it pays and its model.
 * Open(EntityBase) or Show picks and checks the entity, then Init fills the task slots, reward
 * slots, timer and model preview, and records the customer in _entityCustomer for the handlers
 * that follow. While open, dragging a recipe item and releasing it pays the quest through
 * Payment.Pay, and the show-item button leads the camera or a shop to where the first wanted item
 * can be got. For an EntityElvis during an active festival, the window instead shows a festival
 * countdown and a gem speed-up. OnOpen subscribes the event handlers and OnClose removes them, and
 * OnClose lets the customer walk on again unless a sale was made.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Items;
using Random = Mimenia.SDK.Random;

/// <summary>
/// Most handlers read _entityCustomer and _needs, so Init must have run before a drag, the
/// show-item button or OnClose uses them.
/// </summary>
public class UIMobsInterface : WindowBase
{
    [SerializeField]
    Text timeText;

    [SerializeField]
    Mimenia.SDK.GUI.GroupLayoutPool taskItems;

    [SerializeField]
    GUIList rewardItems;

    [SerializeField]
    Animator arrowAnimator;

    public Button showItemButton;

    public ProgressSlider ProgressSlider;

    private EntityCitizen _entityCustomer;

    List<Item> _needs;

    public GameObject needs;

    [SerializeField]
    Text bubbleText;

    [SerializeField]
    Button speedUpButton;

    [SerializeField]
    Text speedUpPriceText;

    [SerializeField]
    Text addedTimeText;

    [SerializeField]
    Text festivalTimeText;

    [SerializeField]
    Text bonusText;

    /// <summary>
    /// Set to true only when the quest completes after payment. OnOpen resets it, and OnClose reads
    /// it to decide whether the customer resumes moving.
    /// </summary>
    bool didSell = false;

    /// <summary>
    /// Pointer position captured when a recipe drag starts, compared with the position on release.
    /// </summary>
    private Vector2 startPosition;

    public GameObject mobParent;

    /// <summary>
    /// Seconds between idle animation changes, used by both the Animator loop and the Spine loop.
    /// </summary>
    [SerializeField]
    private float animDelay = 8f;

    /// <summary>
    /// Cache of instantiated mob models, matched by GameObject name against the customer's
    /// EntityData.name. Nothing is removed, so each distinct name is instantiated once and then
    /// reused.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();
    #region unity

    private void ReciepeDragStart(int itemId)
    {
        startPosition = Mimenia.SDK.Input.mousePosition;
    }

    private void ReciepeDragEnd()
    {

        // Any movement at all counts as a drop onto the window; a press and release at the same
        // point pays nothing.
        if (Vector2.Distance(startPosition, Mimenia.SDK.Input.mousePosition) > 0.0f)
        {
            OnRecieptEnter();
        }
    }

    void OnRecieptEnter()
    {
        // Special customers (EntityElvis) log the payment under a separate statistic tag from
        // ordinary quest mobs.
        StatisticTag statisticTag = (_entityCustomer is EntityElvis ? StatisticTag.QUEST_MOB_SPECIAL : StatisticTag.QUEST_MOB);

        // The callback handles the outcome after paying. A completed quest marks the sale and
        // closes the window, and a failed completion leaves didSell false so the customer walks on
        // at close.
        Payment.Pay(_needs, statisticTag, () => {
            if (_entityCustomer.TryCompleteQuest())
            {
                didSell = true;
                EntityElvis elvis = _entityCustomer as EntityElvis;
                // An Elvis with a visible progress slider animates its progress, hides the needs
                // panel and closes after a one-second delay. Every other completed customer closes
                // immediately.
                if (elvis != null && ProgressSlider.gameObject.activeSelf)
                {
                    if (gameObject.activeSelf)
                    {
                        StartCoroutine(ProgressSlider.CalcCorotuineProgress(elvis.Progress, elvis.Required));
                        needs.SetActive(false);
                        StartCoroutine(WaitAndClose());
                    }
                }
                else
                {
                    Close();
                }
            }
            else
            {
                didSell = false;
            }
        }, null, gameObject);
    }

    void StartClickerAnim(GameObject clicker)
    {
        // StopAllCoroutines ends every coroutine on this window, including the festival timer.
        // Init therefore starts UpdateTimer only after ShowMob has run.
        StopAllCoroutines();
        List<string> idleAnimationStates = new List<string>();
        UnitAppearance unitAppearance = clicker.GetComponent<UnitAppearance>();
        if (unitAppearance != null)
        {
            idleAnimationStates = unitAppearance.IdleAnimationStates;
        }

        Animator anim = clicker.GetComponent<Animator>();
        if (anim == null) anim = clicker.GetComponentInChildren<Animator>();
        if (anim != null)
        {
            // A model named "girl" plays "cry" once and gets no Animator idle loop.
            if (clicker.name == "girl")
            {
                anim.CrossFade("cry", 0.0f);
                StopAllCoroutines();
            }
            else
            {
                StartAnim(anim, "stay_hello");
            }
        }

        // Spine models get their own idle loop. If a model also has an Animator, both loops run
        // together.
        SkeletonAnimation spine = clicker.GetComponent<SkeletonAnimation>();
        if (spine != null)
        {
            StartCoroutine(UpdateClickerAnimation(spine, idleAnimationStates));
        }
    }

    /// <summary>
    /// Loops until stopped: it plays a random idle state from the list for 1.5 seconds, then
    /// "stay_wait" for animDelay seconds.
    /// </summary>
    IEnumerator UpdateClickerAnimation(SkeletonAnimation spine, List<string> idleAnimationStates)
    {
        while (true)
        {
            spine.AnimationName = idleAnimationStates[Random.Range(0, idleAnimationStates.Count)];
            yield return new WaitForSeconds(1.5f);
            spine.AnimationName = "stay_wait";
            yield return new WaitForSeconds(animDelay);
        }
    }

    void HideMobsPrefabs()
    {
        foreach (var obj in allMobs)
        {
            obj.SetActive(false);
        }
    }

    /// <summary>
    /// The prefab argument is only used when no cached model carries the customer's name.
    /// HideMobsPrefabs runs first so only one model is visible at a time.
    /// </summary>
    void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        foreach (var obj in allMobs)
        {
            if (_entityCustomer.EntityData.name == obj.name)
            {
                obj.SetActive(true);
                StartClickerAnim(obj);
                return;
            }
        }

        SetMobsPrefab(prefab);
    }

    void SetMobsPrefab(GameObject prefab)
    {
        // The clone has its gameplay components disabled (appearance, billboard, yard unit,
        // collider, clicker) so it acts only as a picture inside the window.
        GameObject obj = Instantiate(prefab) as GameObject;
        UnitAppearance unitAppearance = obj.GetComponent<UnitAppearance>();
        if (unitAppearance != null)
            unitAppearance.enabled = false;
        Billboard bubblePosition = obj.GetComponent<Billboard>();
        if (bubblePosition != null)
            bubblePosition.enabled = false;
        YardUnit yardUnit = obj.GetComponent<YardUnit>();
        if (yardUnit != null)
            yardUnit.enabled = false;
        BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
        if (boxCollider != null)
            boxCollider.enabled = false;
        ClickerObject clickerObject = obj.GetComponent<ClickerObject>();
        if (clickerObject != null)
            clickerObject.enabled = false;

        // Layer 5 is Unity's built-in UI layer, so the model renders with the interface.
        obj.gameObject.layer = 5;
        // The name is set to the customer's EntityData.name so ShowMobsPrefab can find and reuse
        // this clone later.
        obj.name = _entityCustomer.EntityData.name;

        obj.transform.SetParent(mobParent.transform);
        // Passing true includes inactive children, and the root is in the result too, so the whole
        // hierarchy moves to the UI layer.
        var parentTransform = obj.GetComponentsInChildren<Transform>(true);
        obj.layer = 5;
        foreach (var itemTransform in parentTransform)
        {
            itemTransform.gameObject.layer = 5;
        }

        SkeletonHandle currentAnimationState = obj.GetComponent<SkeletonHandle>();
        if (currentAnimationState != null)
        {
            currentAnimationState.Init(_entityCustomer, _entityCustomer.EntityData);
        }

        // The clone is deactivated while its transform is reset under mobParent, then reactivated
        // and cached.
        obj.SetActive(false);
        obj.transform.SetParent(mobParent.transform);
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localScale = Vector3.one;
        obj.transform.rotation = new Quaternion(0, 0, 0, 0);

        obj.SetActive(true);
        allMobs.Add(obj);

        StartClickerAnim(obj);
    }

    /// <summary>
    /// animName only affects the first crossfade. The loop started here always alternates with
    /// "stay_hello".
    /// </summary>
    void StartAnim(Animator anim, string animName = "stay_hello")
    {
        anim.CrossFade(animName, 0.0f);
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(anim, "stay_hello"));
    }

    IEnumerator UpdateAnimation(Animator mobAnimator, string animName = "stay_hello")
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);
            // Every animDelay seconds, the loop picks animName when Random.Range(0, 2) returns 0
            // and "stay_wait" otherwise.
            string nextState = Random.Range(0, 2) == 0 ? animName : "stay_wait";
            mobAnimator.CrossFade(nextState, 0.0f);
        }
    }

    /// <summary>
    /// Takes the model prefab, not the entity, despite the parameter name.
    /// </summary>
    public void ShowMob(GameObject entityCustomer)
    {
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer);
    }

    IEnumerator WaitAndClose()
    {
        yield return new WaitForSeconds(1);
        Close();
    }

    /// <summary>
    /// Closes the window first, then searches only for the first wanted item, in this order.
    /// Entity, clicker or NPC producers come first, and the camera moves to the nearest one. Next
    /// come clicker groups that produce the item, whose appear timer starts. Then comes a shop for
    /// the first producer type. Last, and only for a quest that can't be skipped when the player
    /// holds none of the item, a fallback tries to hand out a quest that rewards the item, or else
    /// spawns the item.
    /// </summary>
    void ShowItem()
    {
        Close();
        Item item = _needs != null && _needs.Count > 0 ? _needs[0] : null;
        // follow to producer
        if (item == null) return;

        var producers = item.GetProducers(Extensions.ProducerType.Entity | Extensions.ProducerType.Clicker | Extensions.ProducerType.NPC);
        if (producers.Count > 0)
        {
            var objs = new List<GameObject>();

            for (int i = 0; i < producers.Count; i++)
            {
                Extensions.Producer producer = producers[i];
                objs.Add(producer.Object);
            }
            if (objs.Count > 0)
                GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(objs).transform);
        }
        // producer is platform or drop object
        else
        {
            int[] producers3 = ClickerManager.Instance.GetProducer(item.id);
            if (producers3.Length > 0)
            {
                // Picks the first clicker template group whose Index is among the producer indices
                // returned for the item.
                ClickerManager.PrefabGroup groupToShow = ClickerManager.Instance.temps.Find(x => producers3.Contains(x.Index));
                StartCoroutine(ClickerManager.Instance.ShowAppearTimer(groupToShow));
            }
            // other way - open shops and show item buy buttons
            else
            {
                var producerTypes = item.GetProducerTypes();
                if (producerTypes.Count > 0)
                {
                    ShopWindow.Show(producerTypes[0]);
                }
                else
                //error - create drop object
                {
                    if (_entityCustomer.Quest != null && _entityCustomer.Quest.IsSkipable == false && Player.Current.Items.ItemCount(item.id) <= 0)
                    {
                        // Scans every premade quest of every task generator, skipping completed
                        // ones, for a quest that rewards the wanted item.
                        foreach (var entry in TaskDatabase.instance.entries)
                        {
                            TaskData taskDataEntry = (TaskData)entry;
                            foreach (var quest in taskDataEntry.PremadeQuests)
                            {
                                if (Player.Current.CitizenQuests.IsComplete(quest))
                                    continue;

                                if (quest.rewards.Contains(t => t.itemID == item.id))
                                {
                                    List<EntityCitizen> citizens = Player.Current.Entities.GetEntities<EntityCitizen>().FindAll(t => t.MainGenerator == taskDataEntry);
                                    if (citizens.Count > 0)
                                    {
                                        // Citizens that already have a view object sort ahead of
                                        // those without one. Ties compare equal, so their order is
                                        // left to the sort.
                                        citizens.Sort((l, r) => {
                                            bool lHasViewObject = l.ViewObject != null;
                                            bool rHasViewObject = r.ViewObject != null;
                                            if (lHasViewObject == rHasViewObject)
                                                return 0;

                                            return lHasViewObject ? -1 : 1;
                                        });
                                        EntityCitizen citizen = citizens.First();
                                        // Creates the citizen's view object and gives it a quest.
                                        // The camera only moves there if the quest it received
                                        // rewards the wanted item.
                                        citizen.ViewObjectCreate();
                                        citizen.GiveQuest(null);
                                        if (citizen.Quest != null && citizen.Quest.rewards.Contains(t => t.itemID == item.id))
                                        {
                                            GameCamera.instance.ShowObject(citizen.ViewObjectTransform);
                                        }
                                        // Returns once a citizen can bring a quest that rewards the
                                        // item; otherwise the item is spawned below.
                                        return;
                                    }
                                }
                            }
                        }

                        // create object
                        Statistics.UserStuck(item.name);
                        // Reached only when no citizen could offer a rewarding quest. The item is
                        // dropped at a random point in a random unlocked area, and the camera is
                        // shown it.
                        Debug.LogError("Spawned " + item.name + " since player can't recieve it anymore.");
                        ItemObject newItem = ItemObject.Create(item, AreaManager.instance.AreasUnlocked.GetRandom().ZoneBorder.GetRandomPoint(true));
                        GameCamera.instance.ShowObject(newItem.transform);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every subscription here has a matching removal in OnClose. Scrolling the camera closes the
    /// window.
    /// </summary>
    public override void OnOpen()
    {
        didSell = false;
        UIEventManager.onReciepeDragStart += ReciepeDragStart;
        UIEventManager.onReciepeDragEnd += ReciepeDragEnd;

        showItemButton.onClick.AddListener(ShowItem);
        speedUpButton.onClick.AddListener(SpeedUp);
        GameCamera.OnScrollBegin += Close;
    }

    public override void OnClose()
    {
        if (_entityCustomer != null)
        {
            // Init stopped the customer with MoveStop. Without a sale it is sent moving again;
            // after a sale, movement is left to the quest completion.
            if (!didSell)
            {
                _entityCustomer.MoveStart();
            }
        }
        UIEventManager.onReciepeDragStart -= ReciepeDragStart;
        UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
        GameCamera.OnScrollBegin -= Close;
        speedUpButton.onClick.RemoveAllListeners();
        HideMobsPrefabs();
        showItemButton.onClick.RemoveAllListeners();
        StopAllCoroutines();
        FloatingGUI.Hide(gameObject);
    }
    #endregion

    /// <summary>
    /// Opens the window directly, without the entity checks of Open(EntityBase). Init only runs if
    /// the window actually opened.
    /// </summary>
    public static void Show(EntityCitizen entity)
    {
        UIMobsInterface mobs = GUIManager.Instance.GetWindow<UIMobsInterface>();
        mobs.Open();

        if (mobs.IsOpened)
            mobs.Init(entity);
    }

    /// <summary>
    /// Returns false without opening in three cases: an ordinary citizen without a quest (it plays
    /// its hello), an Elvis or Cadillac with no quest while no festival is active, and a Cadillac
    /// whose driver is missing. For a Cadillac, the driver becomes the customer shown.
    /// </summary>
    public override bool Open(EntityBase _entity)
    {
        EntityCitizen entity = _entity as EntityCitizen;

        // return if entity is nothing or  waiting for new character
        if (entity == null || entity.Quest == null)
            if (_entity is EntityElvis == false && _entity is EntityCadillac == false)
            {
                if(entity != null)
                entity.PlayHello("stay_hello");
                return false;
            }
        // special customer flow
        if (_entity is EntityElvis || _entity is EntityCadillac)
        {
            if (entity.Quest == null && Player.Current.Quests.IsFestivalActive() == false)
            {
                entity.PlayHello("stay_hello");
                return false;
            }

            if (_entity is EntityCadillac)
                entity = (_entity as EntityCadillac).Driver;

            // is driver not loaded
            if (entity == null)
                return false;
        }

        // A girl in the BROKEN state is not greeted. Every other accepted customer plays
        // "stay_hello" before the window opens.
        if ((entity is EntityGirl && entity.CurrentEntityState == EntityState.BROKEN) == false)
        {
            entity.PlayHello("stay_hello");
        }

        if (Open())
        {
            Init(entity);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Fills one pooled DragItemPrefab per task in order, with the task's item and its image at
    /// native size. Stored rewards are cleared here, before InitReward refills them.
    /// </summary>
    IEnumerator InitTask(IList<QuestTask> tasks, bool _isActive = true)
    {
        if (tasks == null)
            yield break;

        var texts = taskItems.PopulateTexts<DragItemPrefab>();
        rewardItems.DestroyChildren();

        int i = 0;
        foreach (QuestTask task in tasks)
        {
            DragItemPrefab ti = (DragItemPrefab)texts[i];

            ti.Init(task.Item, task);

            ti.itemImage.SetNativeSize();
            i++;
        }
        yield return null;
    }

    /// <summary>
    /// Runs in two modes: a festival view for an EntityElvis while the festival is still running,
    /// or the normal quest view. With no quest, isReady stays true, which hides the show-item
    /// button.
    /// </summary>
    void Init(EntityCitizen entity)
    {
        _entityCustomer = entity;
        bool _showItemButton = true;
        bool isReady = true;
        if (_entityCustomer.Quest != null)
        {
            isReady = _entityCustomer.Quest.ready;
            _showItemButton = isReady || _entityCustomer.Quest.IsSkipable;
        }

        // init elvis window
        EntityElvis elvis = entity as EntityElvis;
        if (elvis != null && Player.Current.Quests.FestivalEndTime > Clocks.time)
        {
            speedUpButton.gameObject.transform.parent.gameObject.SetActive(true);
            showItemButton.gameObject.SetActive(false);
            ProgressSlider.gameObject.SetActive(false);
            needs.SetActive(false);
            rewardItems.gameObject.SetActive(false);

            bonusText.transform.parent.gameObject.SetActive(true);            

            bubbleText.text = Language.Get("festival_text");
            addedTimeText.text = "+ " + Player.Current.Quests.addedFestivalTime.SecToTime();
            speedUpPriceText.text = Player.Current.Quests.FestivalSpeedUp.ToString();
            ShowMob(_entityCustomer.EntityData.prefab);
            // The multiplier is shown as a percentage gain: 1.5 gives "+ 50%".
            bonusText.text = "+ " + ((Player.Current.Quests.festivalMultiplier - 1) * 100) + "%";

            StartCoroutine(UpdateTimer());
        }
        else
        {
            bonusText.transform.parent.gameObject.SetActive(false);
            speedUpButton.gameObject.transform.parent.gameObject.SetActive(false);
            needs.SetActive(true);
            rewardItems.gameObject.SetActive(true);

            bubbleText.text = Language.Get("mob_rewards");
            ProgressSlider.gameObject.SetActive(elvis != null && elvis.Required > 0);
            if (elvis != null)
            {
                ProgressSlider.value = (float)elvis.Progress / (float)elvis.Required;
            }

            StopAllCoroutines();
            // Restarts all coroutines, which also ends any idle animation loop from a previous
            // customer.
            // The goods asked, which the drop pays and the show-item button looks for.
            _needs = entity.Quest.tasks.Select(t => t.Item).ToList();
            StartCoroutine(InitTask(entity.Quest.tasks, _showItemButton));
            // A quest with time 0 or less hides the timer label.
            if (entity.Quest.time > 0)
            {
                timeText.text = entity.Quest.time.SecToTime();
                timeText.gameObject.SetActive(true);
            }
            else
            {
                timeText.gameObject.SetActive(false);
            }
            StartCoroutine(InitReward(entity.Quest.rewards));
            // The customer stays still while the window is open. OnClose undoes this unless a sale
            // was made.
            entity.MoveStop();
            // The button that leads to the item appears only while the quest is not ready.
            showItemButton.gameObject.SetActive(!isReady);
        }
    }

    /// <summary>
    /// Refreshes only the festival labels, the added time and the speed-up price, without touching
    /// the rest of the window.
    /// </summary>
    public void Init()
    {
        addedTimeText.text = "+ " + Player.Current.Quests.addedFestivalTime.SecToTime();
        speedUpPriceText.text = Player.Current.Quests.FestivalSpeedUp.ToString();
    }

    /// <summary>
    /// Updates the remaining festival time each frame, starting one frame in. Because SpeedUp moves
    /// FestivalEndTime later, the loop follows the extension, and the window closes once the
    /// festival ends.
    /// </summary>
    IEnumerator UpdateTimer()
    {
        while (Player.Current.Quests.FestivalEndTime > Clocks.time)
        {
            yield return null;
            festivalTimeText.text = (Player.Current.Quests.FestivalEndTime - Clocks.time).SecToTime();
        }

        Close();
    }
    /// <summary>
    /// Hidden rewards are skipped and i counts only the shown ones, so slots stay packed. For
    /// example, rewards [shown, hidden, shown] fill slots 0 and 1. After one frame the customer
    /// model is shown, which also stops all coroutines on the window.
    /// </summary>
    IEnumerator InitReward(IList<QuestReward> rewards)
    {
        int i = 0;
        foreach (var reward in rewards)
        {
            if (reward.visibility != QuestRewardVisibility.Hidden)
            {
                ItemPrefab ti = (ItemPrefab)rewardItems.getElement(i, true);
                ti.Init(reward.itemID, reward.itemCount.ToString());
                i++;
            }
        }
        yield return null;
        ShowMob(_entityCustomer.EntityData.prefab);
    }

    /// <summary>
    /// This both checks and pays: it removes the current speed-up price in gems and returns whether
    /// the removal succeeded.
    /// </summary>
    bool CanSpeedUp()
    {
        int currentCost = Player.Current.Quests.FestivalSpeedUp;
        if (Player.Current.Items.RemoveItem(Player.Current.Items.Gems, currentCost, gameObject, StatisticTag.SPEEDUP_FESTIVAL))
            return true;

        return false;
    }

    /// <summary>
    /// A successful payment extends the festival by addedFestivalTime. Otherwise the gem bank opens
    /// under the festival speed-up tag.
    /// </summary>
    void SpeedUp()
    {
        if (CanSpeedUp())
            Player.Current.Quests.FestivalEndTime += Player.Current.Quests.addedFestivalTime;
        else
            UIBank.ShowGem(StatisticTag.SPEEDUP_FESTIVAL);
    }
}
