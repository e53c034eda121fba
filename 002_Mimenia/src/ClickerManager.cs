/*
 * Manages groups of clickable things in a Unity scene: entity groups made of EntityData, and
 * prefab groups whose objects spawn in ClickerArea objects. A click enters through DoClick.
 * DoClick asks the OnClicked subscribers for permission, frees one usage slot of the group,
 * records the click on the current player and then activates clickers again. Activation first
 * checks level and quest conditions. Groups still waiting on a quest are kept in subscribed and
 * retried by TryLaunch whenever a quest begins. Dictionary links are flattened into serialized
 * lists in OnBeforeSerialize and rebuilt in OnAfterDeserialize. Group-to-area links are rebuilt
 * lazily on their first read.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

[ExecuteInEditMode]
public class ClickerManager : MonoBehaviour, ISerializationCallbackReceiver
{
	#region Init

	/// <summary>
	/// Raised through Execute with the group, the clicked entity or object info, and its
	/// GameObject; when Execute returns false, DoClick returns false before any usage or click
	/// counter changes.
	/// </summary>
	public static event Func<ClickerGroup, object, GameObject, bool> OnClicked;

	[SerializeField, HideInInspector]
	private int maxId = -1;

	/// <summary>
	/// maxId starts at -1 and is pre-incremented, so the first call returns 0 and each later call
	/// returns a new value that persists with the component.
	/// </summary>
	public int GetNextId()
	{
		return ++maxId;
	}

	#endregion

	private static ClickerManager instance;

	public ClickerObject DefaultObject;
	
	[SerializeField, HideInInspector]
	private List<ClickerArea> areas = new List<ClickerArea>();

	/// <summary>
	/// Indexed by item id; each entry lists the group indexes that drop that item, filled by
	/// FindProducers.
	/// </summary>
	[HideInInspector, SerializeField]
	private Producer[] producers = new Producer[0];

	public List<ClickerArea> Areas
	{
		get { return areas; }
	}

	/// <summary>
	/// Matches on the area's Index field, not its list position, and returns null when no area
	/// matches.
	/// </summary>
	public ClickerArea this[int _index]
	{
		get { return areas.Find(t => t.Index == _index); }
	}

	/// <summary>
	/// Uses the cached entry when the item id is in range, otherwise computes it on demand; a null
	/// Producer converts to an empty array.
	/// </summary>
	public int[] GetProducer(int _itemId)
	{
		return producers.IsInRange(_itemId) ? producers[_itemId] : FindProducer(ItemDatabase.instance[_itemId]);
	}

	/// <summary>
	/// Sizes the array to maxID + 1 so every item id from 0 to maxID has a slot; without an item
	/// database the old array is kept.
	/// </summary>
	private void FindProducers()
	{
		var items = ItemDatabase.instance;
		if (items == null) return;
		
		producers = new Producer[items.maxID + 1];
		for (var i = producers.Length - 1; i >= 0; i--)
			producers[i] = FindProducer(items[i]);
	}

	/// <summary>
	/// A group produces the item when the item's dropper keys contain the group index as a decimal
	/// string, e.g. a group with Index 7 matches the key "7"; AddOnce keeps an index from being
	/// listed twice when it appears in both group lists.
	/// </summary>
	private int[] FindProducer(ItemData _item)
	{
		if (_item == null) return new int[0];
		var dropperKeys = new List<string>(ToolsDropper.GetDropperKeys(_item));
		if (dropperKeys.Count == 0) return new int[0];
		var list = new List<int>();

		foreach (var clickerGroup in groups)
			if (dropperKeys.Contains(((int) clickerGroup.Index).ToString()))
				list.AddOnce(clickerGroup.Index);
		foreach (var prefabGroup in temps)
			if (dropperKeys.Contains(((int) prefabGroup.Index).ToString()))
				list.AddOnce(prefabGroup.Index);
		return list.ToArray();
	}

	[HideInInspector]
	public List<EntityGroup> groups = new List<EntityGroup>();

	/// <summary>
	/// Maps each EntityData to the entity group holding it; built in OnAfterDeserialize from the
	/// two parallel lists below.
	/// </summary>
	private Dictionary<EntityData, EntityGroup> groupLinks;

	private Dictionary<PrefabGroup, ClickerArea[]> group2Areas;

	/// <summary>
	/// Parallel to _groupLinks_values; the values are positions in groups, not group Index numbers.
	/// </summary>
	[SerializeField, HideInInspector]
	private List<EntityData> _groupLinks_keys = new List<EntityData>();

	[HideInInspector, SerializeField]
	private List<int> _groupLinks_values = new List<int>();

	[HideInInspector]
	public List<PrefabGroup> temps = new List<PrefabGroup>();

	/// <summary>
	/// Serialized form of group2Areas: each entry pairs a prefab group Index with the Index values
	/// of its areas.
	/// </summary>
	[HideInInspector, SerializeField]
	private List<TempLinkElem> _tempsLinksSaved = new List<TempLinkElem>();

	/// <summary>
	/// Last group number handed out by ClickerGroup.Index.
	/// </summary>
	[SerializeField, HideInInspector]
	private int maxGroup;

	/// <summary>
	/// Groups waiting for their required quest; while this list is non-empty, TryLaunch is attached
	/// to OnQuestBegin.
	/// </summary>
	private List<ClickerGroup> subscribed = new List<ClickerGroup>();

	/// <summary>
	/// Built from _tempsLinksSaved on first read; an area id that matches no area becomes a null
	/// entry, which Activate(PrefabGroup) logs and skips.
	/// </summary>
	private Dictionary<PrefabGroup, ClickerArea[]> Group2Areas
	{
		get
		{
			if (group2Areas == null)
			{
				group2Areas = new Dictionary<PrefabGroup, ClickerArea[]>(_tempsLinksSaved.Count);
				foreach (var elem in _tempsLinksSaved)
				{
					var areas = new ClickerArea[elem.AreaId.Length];
					for (var i = areas.Length - 1; i >= 0; i--)
						areas[i] = this.areas.Find(t => t.Index == elem.AreaId[i]);
					group2Areas.Add(FindGroup<PrefabGroup>(elem.GroupId), areas);
				}
			}
			return group2Areas;
		}
		
		set { group2Areas = value; }
	}


	public EntityGroup FindGroup(EntityData _entity)
	{
		if (_entity == null) return null;
		return groupLinks.GetOrDefault(_entity, null);
	}

	/// <summary>
	/// Prefab groups are searched before entity groups, and the as-cast yields null on a type
	/// mismatch, so FindGroup&lt;PrefabGroup&gt;(5) returns null when 5 belongs to an entity group.
	/// </summary>
	public T FindGroup<T>(int _index) where T : ClickerGroup
	{
		var result = temps.Find(t => t.Index == _index) as T;
		if (result == null) result = groups.Find(t => t.Index == _index) as T;
		return result;
	}


	public List<EntityClicker> GetGroupEntities(EntityData _entity)
	{
		return GetGroupEntities(FindGroup(_entity));
	}
		
	/// <summary>
	/// Gathers every live EntityClicker of the current player for each EntityData in the group.
	/// </summary>
	public List<EntityClicker> GetGroupEntities(EntityGroup _group)
	{
		if (_group == null) return new List<EntityClicker>(0);
		var result = new List<EntityClicker>();
		foreach (var entityData in _group.Clickers)
			result.AddRange(Player.Current.Entities.GetEntities<EntityClicker>(entityData));
		return result;
	}

	/// <summary>
	/// Scans all existing ClickerObject instances and keeps those whose Group is this exact group.
	/// </summary>
	public List<ClickerObject> GetGroupEntities(PrefabGroup _group)
	{
		if (_group == null) return new List<ClickerObject>(0);
		var result = new List<ClickerObject>();
		foreach (var o in ClickerObject.Existing)
			if (o.Group == _group)
				result.Add(o);
		return result;
	}

	public List<GameObject> GetGroupEntities(ItemData _item, bool _readyOnly = true)
	{
		return GetGroupEntities(GetProducer(_item.id), _readyOnly);
	}

	public List<GameObject> GetGroupEntities(IEnumerable<int> _indexes, bool _readyOnly = true)
	{
		List<GameObject> result = new List<GameObject>();
		foreach (int clickerGroupIndex in _indexes) result.AddRange(GetGroupEntities(clickerGroupIndex, _readyOnly));
		return result;
	}

	/// <summary>
	/// Entity groups win over prefab groups; _readyOnly filters only entity clickers by IsActive,
	/// and prefab objects are always returned. The raw index field is compared, so unlike Index no
	/// new number is assigned.
	/// </summary>
	public List<GameObject> GetGroupEntities(int _index, bool _readyOnly = true)
	{
		List<GameObject> result = new List<GameObject>();
		var entityGroup = groups.Find(t => t.index == _index);
		if (entityGroup != null)
		{
			var clickers = GetGroupEntities(entityGroup);
			foreach (var clicker in clickers)
				if (!_readyOnly || clicker.IsActive)
					result.Add(clicker.ViewGameObject);
			return result;
		}

		var prefabGroup = temps.Find(t => t.index == _index);
		if (prefabGroup != null)
		{
			var clickers = GetGroupEntities(prefabGroup);
			foreach (var clicker in clickers)
				result.Add(clicker.gameObject);
			return result;
		}

		return result;
	}

	/// <summary>
	/// Returns null when the index is not a prefab group or the group has no linked areas.
	/// </summary>
	public ClickerArea[] GetSpawner(int _index)
	{
		var link = FindGroup<PrefabGroup>(_index);
		if (link == null)
			return null;
		var result = Group2Areas.GetOrDefault(link, null);
		return result;
	}

	public int GetMaxCount(EntityData _entity)
	{
		var link = FindGroup(_entity);
		return link != null ? link.MaxCount : 0;
	}

	/// <summary>
	/// Deactivate frees one usage slot before AddClick counts the click; Activate then refills the
	/// slot, passing the clicked entity as the exception so it is not chosen again in the same
	/// pass.
	/// </summary>
	public bool DoClick(EntityClicker _entity)
	{
		var link = FindGroup(_entity.EntityData);
		if (link == null)
		{
			Debug.LogWarning("Clicker " + _entity.EntityData.name + " is not in any groups!");
			return false;
		}
		if (!OnClicked.Execute(link, _entity, _entity.ViewGameObject)) return false;
		Deactivate(link);
		Player.Current.Clickers.AddClick(link);
		Activate(link, _entity);
		return true;
	}

	/// <summary>
	/// For groups with NeedUnlockArea, the object position is snapped to the nav grid and the grid
	/// nodes under its box collider are checked; the click is refused when the first node's area is
	/// locked, and it passes when no nodes are found.
	/// </summary>
	public bool DoClick(ClickerObject _object)
	{
		if (_object.Group == null) return false;
		if (_object.Group.NeedUnlockArea)
		{
			var g = AstarPath.active.astarData.gridGraph;
			var coll = _object.GetComponent<BoxCollider>();
			var pos = Map.SnapToNavGrid(_object.transform.position, coll.size);
			var nodes = g.GetNodesInArea(new Bounds(pos, coll.size));
			if (nodes.Count > 0 && !AreaManager.GetUnlocked(nodes.First().area)) return false;
		}

		if (!OnClicked.Execute(_object.Group, _object.Info, _object.gameObject)) return false;
		// Objects whose name starts with "bee" also complete the RemindBee quest type.
		if (_object.name.StartsWith("bee"))
		{
			Mimenia.SDK.Quests.QuestManagerBasic.OnCompleteQuestType.Execute(Mimenia.SDK.Quests.QuestType.RemindBee);
		}
		Deactivate(_object.Group);
		_object.Area.Deactivate(_object);
		Player.Current.Clickers.AddClick(_object.Group);
		// The clicked object leaves its area at once, and one new object is spawned in a random
		// area of the group 5 to 10 seconds later.
		this.CallTimeout(() => { ActivateOne(_object.Group); }, UnityEngine.Random.Range(5f, 10f));
		return true;
	}
	
	public void Activate()
	{
		foreach (var entityGroup in groups)
			Activate(entityGroup, null); 
		foreach (var prefabGroup in temps)
			Activate(prefabGroup, null);
	}
	
	public void Activate(EntityClicker _exception)
	{
		Activate(_exception.EntityData, _exception);
	}
	
	public void Activate(EntityData _data, EntityClicker _exception = null)
	{
		var group = FindGroup(_data);
		if (group == null)
		{
			Debug.LogWarning("Clicker " + _data.name + " is not in any groups!");
			return;
		}
		Activate(group, _exception);
	}

	/// <summary>
	/// The level gate comes first. The quest gate passes when any player quest reports the required
	/// quest complete or active. On failure the group is queued once, and TryLaunch is attached
	/// only when the queue goes from empty to one entry.
	/// </summary>
	private bool CheckConditions(ClickerGroup _group)
	{
		if (Player.Current.level < _group.UnlockLevel)
			return false;
		if (_group.QuestRequired != null)
		{
			bool done = false;
			foreach (var quest in Player.Current.Quests.AllQuests)
			{
				if (quest.IsComplete(_group.QuestRequired) || quest.GetActive(_group.QuestRequired))
				{
					done = true;
					break;
				}
			}
			if (!done)
			{
				if (!subscribed.Contains(_group))
				{
					if (subscribed.Count == 0) CBQuestManager.OnQuestBegin += TryLaunch;
					subscribed.Add(_group);
				}
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Iterates backwards so RemoveAt does not skip entries; re-checking a queued group does not
	/// add it again, and the handler detaches once the queue is empty.
	/// </summary>
	private void TryLaunch(QuestActionsOrder _questActionsOrder)
	{
		for (int i = subscribed.Count - 1; i >= 0; i--)
		{
			var group = subscribed[i];
			if (CheckConditions(group))
			{
				ActivateAuto(group);
				subscribed.RemoveAt(i);
			}
		}
		if (subscribed.Count == 0) CBQuestManager.OnQuestBegin -= TryLaunch;
	}

	/// <summary>
	/// Chooses up to AvailableCount clickers at random, without repeats, from those not yet active
	/// and still available. Example: AvailableCount 3 with two eligible clickers picks both, stops
	/// when GetRandom returns null, and raises Usages by 2.
	/// </summary>
	public void Activate(EntityGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group)) return;

		var count = _group.AvailableCount;
		if (count <= 0) return;
		var clickers = GetGroupEntities(_group);
		if (_exception != null) clickers.Remove(_exception);
		if (clickers.Count == 0) return;
		for (int i = clickers.Count - 1; i >= 0; i--)
			if (clickers[i].IsActive || !clickers[i].IsAvailable)
				clickers.RemoveAt(i);
		var activated = new EntityClicker[count];
		while (count > 0)
		{
			var target = clickers.GetRandom();
			if (target == null) break;
			clickers.Remove(target);
			activated[--count] = target;
		}
			
		for (int i = activated.Length - 1; i >= 0; i--) if (activated[i] != null)
		{
			activated[i].IsActive = true;
			_group.Usages++;
		}
	}

	/// <summary>
	/// Usages is clamped at zero, so extra deactivations have no effect.
	/// </summary>
	public void Deactivate(ClickerGroup _group)
	{
		if (_group != null) _group.Usages = Math.Max(_group.Usages - 1, 0);
	}

	/// <summary>
	/// Reused scratch list of area positions for Activate(PrefabGroup).
	/// </summary>
	private List<int> indexList = new List<int>(32);
	
	/// <summary>
	/// Visits every linked area exactly once in random order by drawing and removing positions from
	/// indexList; each area is activated with false, whereas ActivateOne passes true.
	/// </summary>
	public void Activate(PrefabGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group)) return;

		var areas = Group2Areas.GetOrDefault(_group, null);
		if (areas == null || areas.Length == 0) return;
		indexList.Clear();
		for (int i = areas.Length - 1; i >= 0; i--) indexList.Add(i);
		while (indexList.Count > 0)
		{
			var oi = UnityEngine.Random.Range(0, indexList.Count);
			var ind = indexList[oi];
			if (areas.Length < 1)
				Debug.LogError("Link lenght = 0 ");
			else if (areas[ind] == null)
				Debug.Log("link not initialized");
			else
				areas[ind].Activate(false);
			indexList.RemoveAt(oi);
		}
	}

	/// <summary>
	/// Activates one random linked area; this is the delayed respawn step after a prefab click.
	/// </summary>
	public void ActivateOne(PrefabGroup _group, EntityClicker _exception = null)
	{
		if (!CheckConditions(_group)) return;

		var areas = Group2Areas.GetOrDefault(_group, null);
		if (areas == null || areas.Length == 0) return;

		areas.GetRandom().Activate(true);
	}

	/// <summary>
	/// Dispatches on the runtime group type; groups of any other type are ignored.
	/// </summary>
	public void ActivateAuto(ClickerGroup _group, EntityClicker _exception = null)
	{
		if (_group is EntityGroup)
		{
			Activate((EntityGroup) _group);
			return;
			
		}
		if (_group is PrefabGroup)
		{
			Activate((PrefabGroup) _group);
			return;
		}
	}

	#region Behaviour

	/// <summary>
	/// Finds the component in the scene when the cached reference is null; Unity's null check also
	/// treats a destroyed instance as missing.
	/// </summary>
	public static ClickerManager Instance
	{
		get { return instance == null ? instance = FindObjectOfType<ClickerManager>() : instance; }
		private set { instance = value; }
	}

	/// <summary>
	/// Before a player load the usage counters are cleared, and after it all groups are activated
	/// again.
	/// </summary>
	void Awake()
	{
		Instance = this;
		Player.OnBeforeLoad += DoClear;
		Player.OnAfterLoaded += OnAfterLoaded;
	}

	void OnAfterLoaded(Player _player, bool _b)
	{
		Activate();
	}

	void OnDestroy()
	{
		Player.OnBeforeLoad -= DoClear;
		Player.OnAfterLoaded -= OnAfterLoaded;
	}

	/// <summary>
	/// Runs only in play mode, since the component also executes in edit mode. It takes the
	/// "clickers" pool, otherwise a scene SpawnPool found by name, otherwise a new one. It then
	/// registers a prefab pool preloading 2 instances for each object that is a MonoBehaviour, or
	/// for DefaultObject.
	/// </summary>
	void Start()
	{
		if (!Application.isPlaying) return;
		SpawnPool pool = null;
		if (!PoolManager.Pools.ContainsKey("clickers"))
		{
			var pools = FindObjectsOfType<SpawnPool>();
			foreach (var p in pools)
				if (p.poolName == "clicker")
				{
					pool = p;
					break;
				}

			if (pool == null) pool = PoolManager.Pools.Create("clickers");
		}
		else
		{
			pool = PoolManager.Pools["clickers"];
		}

		pool.dontReparent = false;
		foreach (var prefabGroup in temps)
		{
			foreach (var clientObject in prefabGroup.Clickers)
			{
				if (clientObject.Object == null)
				{
					continue;
				}

				MonoBehaviour mb = clientObject.Object as MonoBehaviour ?? DefaultObject;
				if (mb != null && pool.GetPrefabPool(mb.gameObject) == null)
				{
					pool.CreatePrefabPool(new PrefabPool(mb.transform)
					{
						preloadAmount = 2
					});
				}
					
			}
		}
	}

	/// <summary>
	/// Resets runtime counters and clears areas so state from the previous player does not carry
	/// over.
	/// </summary>
	private void DoClear(Player _player, bool _b)
	{
		foreach (var entityGroup in groups)
			entityGroup.Usages = 0;
		foreach (var prefabGroup in temps)
			prefabGroup.Usages = 0;
		foreach (var clickerArea in Areas)
			clickerArea.Clear();
	}

	#endregion

	/// <summary>
	/// Coroutine that ends at once when the group's next appearance time has passed; otherwise it
	/// shows the remaining time and refreshes the text every frame while the text stays active.
	/// </summary>
	public System.Collections.IEnumerator ShowAppearTimer(PrefabGroup clickerGroup)
	{
		if (clickerGroup == null) yield break;
		
		float nextTime = Player.Current.Clickers.GetNextTimeAppear(clickerGroup);
		if (nextTime < Time.time) yield break;

        SoaringText.instance.Init(string.Format(Language.Get("clickers_not_found"),
            Clocks.SecToTime(nextTime - Time.time)));
        yield return null;

        while (SoaringText.instance.IsActive())
        {
            SoaringText.instance.UpdateText(string.Format(Language.Get("clickers_not_found"),
                Clocks.SecToTime(nextTime - Time.time)));
            yield return null;
        }
	}

	#region ISerializationCallbackReceiver

	/// <summary>
	/// Dictionaries can't be serialized, and this custom implementation is quite rude, but works
	/// </summary>
	public void OnBeforeSerialize()
	{
		_groupLinks_keys = new List<EntityData>(groupLinks.Count);
		_groupLinks_values = new List<int>(groupLinks.Count);
		foreach (var pair in groupLinks)
		{
			_groupLinks_keys.Add(pair.Key);
			// Stores the group's position in groups, which OnAfterDeserialize turns back into a
			// reference with groups.Get.
			_groupLinks_values.Add(groups.IndexOf(pair.Value));
		}

		// When group2Areas has not been built yet, the saved links are still current and are
		// kept as they are.
		if (group2Areas == null) return;
		// Area references are saved by their Index, matching the lookup in Group2Areas.
		_tempsLinksSaved = new List<TempLinkElem>(group2Areas.Count);
		foreach (var pair in group2Areas)
		{
			var areaIndexes = new int[pair.Value.Length];
			for (int i = pair.Value.Length - 1; i >= 0; i--)
			{
				areaIndexes[i] = pair.Value[i].Index;
			}
			_tempsLinksSaved.Add(new TempLinkElem(pair.Key.Index, areaIndexes));
		}
	}

	/// <summary>
	/// Wraps one int array so the jagged producer table can be serialized by Unity; the implicit
	/// conversions let it be used as an int[].
	/// </summary>
	[Serializable]
	private class Producer
	{
		public int[] List;

		public static implicit operator int[] (Producer _prod)
		{
			return _prod != null ? _prod.List : new int[0];
		}
		
		public static implicit operator Producer(int[] _list)
		{
			return new Producer {List = _list};
		}
	}
	
	[Serializable]
	private struct TempLinkElem
	{
		public int GroupId;
		public int[] AreaId;

		public TempLinkElem(int _groupId, int[] _areaId)
		{
			GroupId = _groupId;
			AreaId = _areaId;
		}
	}

	/// <summary>
	/// Every group gets its Owner back so Index can draw new numbers from maxGroup. Link lists of
	/// different lengths are logged and groupLinks is left unchanged; entries whose group position
	/// no longer resolves are dropped with a warning.
	/// </summary>
	public void OnAfterDeserialize()
	{
		foreach (var entityGroup in groups)
			entityGroup.Owner = this;
		foreach (var prefabGroup in temps)
			prefabGroup.Owner = this;
		if (_groupLinks_keys.Count != _groupLinks_values.Count)
		{
			Debug.LogError("groupLinks deserialization error!");
		}
		else
		{
			groupLinks = new Dictionary<EntityData, EntityGroup>(_groupLinks_keys.Count);
			for (int i = _groupLinks_keys.Count - 1; i >= 0; i--)
			{
				var link = groups.Get(_groupLinks_values[i]);
				if (link == null)
				{
					Debug.LogWarning("Group got lost somewhere during serialization!");
					continue;
				}
				groupLinks.Add(_groupLinks_keys[i], link);
			}
		}
	}

	#endregion

	#region Groups

	[Serializable]
	public abstract class ClickerGroup
	{
		public ClickerManager Owner;

		[PropertyBackingField("Name"), SerializeField]
		private string name;

		/// <summary>
		/// Count of clickers currently activated from this group; runtime only, reset by DoClear.
		/// </summary>
		[NonSerialized]
		public int Usages;

		public bool NeedUnlockArea;

		public QuestData QuestRequired;

		[PropertyBackingField("Index"), SerializeField]
		public int index = -1;

		public int MaxCount = 10;

		public int UnlockLevel = 1;

		[Tooltip("Число доступных сборов")]
		[Header("L - Player Level;U - unlock Level;Elementary arithmetic [ + - * / ];Power [ ^ ];Brackets ( );Most function from System.Math (abs, sin, round, floor, min, ...);Constants ( e, PI )")]
		public ExpressionCache CollectCount = new ExpressionCache("15 + L * 2");

		[Tooltip("Интервалы восстановления сборов в минутах. Меньше - быстрее.")]
		public ExpressionCache RestoreSpeed = new ExpressionCache("2");

		/// <summary>
		/// An index of 0 or below is replaced on first read when an owner is set, e.g. with
		/// maxGroup 4 the group becomes 5, so numbering starts at 1.
		/// </summary>
		public int Index
		{
			get
			{
				if (index <= 0 && Owner != null)
					index = ++Owner.maxGroup;
				return index;
			}
		}

		/// <summary>
		/// An empty stored name shows Autoname, and assigning Autoname stores null, so the name
		/// keeps following Autoname.
		/// </summary>
		public string Name
		{
			get { return string.IsNullOrEmpty(name) ? Autoname : name; }
			set { name = string.IsNullOrEmpty(value) || value == Autoname ? null : value; }
		}

		protected virtual string Autoname
		{
			get { return "New Group"; }
		}

		/// <summary>
		/// Example: MaxCount 10, CollectCount "15 + L * 2" at level 3 gives 21, with 14 clicks and
		/// 2 usages: min(10, 21 - 14) = 7, minus 2 gives 5, never below 0.
		/// </summary>
		public int AvailableCount
		{
			get { return Math.Max(0, Math.Min(MaxCount, CollectCount.Value - Player.Current.Clickers.GetClicks(this)) - Usages); }
		}

		/// <summary>
		/// Holds a per-level table of integers from the expression; Refresh builds the table and
		/// Value reads the entry for the current player level.
		/// </summary>
		[Serializable]
		public class ExpressionCache
		{
			private string expressionPrevCurve;
			private AnimationCurve curve;
			private string expressionPrevExp;
			private B83.ExpressionParser.Expression exp;

			[SerializeField]
			public string Expression = "20";

			[SerializeField, HideInInspector]
			private int[] values = new int[1];

			public ExpressionCache()
			{
			}

			public ExpressionCache(string _expression)
			{
				Expression = _expression;
			}

			public int Value
			{
				get { return ValueFor(Player.Current.level); }
			}

			/// <summary>
			/// Clamps the level into the table, so level 0 or below reads the first entry and
			/// higher levels read the last; an empty table yields -1.
			/// </summary>
			public int ValueFor(int _level)
			{
				if (values == null || values.Length == 0) return -1;
				return values[Mathf.Clamp(_level - 1, 0, values.Length - 1)];
			}

			/// <summary>
			/// The table length comes from the PlayerExperience level count, else the current
			/// length, else 20. Entry i is evaluated with L = i + 1 and U = the unlock level and
			/// floored, so a failed evaluation stores -1.
			/// </summary>
			public void Refresh(int _unlockLevel)
			{
				var count = PlayerExperience.instance != null ? PlayerExperience.instance.levels.Length : values != null ? values.Length : 20;
				values = new int[count];
				for (int i = count - 1; i >= 0; i--)
					values[i] = Mathf.FloorToInt((float) Evaluate(i + 1, _unlockLevel));
			}

			/// <summary>
			/// Builds a step curve: keys at i + 1 and i + 0.999 carry the same value, so it stays
			/// flat across each level.
			/// </summary>
			public AnimationCurve GetCurve()
			{
				if (curve == null || expressionPrevCurve != Expression)
				{
					curve = new AnimationCurve();
					for (int i = values.Length - 1; i >= 0; i--)
					{
						curve.AddKey(i + 1, values[i]);
						if (i > 0) curve.AddKey(i + 0.999f, values[i]);
					}
				}
				return curve;
			}

			/// <summary>
			/// The parsed expression is reused until Expression changes; any parse or evaluation
			/// exception returns -1.
			/// </summary>
			private double Evaluate(int _level, int _unlockLevel)
			{
				try
				{
					if (exp == null || Expression != expressionPrevExp)
					{
						expressionPrevExp = Expression;
						exp = B83.ExpressionParser.Expression.Parse(Expression);
					}
					if (exp.Parameters.ContainsKey("L")) exp.Parameters["L"].Value = _level;
					if (exp.Parameters.ContainsKey("U")) exp.Parameters["U"].Value = _unlockLevel;
					return exp.Value;
				}
				catch
				{
					return -1d;
				}
			}

			/// <summary>
			/// A null cache converts to -1.
			/// </summary>
			public static implicit operator int(ExpressionCache _cache)
			{
				return _cache != null ? _cache.Value : -1;
			}
		}
	}

	/// <summary>
	/// Holds this group's members as a list of T.
	/// </summary>
	[Serializable]
	public class ClickerGroup<T> : ClickerGroup where T : class
	{
		public List<T> Clickers = new List<T>();
	}

	[Serializable]
	public class EntityGroup : ClickerGroup<EntityData>
	{
		/// <summary>
		/// Uses the name of the first non-null EntityData, falling back to the base name.
		/// </summary>
		protected override string Autoname
		{
			get
			{
				foreach (var entityData in Clickers)
					if (entityData != null)
						return entityData.name;
				return base.Autoname;
			}
		}
	}

	/// <summary>
	/// One entry of a prefab group: the object to spawn, its icon and mode.
	/// </summary>
	[Serializable]
	public class ClickerObjectInfo
	{
		public Mode ObjectMode;
		public UnityEngine.Object Object;
		public Sprite Icon;
		public string Postfix = string.Empty;

		public enum Mode
		{
			Item = 0,
			Object = 1,
		}
	}

	[Serializable]
	public class PrefabGroup : ClickerGroup<ClickerObjectInfo>
	{
	}

	#endregion
}
