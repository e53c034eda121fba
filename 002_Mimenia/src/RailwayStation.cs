/*
 * Drives the station building for the train quests: marks for done cars, a list of probable
 * rewards, a work arrow, and the presents that open when the train returns with a bonus. Awake
 * ties Init to the entity becoming visible. Init waits for the train repair, then refreshes the
 * rewards and marks and subscribes to quest and train events, which OnDestroy removes again.
 * CollectDrop plays the present sequence, opening each present, executing its delayed effect stack
 * and shrinking it away.
 */
using System;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class RailwayStation: MonoBehaviour {

    [SerializeField]
    private SpriteRenderer buildingImage;

    [SerializeField]
    private GameObject workArrow;

    [SerializeField]
    private Image[] doneCarriages;

    [SerializeField]
    private GUIList rewards;

    public Present[] Presents;

    public int carriageCount = 4;

    private EntityBase _entityBase { get; set; }

    public static RailwayStation Instance;

	#region Functions

	public void ShowPresents(){
		foreach(var present in Presents){
			present.gameObject.SetActive(true);
			// The handler is removed before it is added, so taking one present calls the reward
			// once.
			present.OnTakeReward -= Player.Current.Quests.TakeTrainReward;
			present.OnTakeReward += Player.Current.Quests.TakeTrainReward;
		}
	}

	public void CollectDrop(){
        StartCoroutine(PlayCollectAnimation());
	}

    private IEnumerator PlayCollectAnimation(){
        // One effect stack is made per present, and each stack is executed once its present has
        // opened.
        var customStacks = new PlayerItems.EffectStack[Presents.Length];
        for (int i = customStacks.Length - 1; i >= 0; --i) customStacks[i] = new PlayerItems.EffectStack();

        yield return new WaitForSeconds(0.4f);

        ClickerObjectBase.PlayPuff(Presents.GetRandom().transform.position, "Confetti");

        yield return new WaitForSeconds(0.3f);

        // Presents start 0.2 s apart after a 0.7 s lead; for example, the third present begins at
        // 1.1 s.
        for (int i = 0; i < Presents.Length; ++i) {
            var i1 = i;
            StartCoroutine(TakePresent(Presents[i], customStacks[i1]));
            yield return new WaitForSeconds(0.2f);
        }
    }

    private IEnumerator TakePresent(Present _present, PlayerItems.EffectStack _stack){
        yield return _present.OpenUp();
        Player.Current.Items.EffectDelayExecute(_stack);
        yield return new WaitForSeconds(1f);
        // The scale passes through squash and stretch keys over 0.5 s and ends at zero before the
        // puff hides the present.
        TweenScaleMulti.Begin(_present.gameObject, 0.5f, _present.transform.localScale, 
            Vector3.one, new Vector3(1.2f, 0.9f, 1.2f), new Vector3(1.15f, 0.95f, 1.15f), new Vector3(1.1f, 1.1f, 1.1f),
            Vector3.one, Vector3.zero
            );
        yield return new WaitForSeconds(0.5f);
        ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");
        _present.gameObject.SetActive(false);
    }


    #endregion



    #region Event handlers
    private void Init() {
        if (Player.Current == null) {
            Debug.LogError("Player.Current");
            return;
        }
        var quests = Player.Current.Quests;
        var repaired = quests.TrainIsRepaired;
        if (workArrow != null)
            workArrow.SetActive(repaired);
        // Before the repair, Init re-runs itself on the repair event, removing the handler first
        // so repeated calls subscribe only once.
        if (!repaired) {
            CBQuestManager.OnTrainRepaired -= Init;
            CBQuestManager.OnTrainRepaired += Init;
            return;
        }
        // Runs on every visibility change, so handlers are removed before being added; errors here
        // are ignored.
        try {
            Quests_OnTrainReward();
            Quests_OnTrainTask();
            quests.OnTrainReturn -= Quests_OnTrainSend;
            quests.OnTrainReward -= Quests_OnTrainReward;
            quests.OnTrainTask -= Quests_OnTrainTask;
            Train.instance.onReturn -= train_onReturn;
            quests.OnTrainReturn += Quests_OnTrainSend;
            quests.OnTrainReward += Quests_OnTrainReward;
            quests.OnTrainTask += Quests_OnTrainTask;
            Train.instance.onReturn += train_onReturn;
        }
        catch (Exception) {
        }
    }

	void train_onReturn (){
		// Presents appear only when the train comes back with bonus rewards.
		if ( Player.Current.Quests.TrainBonus.Count > 0 ){
			ShowPresents();
        }
	}

	private void Quests_OnTrainTask () {
        var tasks = Player.Current.Quests.TrainQuest.tasks;
        var i = 0;
        foreach (var task in tasks) {
            // Marks follow task order: task i marks image i, and tasks past carriageCount are
            // ignored.
            if (task.State == QuestState.Done && i < carriageCount) {
                Instance.doneCarriages[i].enabled = true;
            }
            i++;
        }
    }

    private void Quests_OnTrainReward () {
        // The list is emptied, then element i is filled with the id and count of the i-th probable
        // reward.
        rewards.Clear(0);
        var i = 0;
        foreach (var v in Player.Current.Quests.ProbableReward(Player.Current.Quests.TrainQuest)) {
            var visualItem = (ItemPrefab) rewards.getElement(i);
            visualItem.Init(v.id, v.Count.ToString());
            visualItem.transform.localRotation = Quaternion.identity;
            i++;
        }
    }

    private void Quests_OnTrainSend() {
        // On the quests' OnTrainReturn event, every done mark is hidden again, and null images are
        // skipped.
        foreach (var ims in doneCarriages) {
            if(ims!=null) ims.enabled = false;
        }
    }

    private void Awake (){
        var entityView = transform.GetComponent<EntityView>();
        // Without an EntityView, the station has no entity to follow and turns itself off.
        if (entityView == null) {
            gameObject.SetActive(false);
            return;
        }
        
        _entityBase = entityView.Entity;

        _entityBase.OnThisEntityVisibility += (entityView1, b) => {
            if(b) Init();
        };
        Instance = this;
        // Presents stay hidden until ShowPresents is called.
        foreach (var present in Presents) {
            present.gameObject.SetActive(false);
        }
    }

    private void OnDestroy() {
        CBQuestManager.OnTrainRepaired -= Init;
        var quests = Player.Current.Quests;
        quests.OnTrainReturn -= Quests_OnTrainSend;
        quests.OnTrainReward -= Quests_OnTrainReward;
        quests.OnTrainTask -= Quests_OnTrainTask;
        Train.instance.onReturn -= train_onReturn;
    }
    #endregion
}
