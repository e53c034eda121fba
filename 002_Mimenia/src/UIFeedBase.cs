/*
 * Base for the feed window over a production building. Open calls Init with the tapped entity, and
 * the subclass's SetTargets picks the group of entities to act on. The subclass's SetUIInfo then
 * says whether UpdateUI builds a harvest basket, recipe tiles or a progress bar. While a tile is
 * dragged, DragHandlerRoutine passes the object under the pointer to the subclass's DragHandle
 * each frame, and handled entities are listed so each is handled once per drag. CurrentFeedWindow
 * points at the open window between OnOpen and OnClose, and OnClose removes the drag, scroll and
 * job subscriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Animator = UnityEngine.Animator;
using Debug = UnityEngine.Debug;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public abstract class UIFeedBase : WindowBase
{
	/// <summary>
	/// Swipe count that triggers the one-time zoom in DragHandlerRoutine, for players below level
	/// 3.
	/// </summary>
	private const Int32 SwipeCountBeforeZoom = 3;
	/// <summary>
	/// Upper bound on the number of points fed to the swipe line in Init.
	/// </summary>
	private const Int32 SwipeLineMaxEntities = 5;

	#region Vars
	[SerializeField] protected GroupLayoutPool RecieptItems;
	[SerializeField] private GameObject smallBgGameObject;
	[SerializeField] private Animator arrowAnimator;

	[Serializable]
	private class CustomEntityIcon
	{
		public EntityData Entity;
		public Sprite Icon;

		public CustomEntityIcon(EntityData _entity, Sprite _icon)
		{
			Entity = _entity;
			Icon   = _icon;
		}
	}

	/// <summary>
	/// Per-entity icon overrides looked up by GetSawingIcon. When one matches the target,
	/// InitReciept shows it instead of the recipe item's icon.
	/// </summary>
	[SerializeField] private List<CustomEntityIcon> customIcons = new List<CustomEntityIcon>();

	/// <summary>Если TRUE - сразу после открытия окна собирает то, что с него собирается.</summary>
	public bool CollectInTap;

	public bool MoveCamera;

	public LineRenderer LineDrawer;

	public float animDelay = 8f;

	/// <summary>
	/// Entities already handled in the current drag. The list is cleared at drag start and whenever
	/// a target job begins or finishes production.
	/// </summary>
	private readonly List<EntityBase> CollectedItem = new List<EntityBase>();

	/// <summary>
	/// Set once an entity is handled during a drag. It makes ReciepeDragEnd close the window and is
	/// reset in OnClose.
	/// </summary>
	private Boolean isCollected;
	#endregion

	#region Static
	/// <summary>
	/// Set in OnOpen and cleared in OnClose; GetItemObject returns null while it is null.
	/// </summary>
	public static UIFeedBase CurrentFeedWindow;

	protected abstract bool DragHandle([NotNull] GameObject _mouseObject, Int32 _reciepeId);

	protected abstract void SetUIInfo(ref FeedUIResult _info);

	protected Sprite GetSawingIcon(EntityBase _entity)
	{
		CustomEntityIcon icon = customIcons.Find(t => t.Entity == _entity.EntityData);
		return icon != null ? icon.Icon : null;
	}
	#endregion

	public GroupLayoutPool getRecieptItems
	{
		get
		{
			return RecieptItems;
		}
	}

	#region Functions
	/// <summary>
	/// Steps through pool indices until getElement returns null and returns the element whose
	/// DragItemPrefab has the item's id. A null item maps to -1, the id InitBasket gives the
	/// harvest basket.
	/// </summary>
	public static GameObject GetItemObject([CanBeNull] ItemData _item)
	{
		if (CurrentFeedWindow == null) return null;
		GroupLayoutPool recieptItems = CurrentFeedWindow.RecieptItems;
		Int32 itemId = _item != null ? _item.id : -1;
		for (Int32 i = 0; /* loop is broken inside, not in condition */; i++)
		{
			LayoutElement le = recieptItems.getElement(i, false, true);
			if (le == null) break;
			DragItemPrefab di = le.GetComponent<DragItemPrefab>();
			if (di.ItemId == itemId) return le.gameObject;
		}
		return null;
	}

	protected void SetAxis(Boolean _vertical)
	{
		RecieptItems.GetComponent<GridLayoutGroup>().startAxis = _vertical ? GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal;
	}

	/// <summary>скрыть все prefabs'ы</summary>
	protected virtual void HidePanelAndItems()
	{
		HidePanel();
		arrowAnimator.gameObject.SetActive(false);
		// Tiles not being dragged are hidden. The one being dragged stays visible with its
		// background turned off.
		DragItemPrefab[] di = GetComponentsInChildren<DragItemPrefab>();
		foreach (DragItemPrefab item in di)
			// ReSharper disable once MergeConditionalExpression
			if (!item.isDrug) item.gameObject.SetActive(false);
			else
			{
				item.ActiveBG(false);
			}
	}
	/// <summary>
	/// Calls HidePanel first, then turns the arrow on and restarts its animation before the small
	/// background is shown again.
	/// </summary>
	protected void ShowPanel()
	{
		HidePanel();
		arrowAnimator.gameObject.SetActive(true);
		StartAnim();
		smallBgGameObject.SetActive(true);
	}

	protected void HidePanel()
	{
		smallBgGameObject.SetActive(false);
	}

	protected Boolean IsInCollectedItem(EntityBase entity)
	{
		return CollectedItem.Contains(entity);
	}

	/// <summary>
	/// Records the entity so DragHandle implementations can skip it through IsInCollectedItem, and
	/// flags that this drag did something.
	/// </summary>
	protected void AddInCollectedItem(EntityBase addedEntity)
	{
		CollectedItem.AddOnce(addedEntity);
		isCollected = true;
	}

	/// <summary>
	/// Runs from onReciepeDragStart and resets the swipe count and the per-drag list. Polling
	/// starts only while this window's object is active, because Unity cannot start a coroutine on
	/// an inactive object.
	/// </summary>
	protected void ReciepeDragStart(Int32 _reciepeId)
	{
		swiped = 0;
		CollectedItem.Clear();
		if (gameObject.activeSelf) StartCoroutine(DragHandlerRoutine(_reciepeId));
	}

	/// <summary>
	/// Successful swipes in the current drag. It is set to Int32.MinValue after zooming, so it
	/// cannot reach the threshold again before the next ReciepeDragStart.
	/// </summary>
	private Int32 swiped;
	/// <summary>Обрабатывает тычки по объектам с целью сдвинуть/собрать.</summary>
	private IEnumerator DragHandlerRoutine(Int32 _reciepeId)
	{
		// Runs once per frame while the primary button is held. Example: a level 2 player makes a
		// third successful swipe while zoomed out further than the Swipe level. The camera zooms
		// in, and the old zoom goes to lastZoom for ReciepeDragEnd to restore.
		while (Mimenia.SDK.Input.GetMouseButton(0))
		{
			GameObject find = GameCamera.instance.GetScreenPointObject(0);
			if (find != null)
				if (DragHandle(find, _reciepeId))
				{
					++swiped;
					if (Player.Current.level < 3 && swiped >= SwipeCountBeforeZoom)
					{
						swiped = Int32.MinValue;
						if (GameCamera.instance.zoom < GameCamera.instance.GetZoomValue(GameCamera.ZoomLevel.Swipe))
						{
							lastZoom = GameCamera.instance.zoom;
							GameCamera.instance.Zoom(GameCamera.ZoomLevel.Swipe, false);
						}
					}
				}
			yield return null;
		}
	}

	/// <summary>
	/// Zoom to restore after a drag; -1 means the drag did not zoom.
	/// </summary>
	private Single lastZoom = -1f;
	/// <summary>
	/// Restores the pre-swipe zoom if there was one, then closes the window if any entity was
	/// handled during the drag.
	/// </summary>
	protected virtual void ReciepeDragEnd()
	{
		if (lastZoom >= 0f)
		{
			GameCamera.instance.Zoom(lastZoom, false);
			lastZoom = -1f;
		}
		if (isCollected) this.Close(false);
	}

	public enum ItemCount
	{
		One = 1,
		Two
	}

	/// <summary>
	/// Local offsets for recipe tiles: One gives a single slot, and any other value gives two.
	/// </summary>
	public static Vector3[] GetPosition(ItemCount count)
	{
		switch (count)
		{
		case ItemCount.One:
			return new[] {new Vector3(45, 5, 0)};
		}
		return new[] {new Vector3(40, 45, 0), new Vector3(0, -60, 0)};
	}

	protected class FeedUIResult
	{
		[CanBeNull]
		public Sprite HarvestSprite;

		[CanBeNull]
		public List<ItemCraftData> Receipes;

		[CanBeNull]
		public ComponentJobQueueData ProgressbarTarget;
	}

	protected EntityBase[] targets;
	/// <summary>
	/// The setter replaces the whole array with a single entity. The getter returns element 0, or
	/// null when there is none.
	/// </summary>
	protected EntityBase target
	{
		get
		{
			if (targets == null || targets.Length == 0)
				return null;
			return targets[0];
		}
		set
		{
			targets = new[] {value};
		}
	}

	protected ComponentJobQueueData[] targetJobs { get; private set; }
	/// <summary>
	/// Job queue of the first target, or null when there are no targets or the first target has
	/// none.
	/// </summary>
	protected ComponentJobQueueData targetJob
	{
		get
		{
			if (targetJobs == null || targetJobs.Length == 0)
				return null;
			return targetJobs[0];
		}
	}

	/// <summary>
	/// By default only the tapped entity is used. Overrides may set several targets or null, and
	/// null makes Init close the window.
	/// </summary>
	protected virtual void SetTargets(EntityBase _entity)
	{
		target = _entity;
	}

	/// <summary>Вызывает основную логику</summary>
	public void Init(EntityBase _entity)
	{
		// Drops job-event handlers from the previous targets before SetTargets replaces them.
		Unsubscribe();
		if (_entity == null)
		{
			this.Close(false);
			return;
		}

		SetTargets(_entity);
		if (targets == null)
		{
			this.Close(false);
			return;
		}
		targetJobs = new ComponentJobQueueData[targets.Length];
		// targetJobs is parallel to targets. An entry is null when its entity has no job queue,
		// and such entries are skipped below.
		for (var i = targets.Length - 1; i >= 0; --i)
			targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();

		foreach (ComponentJobQueueData job in targetJobs)
		{
			if (job == null) continue;
			job.OnProduceBegin += OnProduceBegin;
			job.OnProduceFinish += OnProduceEnd;
		}

		UpdateUI();
		AfterInit();

		// Taken before the tap-collect below, so the swipe line follows the state the window
		// opened with.
		Boolean gotDrop = targetJob != null && targetJob.GotDrop();
		// With CollectInTap, a producer collects directly. For any other target, the first job
		// claims all its drops.
		if (CollectInTap)
		{
			var producer = target as EntityProducer;
			if (producer != null)
				producer.TryCollect();
			else if (targetJob != null)
				targetJob.ClaimDropAll(true, null);
		}

		GameCamera.OnScrollBegin += OnScrollBegin;
		
		// draw swipe line only for big buildings
		if (LineDrawer == null || targets.Length < 2) return;

		// Picks the line points: targets with drops if the tapped target had a drop, otherwise
		// targets without a job. No such target closes the window, and a single one draws no line.
		List<EntityBase> drawSourceEntities = new List<EntityBase>(targets.Length);
		foreach (ComponentJobQueueData job in targetJobs)
		{
			if (job == null) continue;
			if (gotDrop && job.GotDrop())
				drawSourceEntities.Add(job.Entity);
			else if (!gotDrop && !job.GotJob())
					drawSourceEntities.Add(job.Entity);
		}

		if (drawSourceEntities.Count == 0)
		{
			this.Close(false);
			return;
		}
		if (drawSourceEntities.Count < 2) return;

		List<EntityBase> sortedEntities = new List<EntityBase>(drawSourceEntities.Count);

		//sort points before first circle bezier looks weard due to tangent =)
		sortedEntities.Add(target);
		drawSourceEntities.Remove(target);
		EntityBase previous = null;
		// Builds a greedy chain from the tapped target. Each step takes the remaining entity with
		// the lowest score: distance plus 25 times the cosine between the step and the direction
		// back to the previous point. Example: a candidate 100 units straight ahead scores 75 and
		// one 90 units straight back scores 115, so the chain keeps going forward. The loop ends
		// when no entity remains.
		while (true)
		{
			EntityBase lastSorted = sortedEntities.Last(null);
			Vector3 lastVector = lastSorted.ViewObjectWorldPosition;
			
			Single nearestValue = Single.MaxValue;
			
			Vector3 previousDirection = previous != null ? (previous.ViewObjectWorldPosition - lastVector).normalized : Vector3.zero;

			EntityBase nearest = null;
			foreach (EntityBase entity in drawSourceEntities)
			{
				Vector3 direction = entity.ViewObjectWorldPosition - lastVector;
				Single distance   = direction.magnitude;

				Single difference = distance + (previous != null ?  Vector3.Dot(previousDirection, direction/distance) * 25 : 0);
				if (difference < nearestValue)
				{
					nearest = entity;
					nearestValue = difference;
				}
			}
			if (nearest == null) break;
			previous = lastSorted;
			
			drawSourceEntities.Remove(nearest);
			sortedEntities.Add(nearest);
		}

		//avoiding too big interface inexactness
		//we are taking first points in "nice" area
		Single maxDrawDistance = 400f * (Single)GameCamera.instance.zoom;
		Vector3 firstPoint = sortedEntities.First<EntityBase>(null).ViewObjectWorldPosition;
		Int32 countCollected = 0;
		List<Vector3> points = new List<Vector3>(sortedEntities.Count);
		foreach (EntityBase entity in sortedEntities)
		{
			Vector3 entityWorldPosition = entity.ViewObjectWorldPosition;
			if ((entityWorldPosition - firstPoint).sqrMagnitude < maxDrawDistance && countCollected < SwipeLineMaxEntities)
			{
				points.Add(entityWorldPosition);
				if (++countCollected >= SwipeLineMaxEntities)
					break;
			}
		}

		// Three or more points become a curve; two are kept as a straight segment.
		points = SmoothBezier(points);

		//smooth beziers

		Vector3 aboveCamera = UnityEngine.Camera.main.transform.forward * 2;

		// Each point is shifted two units against the camera's forward vector, which moves the
		// line toward the camera from the buildings.
		Int32 iterator = 0;
		LineDrawer.SetVertexCount(points.Count);
		for (Int32 i = 0; i < points.Count; i++)
			LineDrawer.SetPosition(iterator++, points[i] - aboveCamera);

		LineDrawer.enabled = true;
		gameObject.SetActive(true);
		// DrawerShow is started by name so that OnClose can stop it by the same name.
		StartCoroutine("DrawerShow");
	}

	/// <summary>
	/// Replaces each segment with a cubic Bézier sampled 2^_subdivisions times. Tangents at inner
	/// points follow the neighbouring points, and at the ends they follow the adjacent segment.
	/// Example: 3 points with the default 3 subdivisions give 2 segments of 8 samples plus the
	/// final point, 17 points. Paths of two or fewer points are returned as given.
	/// </summary>
	public static List<Vector3> SmoothBezier(List<Vector3> _path, Single _bezierTangentLength = 0.5f, Int32 _subdivisions = 3)
    {
		if (_path.Count <= 2) return _path;
		if (_subdivisions < 0)
			_subdivisions = 0;

		Int32 subDivs = (1 << _subdivisions);

		List<Vector3> subdividedPoints = Pathfinding.Util.ListPool<Vector3>.Claim();

		for (Int32 i = 0; i < _path.Count - 1; i++)
        {
			Vector3 dir1;
			if (i == 0)
				dir1 = _path[i+1] - _path[i];
			else
				dir1 = _path[i+1] - _path[i-1];

			Vector3 dir2;
			if (i >= _path.Count - 2)
				dir2 = _path[i] - _path[i+1];
			else
				dir2 = _path[i] - _path[i+2];

			dir1 *= _bezierTangentLength;
			dir2 *= _bezierTangentLength;

			Vector3 prev = _path[i];
			Vector3 prevTang = prev + dir1;
			Vector3 next = _path[i+1];
			Vector3 nextTang = next + dir2;

			for (Int32 j = 0; j < subDivs; j++)
            {
				subdividedPoints.Add(Pathfinding.AstarMath.CubicBezier(prev, prevTang, nextTang, next, j*(1.0f/subDivs)));
			}
        }

		// Make sure last point is there
		subdividedPoints.Add(_path[_path.Count - 1]);
		return subdividedPoints;
	}

	/// <summary>Отображение линии передвижения</summary>
	IEnumerator DrawerShow()
	{
		// Animates the texture scale in a loop. x falls from 1000 to 1 over about two seconds,
		// then shrinks from 1 to 0 in about two thirds of a second, and this repeats until OnClose
		// stops it.
		Material mat = LineDrawer.material;
		mat.mainTextureScale = Vector2.zero;
		mat.mainTextureOffset = Vector2.zero;
		yield return new WaitForSeconds(0.2f);
		while (true)
		{
			Single time = 0.001f;
			while (time < 1)
			{
				time = Mathf.Min(1, time + Time.deltaTime * 0.5f);
				mat.mainTextureScale = new Vector2(1f / time, 1f);
				yield return null;
			}
			time = 1f;
			while (time > 0)
			{
				time = Mathf.Max(0, time - Time.deltaTime * 1.5f);
				mat.mainTextureScale = new Vector2(time, 1);
				yield return null;
			}
		}
	}

	/// <summary>
	/// Any camera scroll closes the window. It is subscribed in Init and removed in OnClose.
	/// </summary>
	private void OnScrollBegin()
	{
		this.Close(false);
	}

	protected virtual void AfterInit() {}

	/// <summary>Дополнение для некоторых ококошек, которые подписываются не в OnOpen, а в Open</summary>
	private void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		CollectedItem.Clear();
	}
	/// <summary>Дополнение для некоторых ококошек, которые подписываются не в OnOpen, а в Open</summary>
	private void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		CollectedItem.Clear();
	}

	/// <summary>Обновление панелей и информации на них</summary>
	protected virtual void UpdateUI(Boolean _noclose = false)
	{
		// Rebuilds the panel from scratch. The window closes, unless _noclose is set, when there
		// is neither basket nor recipe. So a result with only a progress bar opens
		// UIProgressInterface and closes this window.
		RecieptItems.Clear();

		FeedUIResult info = new FeedUIResult();
		SetUIInfo(ref info);

		if (info.HarvestSprite != null)
			InitBasket(info.HarvestSprite);
		if (info.Receipes != null)
			InitReciept(info.Receipes);
		if (info.ProgressbarTarget != null)
			UIProgressInterface.Open<UIProgressInterface>(info.ProgressbarTarget.Entity);
		if (!_noclose && info.HarvestSprite == null && info.Receipes == null)
			this.Close(false);
	}

	/// <summary>Метод который описывает инициализацию рецепта</summary>
	protected virtual void InitReciept(List<ItemCraftData> _reciept)
	{
		// Tiles are taken from the pool in recipe order. The first two get fixed offsets (one
		// offset for a single recipe), and later ones keep their layout position. A recipe with
		// components shows and reports its first component, otherwise its product, and a custom
		// icon for the target replaces only the shown icon.
		Int32 i = -1;

		Vector3[] listVectors;
		//Привязка к задней детали рецепта
		if (_reciept.Count > 1)
			listVectors = GetPosition(ItemCount.Two);
		else
			listVectors = GetPosition(ItemCount.One);

		foreach (ItemCraftData item in _reciept)
		{
			DragItemPrefab recieptItem = RecieptItems.getElement(++i).GetComponent<DragItemPrefab>();
			Sprite icon = GetSawingIcon(target);
			Sprite itemIcon =  item.Components.Count > 0 ? item.Components[0].Data.icon : item.Item.Data.icon;
			Int32 itemId = item.Components.Count > 0 ? item.Components[0].id : item.Item.id;
			recieptItem.Init(icon ?? itemIcon, target.EntityData.Category, true, itemId);
			if (i < listVectors.Length) recieptItem.transform.localPosition = listVectors[i];
		}

		// Farm and factory targets also raise the producer drag-start event.
		EntityCategory cat = target.EntityData.Category;
		if (cat == EntityCategory.Farm || cat == EntityCategory.Factory)
			UIEventManager.OnProducerDragStart.Execute(target);
	}

	/// <summary>Метод который описывает инициализацию корзины</summary>
	protected virtual void InitBasket(Sprite _spr)
	{
		// The basket always uses pool element 0 at the single-item offset, with id -1 so that
		// GetItemObject(null) finds it.
		DragItemPrefab basket = RecieptItems.getElement(0).GetComponent<DragItemPrefab>();
		basket.transform.localPosition = GetPosition(ItemCount.One)[0];
		EntityCategory cat = target.EntityData.Category;
		basket.Init(_spr, cat, true, -1);
	}

	private void Unsubscribe()
	{
		// Does nothing until targets have been set by an Init.
		if (targets == null)
			return;

		foreach (ComponentJobQueueData job in targetJobs)
		{
			if (job == null) continue;
			job.OnProduceBegin -= OnProduceBegin;
			job.OnProduceFinish -= OnProduceEnd;
		}
	}

	/// <summary>Открывает это окно, инициализирует его, и если что - закрывает его обратно (один интерфейс на тыщу мелких фабрик)) </summary>
	public override Boolean Open(EntityBase _entity)
	{
		// Init may close the window straight away (no entity, no targets, nothing to show), and
		// Open still returns true.
		if (Open())
		{
			Init(_entity);
			return true;
		}
		return false;
	}

	/// <summary>Определяет работу окошка при его открытии</summary>
	public override void OnOpen()
	{
		CurrentFeedWindow = this;
		// Removing the handlers before adding them keeps a single subscription if OnOpen runs
		// again without OnClose.
		UIEventManager.onReciepeDragStart -= ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
		UIEventManager.onReciepeDragStart += ReciepeDragStart;
		UIEventManager.onReciepeDragEnd += ReciepeDragEnd;
	}

	/// <summary>Определяет работу окошка при его закрытии</summary>
	public override void OnClose()
	{
		if (LineDrawer != null)
		{
			LineDrawer.enabled = false;
			StopCoroutine("DrawerShow");
		}
		DragItemPrefab[] di = GetComponentsInChildren<DragItemPrefab>();
		// Tiles being dragged get OnEndDrag(null) instead of being hidden.
		foreach (DragItemPrefab item in di)
			if (!item.isDrug)
				item.gameObject.SetActive(false);
			else
				item.OnEndDrag(null);

		isCollected = false;
		CurrentFeedWindow = null;
		GameCamera.OnScrollBegin -= OnScrollBegin;
		UIEventManager.onReciepeDragStart -= ReciepeDragStart;
		UIEventManager.onReciepeDragEnd -= ReciepeDragEnd;
		// This window's handlers are already removed, so only other listeners hear the drag end
		// and ReciepeDragEnd here does not run.
		if (UIEventManager.onReciepeDragEnd != null)
			UIEventManager.onReciepeDragEnd();
		Unsubscribe();
	}
	#endregion

	#region Animation
	protected void StartAnim()
	{
		if (arrowAnimator == null) return;
		arrowAnimator.CrossFade("Start", 0);
		// StopAllCoroutines ends every coroutine on this window, including the drag poller and
		// DrawerShow, before the arrow loop restarts.
		StopAllCoroutines();
		StartCoroutine(UpdateAnimation());
	}

	/// <summary>
	/// Replays the arrow's Start state every animDelay seconds until coroutines are stopped.
	/// </summary>
	IEnumerator UpdateAnimation()
	{
		while (true)
		{
			yield return new WaitForSeconds(animDelay);
			arrowAnimator.CrossFade("Start", 0);
		}
	}
	#endregion
}
