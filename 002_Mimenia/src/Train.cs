/*
 * Moves the train along Bezier paths with iTween and manages its cars. On player load, it sizes
 * the car list and places the train, and a locked train runs the locked path. SendTrain leaves by
 * path2, and SummonTrain comes back by path or pathSpeedUp; each stores a one-time callback on
 * onReturn. PathBegin switches car colliders off and sends the cars off, while PathDone makes the
 * train available only at path's last node. InitCarriages fills the cars from the quest bonus or
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

/// <summary>
/// Класс паравоз.
/// </summary>
public class Train : Vehicle, IClickable {

    #region Fields



    #endregion

    #region Constants

    public const string locale_key = "train";
	/// <summary>
	/// Offset between neighbouring cars, added once per car in LoadCarriages.
	/// </summary>
	private const float DeltaX = 1.45f;
	private const float DeltaY = 0.7f; 
	private const float DeltaZ = 1.3f; 

    #endregion

    #region Properties

	public static Train instance;

	//Аниматор, отвечающий за включение/выключение анимации трубы дыма.
	public Animator myAnimator;

    public Carriage[] Carriages;
	public Carriage defaultCarriage;

	public override bool unlocked{
		get{
            return Player.Current.Quests.TrainUnlocked;
		}
	}

	private long cooldown{
		get{
            return Player.Current.Quests.currentTrainTimer;
		}
	}

    #endregion

    #region Methods



    #endregion

    #region Event handlers

    void OnLoad(Player player, bool first) {
        ToggleWiggle(false);
		LoadCarriages();
        // A train whose trip is over stands at home, the end of its main path, ready for taps; one
        // still away waits at the start of that path until it is called back.
        if (unlocked && cooldown > 0L) {
            transform.position = path[path.count - 1];
            PathDone();
            return;
        }
        if (!unlocked) {
            transform.position = pathLocked[0];
            // A locked train runs the locked path from its first point.
            Set(pathLocked.nodes);
            return;
        }
        transform.position = path[0];	
    }

    #endregion

    #region Vehicle implementation

	public override void OnReturn ()
	{
		base.OnReturn ();
        AudioController.Play(locale_key, transform);
	}

    /// <summary>
    /// Инициализация эвентов
    /// </summary>
    protected override void Awake(){
        base.Awake();
        Player.OnLoaded += OnLoad;
		instance = this;
	}

	/// <summary>
	/// Фунция отправки поезда.
	/// </summary>
	public void SendTrain(EventHandler onReturn = null) {
		//Если он уже отправился то не отправляем.
		if(!available) return;
		// Together with the check above, only an available and unlocked train leaves, and the
		// callback is added to onReturn before the move.
		if(!unlocked) return;
		onReturnOnce = onReturn;
		if(onReturnOnce != null) this.onReturn += onReturnOnce;
		speed = defaultSpeed;
		Set (path2.nodes);
	}

	/// <summary>
	/// Фунция призыва поезда.
	/// </summary>
	public void SummonTrain(EventHandler onReturn = null, bool speedUp = false) {
		//Если он уже пришел то не отправляем.
		if(available) return;
		if(!unlocked) return;
		onReturnOnce = onReturn;
		if(onReturnOnce != null) this.onReturn += onReturnOnce;
		iTween.Stop(gameObject);
		//Выключаем дым.
        smokeAnim.SetActive(false);
		// A speed-up summon starts at pathSpeedUp's first point with speedUpSpeed; otherwise it
		// uses path and defaultSpeed.
		transform.position = speedUp ? pathSpeedUp[0] : path[0];
		speed = speedUp ? speedUpSpeed : defaultSpeed;
		Set (speedUp ? pathSpeedUp.nodes : path.nodes);
	}

	protected override void Set (Transform[] currentPath){
		iTween.Stop(gameObject);
		PathBegin ();
		float distance = 0;
		// The duration is the path length divided by speed: segments of 3 and 4 take 7 s at speed
		// 1 and 14 s at speed 0.5.
		for(int i=1;i<currentPath.Length;i++){
			distance+=Vector3.Distance(currentPath[i].position, currentPath[i-1].position);
		}
		// iTween calls PathDone by name on this object when the move completes.
		iTween.MoveTo(gameObject, iTween.Hash("path", currentPath, "time", distance/speed, "looktime", 0.5f, "easetype", "easeInOutSine", "oncomplete", "PathDone"));		
	}

	protected override void PathDone ()
	{	
		//Выключаем дым
		myAnimator.CrossFade("Off", 0.0f);
		// Exact equality with path's last node decides arrival; a move ending anywhere else leaves
		// the train unavailable, with no OnReturn call.
		available = path.nodes[path.nodes.Length-1].transform.position == transform.position;
		if(available){
			OnReturn();
			SetCarriegesCollider(true);
		}
        smokeAnim.SetActive(false);
	}

	protected override void PathBegin ()
	{
		//Включаем дым
        smokeAnim.SetActive(true);
		myAnimator.CrossFade("On", 0.0f);		
		// The cars lose their colliders, and each Go(true) empties its car and plays the departure
		// animation.
		SetCarriegesCollider(false);
		base.PathBegin();
		// The train itself stays tappable on its way: its window tells it comes, or offers the speed-up.
		collider.enabled = true;
	}

    #endregion

	#region Serialized fields

    [SerializeField]
    private BezierPath path2;

    [SerializeField]
    private BezierPath pathSpeedUp;

    [SerializeField]
    private BezierPath pathLocked;

	[SerializeField]
    private GameObject smokeAnim;

	[Tooltip("Обычная скорость")]
	[SerializeField]
	private float defaultSpeed = 1.0f;

	[Tooltip("Скорость при возвращении за кристаллы")]
	[SerializeField]
	private float speedUpSpeed = 0.5f;

	#endregion

	public void OnTap(){
        if(Player.Active.IsCurrent())
            GUIManager.Instance.GetWindow<UITrainInterface>().Open(null);
	}

    protected override void OnDisable() {
        Player.OnLoaded -= OnLoad;
        base.OnDisable();
    }


	void SetCarriegesCollider(bool enable){
		foreach(var c in Carriages){
			c.MyCollider.enabled = enable;
			// Go acts only on true, so on arrival the cars just get their colliders back.
			c.Go(!enable);
		}
	}
    /// <summary>
    /// Flattens the reward sets in order; for example, [a,b] and [c] give [a,b,c].
    /// </summary>
    Item[] allRewards(List<Item[]> rewards){
        var result  = new List<Item>();
		foreach(var reward in rewards){
			foreach(var item in reward){
				result.Add(item);
			}
		}
        return result.ToArray();
    }
    public void InitCarriages() {
        var qm = Player.Current.Quests;
        if (!unlocked) {
            foreach (var c in Carriages) {
                c.Clear();
            }
        }
        else {
            var count = 0;
            var needL = Carriages.Length;
            if (qm.TrainBonus.Count > 0) {
                // With more bonus sets than cars, car 0 takes every item combined (for example, 6
                // sets on 4 cars), the list is cleared and the other cars are emptied.
                if (needL < qm.TrainBonus.Count){
                	Carriages[0].HaveReward(allRewards(qm.TrainBonus));
                	qm.TrainBonus.Clear();
                	count = 1;
					for (; count < needL; count++) {
                    	Carriages[count].Clear();
                	}
                }else if (needL > qm.TrainBonus.Count){
                	for (; count < qm.TrainBonus.Count; count++) {
                    	Carriages[count].HaveReward(qm.TrainBonus[count]);
						
                	}
                	if (count < needL)
                    	for (; count < needL; count++) {
                        	Carriages[count].Clear();
                    	}
				}else{
                    for (; count < qm.TrainBonus.Count; count++) {
                        Carriages[count].HaveReward(qm.TrainBonus[count]);
                        
                    }
				}
            }
            else {
                var task = qm.TrainQuest;
                var tasks = task.tasks;
                // Tasks fill the cars in order, tasks beyond the car count get no car, and
                // leftover cars are emptied.
                foreach (var t in tasks) {
                    if (count < needL) {
                        Carriages[count].NeedItem(t);
                        count++;
                    }
                }
                if (count < needL) {
                    for (; count < needL; count++) {
                        Carriages[count].Clear();
                    }
                }
            }
        }
    }

	void LoadCarriages(){
        var carriageCount = Player.Current.Quests.trainCarriageCount;
		if(Carriages == null || Carriages.Length==carriageCount){
			return;
		}
        foreach(var c in Carriages){
            // Every clone is destroyed, and the default car is kept and reused as car 0.
            if(c != null && c != defaultCarriage) Destroy(c.gameObject);
        }
        Carriages = new Carriage[carriageCount];
		Carriages[0] = defaultCarriage;
		defaultCarriage.Index = 0;
		var localPosition = defaultCarriage.transform.localPosition;
		for(int i=1; i<carriageCount; ++i){
			if(Carriages[i] == null){
				var newCarriage = Instantiate (defaultCarriage);
				newCarriage.Index = i;
				newCarriage.transform.SetParent(defaultCarriage.transform.parent);
				// The offsets add up, so car i sits i deltas from car 0; for example, car 2 is at
				// +2.9, +1.4, +2.6.
				localPosition.x+= DeltaX;
				localPosition.y+= DeltaY;
				localPosition.z+= DeltaZ;
				newCarriage.transform.localPosition = localPosition;
				newCarriage.transform.localScale = defaultCarriage.transform.localScale;
				newCarriage.transform.localRotation = Quaternion.identity;
				Carriages[i] = newCarriage;
			}
		}
		// After a rebuild, the cars are filled from the quest state.
		InitCarriages();
	}
}
