using System;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using UnityEngine;

/// <summary>
/// Паровой корабль.
/// </summary>
public class Steamship: Vehicle {

    #region Fields



    #endregion

    #region Constants

    public const string locale_key = "steamship";

    #endregion

    #region Properties

	/// <summary>
	/// Last awakened ship; only one steamship is expected in the scene.
	/// </summary>
	public static Steamship instance;

	//Аниматор, отвечающий за включение/выключение анимации трубы дыма.
	public Animator myAnimator;

	public override bool unlocked{
		get{
            // The ship can sail only after the quest has repaired it.
            return Player.Current.Quests.ShipIsRepaired;
		}
	}

	/// <summary>
	/// Remaining voyage time from the player's quests; above zero means the ship is still away.
	/// </summary>
	private long cooldown{
		get{
            return Player.Current.Quests.currentShipTimer;
		}
	}

    #endregion

    #region Methods



    #endregion

    #region Event handlers

    /// <summary>
    /// After loading, the ship is placed to match saved state: away, locked or waiting at the
    /// start.
    /// </summary>
    void OnLoad(Player player, bool first) {
        ToggleWiggle(false);
        if (unlocked && cooldown > 0L)
        {
            // A ship still on cooldown waits at sea at the first point of the return path (at its last
            // point, the wharf's load would take it for home) and re-attaches the saved return callback.
            transform.position = path[0];
            onReturnOnce = Player.Current.Quests.ShipReturn;
            if (onReturnOnce != null)
                onReturn += onReturnOnce;
            return;
        }
        if (!unlocked){
            // A locked ship plays the locked path from its first point instead of standing still.
            transform.position = pathLocked[0];
            Set(pathLocked.nodes);
            return;
        }
        transform.position = path[0];	
    }

    #endregion

    #region Vehicle implementation

    /// <summary>
    /// Инициализация эвентов
    /// </summary>
    protected override void Awake(){
        base.Awake();
		instance = this;
        // PathDone also runs when the wharf loads, so availability is checked again on load.
        Wharf.OnWharfLoad += PathDone;
        // The ship's repair (the boat quests') repairs the steamship too.
        QuestManagerBoat.OnRepaired += RepairShip;
	}

	void RepairShip(QuestManagerBoat _boat) {
		Player.Current.Quests.TryRepairShip(true);
	}

	void OnDestroy() {
		Wharf.OnWharfLoad -= PathDone;
		QuestManagerBoat.OnRepaired -= RepairShip;
		Player.OnLoaded -= OnLoad;
	}

	// A repaired ship that is neither home nor under way comes back once its trip time is over,
	// and the goods its tourists bought are paid.
	protected override void Update() {
		base.Update();
		if (Player.Current != null && Player.Current.Loaded && unlocked && !available && !sailing && cooldown == 0L)
		{
			// The summon attaches the return callback again.
			onReturn -= onReturnOnce;
			SummonShip(Player.Current.Quests.ShipReturn);
		}
	}

	protected override void Start(){
		// Subscribed in Start, after all Awake calls, so other objects are ready when loading
		// fires.
		Player.OnLoaded += OnLoad;
	}

	/// <summary>
	/// Фунция отправки корабля.
	/// </summary>
	public void SendShip(EventHandler onReturn = null) {
		//Если он уже отправился то не отправляем.
		if(!available) return;
		if(!unlocked) return;
		// The callback is added to onReturn, and also kept in onReturnOnce for later use.
		onReturnOnce = onReturn;
		if(onReturnOnce != null) this.onReturn += onReturnOnce;
		speed = defaultSpeed;
		Set (path2.nodes);
	}

	/// <summary>
	/// Фунция призыва корабля.
	/// </summary>
	public void SummonShip(EventHandler onReturn = null, bool speedUp = false) {
		//Если он уже пришел то не отправляем.
		if(available) return;
		if(!unlocked) return;
		onReturnOnce = onReturn;
		if(onReturnOnce != null) this.onReturn += onReturnOnce;
		// Any running movement is stopped before the ship is placed back at the start of the
		// chosen path.
		iTween.Stop(gameObject);
		//Выключаем дым.
        smokeAnim.SetActive(false);
		transform.position = speedUp ? pathSpeedUp[0] : path[0];
		// The sped-up return uses its own path and speed.
		speed = speedUp ? speedUpSpeed : defaultSpeed;
		Set (speedUp ? pathSpeedUp.nodes : path.nodes);
	}

	protected override void Set (Transform[] currentPath){
		iTween.Stop(gameObject);
		PathBegin ();
		float distance = 0;
		for(int i=1;i<currentPath.Length;i++){
			distance+=Vector3.Distance(currentPath[i].position, currentPath[i-1].position);
		}
		// Duration is distance divided by speed, so 10 units at speed 0.5 take 20 seconds; a zero
		// speed breaks the timing.
		iTween.MoveTo(gameObject, iTween.Hash("path", currentPath, "time", distance/speed, "looktime", 0.5f, "easetype", "easeInOutSine", "oncomplete", "PathDone"));		
	}

	protected override void PathDone ()
	{	
		//Выключаем дым
		myAnimator.CrossFade("Off", 0.0f);
		// The ship counts as available only when it stops exactly on the final node of the main
		// path.
		sailing = false;
		available = path.nodes[path.nodes.Length-1].transform.position == transform.position;
		if(available){
			OnReturn();
			// The ship can be tapped again only once it is back.
			collider.enabled = true;
		}		
	}

	protected override void PathBegin ()
	{
		//Включаем дым
		myAnimator.CrossFade("On", 0.0f);
		sailing = true;
		base.PathBegin();
	}
    #endregion

	private bool sailing;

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




}
