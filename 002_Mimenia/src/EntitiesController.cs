using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

/// <summary>
/// Entity controller. Controls all entities and their data
/// </summary>
public class EntitiesController : PlayerStored
{
    /// <summary>
    /// Initial ID. Used on 1st app start, but only for default entities.
    /// </summary>
    public const ushort START_ID = 0xA;

    /// <summary>
    /// Name is used for unique keys in serialized data
    /// </summary>
    public const string NameShort = "en";

    /// <summary>
    /// Descriptive name
    /// </summary>
    public const string NameFull = "Entities";

    /// <summary>
    /// Main event, occurs when all entities from saved data loaded.
    /// </summary>
    public static event Action<EntitiesController> OnLoaded;

    #region Fields

    /// <summary>
    /// Cached transform for fast access. Use it instead of transform.
    /// </summary>
    [HideInInspector]
    public Transform Transform;

    /// <summary>
    /// List of components. Filled automatically in Awake. There is no function to remove component.
    /// </summary>
    private List<iComponent> components;

    private Coroutine startRoutine;
    private Coroutine showRoutine;
    private bool noInsert;

    private List<EntityBase> entitiesToStart = new List<EntityBase>(100);
    private List<EntityBase> entitiesToShow = new List<EntityBase>(100);

    #endregion
    #region Start/Show routines
    /// <summary>
    /// Register Entity for start and show. If routines not started yet, starts them! This routine is concerned in calling Entities.Start.
    /// </summary>
    public void RegisterStart(EntityBase _entity)
    {
        // The two routines are started lazily and cleared back to null when done, so a
        // registration arriving after they finish starts a fresh pair.
        if (showRoutine == null)
            showRoutine = StartCoroutine(CallShow());
        if (startRoutine == null)
            startRoutine = StartCoroutine(CallStart());
        entitiesToStart.Add(_entity);
        // While CallShow is still waiting on its first frame, non-default entities and Field
        // defaults are pushed to the front so they are shown first; once noInsert is set,
        // everything is appended in arrival order. Insert(0) shifts the whole list, so a large
        // batch of front insertions costs quadratic time.
        if (noInsert || _entity.IsDefault && _entity.EntityData.Category != EntityCategory.Field)
            entitiesToShow.Add(_entity);
        else
            entitiesToShow.Insert(0, _entity);
    }

    /// <summary>
    /// Coroutine CallStart
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator CallStart()
    {
        // Start is delayed to after the end of this frame and one more frame, so entities
        // registered during the same load all exist before any of them starts.
        yield return new WaitForEndOfFrame();
        yield return null; 
        // Count is re-read each pass, so entities registered by another entity's Start are also
        // started in this run before the list is cleared.
        for (int i = 0; i < entitiesToStart.Count; i++)
        {
            // Null checks use Unity's overloaded equality, so entities destroyed while waiting are
            // skipped.
            if (entitiesToStart[i] != null)
                entitiesToStart[i].Start();
        }
        entitiesToStart.Clear();
        startRoutine = null;
    }

    /// <summary>
    /// Coroutine CallShow
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator CallShow()
    {
        // One frame of grace: registrations in the frame this routine began may still jump the
        // queue via Insert(0).
        noInsert = false;
        
        yield return null;
        noInsert = true;

        int cnt = 0;
        // Entities registered while this loop yields are appended (noInsert is true) and still
        // picked up because Count is re-read every pass.
        for (int i = 0; i < entitiesToShow.Count; i++)
        {
            // An entity taken off the map while it waited (stored, cleared) gets no view: its destruction ends
            // only with the frame.
            if (entitiesToShow[i] == null || !entities.Contains(entitiesToShow[i]))
                continue;
            entitiesToShow[i].ViewObjectCreate();
            // At most five view objects are created per frame to spread the load; for example 23
            // entities take five frames (5+5+5+5+3). Skipped nulls do not count toward the five.
            if (++cnt >= 5)
            {
                cnt = 0;
                yield return null;
            }
        }
        entitiesToShow.Clear();
        showRoutine = null;
        noInsert = false;
        // OnLoaded fires only after the show queue drains, so it can fire again whenever a later
        // batch of registrations finishes showing.
        OnLoaded.Execute(this);
    }

    #endregion
    /// <summary>
    /// Get next ID to entity
    /// </summary>
    /// <param name="_isDefault">Does it default entity or not?</param>
    /// <returns></returns>
    public ushort GetNextID(bool _isDefault)
    {
        ushort valueId;
        // Default entities use their own counter and never reuse freed ids; the flag packed by
        // EntityID.GetValue keeps the two ranges from colliding.
        if (_isDefault)
            valueId = maxIdDef++;
        else if (freeIDs.Count > 0)
        {
            valueId = freeIDs[0];
            freeIDs.RemoveAt(0);
        }
        else
            valueId = maxId++;
        // The raw counter value is packed with the default flag; callers always receive the packed
        // form.
        return EntityID.GetValue(valueId, _isDefault);
    }

    /// <summary>
    /// Returns short name
    /// </summary>
    /// <returns>Short name</returns>
    public override string GetNameShort()
    {
        return NameShort;
    }

    /// <summary>
    /// Returns full name
    /// </summary>
    /// <returns>Full name</returns>
    public override string GetNameFull()
    {
        return NameFull;
    }

    /// <summary>
    /// Count of items in packages
    /// </summary>
    /// <returns>Count</returns>
    public int storageCount()
    {
        return entitiesInStorage.Count;
    }

    /// <summary>
    /// Return list of entities that in packages.
    /// </summary>
    /// <param name="_category">Category of entities to find.</param>
    /// <returns>List of packages</returns>
    public List<EntityData> GetEntitiesInStorage(EntityCategory _category)
    {
        return entitiesInStorage.FindAll(_e => _e.Category == _category);
    }

    public List<EntityData> GetEntitiesInStorage(int id)
    {
        return entitiesInStorage.FindAll(_e => _e.id == id);
    }

    public void AddEntityInStorage(EntityBase entity, bool _forced = false)
    {
        // Over capacity, the storage extension dialog is shown and the entity stays placed;
        // _forced bypasses the check.
        if (!_forced && Player.Current.Items.StorageItemsCount() > Player.Current.Items.Size)
        {
            UIExtendStorageInterface.Show();
            return;
        }

        // The entity is destroyed from the map first and only its data is kept in storage, so the
        // stored form carries no per-instance state.
        entity.Destroy(false, true);
        entitiesInStorage.Add(entity.EntityData);
    }

    public void RemoveEntityFromStorage(EntityBase entity)
    {
        // List.Remove drops only the first equal entry, so one copy is removed when several
        // identical items are stored.
        entitiesInStorage.Remove(entity.EntityData);
    }

    public void RemoveEntityFromStorage(EntityData entity)
    {
        entitiesInStorage.Remove(entity);
    }

    public void SaleEntity(EntityBase entity, Item priceItem, bool isClearing = false)
    {
        // Statistics are recorded only when data exists; the entity is destroyed and the price
        // paid regardless.
        if (entity.EntityData != null)
            Statistics.SaleBuilding(entity.EntityData.Category.ToString());
        entity.Destroy(isClearing, true);
        Player.Items.AddItem(priceItem, null, StatisticTag.SELL, ProcessMethod.Ignore, DisplayType.Normal);
    }

    /// <summary>
    /// Adds entity to entities.
    /// </summary>
    /// <param name="_entity"></param>
    public void AddEntity(EntityBase _entity)
    {
        // An ID of zero means unassigned; entities that arrive with an id, for example from saved
        // data or defaults, keep it.
        if (_entity.ID == 0)
            _entity.ID = GetNextID(_entity.IsDefault);
        entities.Add(_entity);
    }

    /// <summary>
    /// Returns the 1-based rank of this entity among those sharing its data id, ordered by ID; for
    /// IDs 12, 15, 20 and pEntity 15 the result is 2. The txt string is built but never returned.
    /// </summary>
    public int GetEntityNo(EntityBase pEntity)
    {
        var a = GetEntities(pEntity.EntityData.id);
        int no = 0;
        string txt = String.Empty;
        for (int i = a.Count - 1; i >= 0; --i)
        {
            if (a[i].ID < pEntity.ID)
            {
                no++;
                txt += " " + a[i].ID + " ";
            }
            else if (a[i].ID == pEntity.ID)
            {
                no++;
                txt += " [" + a[i].ID + "] ";
            }
            else
            {
                txt += " (" + a[i].ID + ") ";
            }
        }
        return no;
    }
    /// <summary>
    /// Removes entity from entities
    /// </summary>
    /// <param name="_entity">Entity</param>
    /// <param name="_isClearing">Optional parameter, indicating that full entities controller cleanup</param>
    public void RemoveEntity(EntityBase _entity, bool _isClearing = false)
    {
        // Removed defaults are remembered so Deserialize does not recreate them; during a full
        // clear nothing is recorded.
        if (!_isClearing && _entity.IsDefault)
            removed.Add(_entity.ID);
        // Only non-default ids return to the free pool, stored unpacked; AddOnce prevents a
        // duplicate entry.
        if (!_entity.IsDefault && !_isClearing)
        {
            ushort valueId = EntityID.GetID(_entity.ID);
            freeIDs.AddOnce(valueId);
        }

        entities.Remove(_entity);
    }

    /// <summary>
    /// Get Entity by ID. ID is unique, so you can find only single entity.
    /// </summary>
    /// <param name="_id">ID</param>
    /// <returns>Entity or null if not found</returns>
    public EntityBase GetEntityByID(ushort _id)
    {
        return entities.Find(_e => _e.ID == _id);
    }

    /// <summary>
    /// Get all entities
    /// </summary>
    /// <returns>List of entities</returns>
    public List<EntityBase> GetEntities()
    {
        return entities;
    }

    /// <summary>
    /// Find single entity by name
    /// </summary>
    /// <param name="_name">name</param>
    /// <returns>Entity or null if not found</returns>
    public EntityBase GetEntity(string _name)
    {
        return entities.Find(t => t.EntityData.name == _name);
    }

    /// <summary>
    /// Find single entity by data
    /// </summary>
    /// <param name="_data">data</param>
    /// <returns>Entity or null if not found</returns>
    public EntityBase GetEntity(EntityData _data)
    {
        return entities.Find(t => t.EntityData == _data);
    }

    /// <summary>
    /// Find single entity by category
    /// </summary>
    /// <param name="_category">category</param>
    /// <returns>Entity or null if not found</returns>
    public EntityBase GetEntity(EntityCategory _category)
    {
        return entities.Find(t => t.EntityData.Category == _category);
    }

    /// <summary>
    /// Get single entity by type
    /// </summary>
    /// <typeparam name="T">Type or preferable entity behaviour. For example: EntityBase or SimpleEntity.</typeparam>
    /// <returns>null if not found</returns>
    public T GetEntity <T>() where T : EntityBase
    {
        // The cast yields null when nothing matches.
        return (T) entities.Find(t => t is T);
    }

    /// <summary>
    /// Find single entity by category and type.
    /// </summary>
    /// <typeparam name="T">Type or preferable entity behaviour. For example: EntityBase or SimpleEntity.</typeparam>
    /// <param name="_category">category</param>
    /// <returns>Entity or null if not found</returns>
    public T GetEntity <T>(EntityCategory _category) where T : EntityBase
    {
        return (T)entities.Find(t => t.EntityData.Category == _category && t is T);
    }

    /// <summary>
    /// Find all entities by data id.
    /// </summary>
    /// <param name="id">id</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<EntityBase> GetEntities(int id)
    {
        return entities.FindAll(_e => _e.EntityData.id == id);
    }

    /// <summary>
    /// Find all entities by category.
    /// </summary>
    /// <param name="_category">category</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<EntityBase> GetEntities(EntityCategory _category)
    {
        return entities.FindAll(_e => _e.EntityData.Category == _category);
    }

    public List<EntityBase> GetEntities(EntityCategory _category, int _tagMask)
    {
        // Every entity of the category must carry ComponentJobQueueData with settings; a match
        // needs any recipe item sharing at least one tag bit with _tagMask.
        var res = entities.FindAll(_e => _e.EntityData.Category == _category && _e.GetData<ComponentJobQueueData>().Settings.RecipeList.Find( t => (t.Item.Data.TagMask & _tagMask) > 0 ) != null);
        return res;
    }

    /// <summary>
    /// Find all entities by data.
    /// </summary>
    /// <param name="_shopItem">data</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<EntityBase> GetEntities(DatabaseEntry _shopItem)
    {
        // A null entry returns an empty list rather than matching entities whose data is null.
        if (_shopItem == null) return new List<EntityBase>(0);
        return entities.FindAll(_e => _e.EntityData == _shopItem);
    }

    public List<TBehaviour> GetEntities<TBehaviour>(DatabaseEntry _shopItem) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var entityBase in entities)
        {
            if (entityBase.EntityData != _shopItem)
                continue;

            TBehaviour behaviour = entityBase as TBehaviour;
            if (behaviour != null)
                res.Add(behaviour);
        }

        return res;
    }

    /// <summary>
    /// Find all entities by category and behaviour.
    /// </summary>
    /// <typeparam name="TBehaviour">Type or preferable entity behaviour. For example: EntityBase or SimpleEntity.</typeparam>
    /// <param name="_category">category</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<TBehaviour> GetEntities<TBehaviour>(EntityCategory _category) where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var entityBase in entities)
        {
            if(entityBase.EntityData.Category != _category)
                continue;
            TBehaviour behaviour = entityBase as TBehaviour;
            if (behaviour != null)
                res.Add(behaviour);
        }
        return res;
    }

    /// <summary>
    /// Find all entities by behaviour.
    /// </summary>
    /// <typeparam name="TBehaviour">Type or preferable entity behaviour. For example: EntityBase or SimpleEntity.</typeparam>
    /// <returns>List of entities. List may be empty</returns>
    public List<TBehaviour> GetEntities<TBehaviour>() where TBehaviour : class
    {
        List<TBehaviour> res = new List<TBehaviour>();
        foreach (var entityBase in entities)
        {
            TBehaviour behaviour = entityBase as TBehaviour;
            if (behaviour != null)
                res.Add(behaviour);
        }
        return res;
    }

    /// <summary>
    /// Find all entities with type.
    /// </summary>
    /// <param name="_type">type</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<EntityBase> GetEntities(Type _type)
    {
        return entities.FindAll( _type.IsInstanceOfType );
    }

    /// <summary>
    /// Find all entities with predicate.
    /// </summary>
    /// <param name="_match">predicate</param>
    /// <returns>List of entities. List may be empty</returns>
    public List<EntityBase> GetEntities(Predicate<EntityBase> _match)
    {
        return entities.FindAll(_match);
    }

    #region MonoBehaviour Functions
    
    /// <summary>
    /// Auto MonoBehaviour function. Used for init components.
    /// </summary>
    void Awake()
    {
        Transform = transform;
        // Components are fetched once and initialised before any Update runs; the list is never
        // shrunk.
        components = EntityDatabase.instance.Components.GetComponents();
        foreach (var component in components)
        {
            component.Init();
        }
    }

    /// <summary>
    /// Auto MonoBehaviour function.  Used for update components.
    /// </summary>
    void Update()
    {
        foreach (var component in components)
        {
            component.Update();
        }
    }

    void ForceUpdate()
    {
        foreach (var component in components)
        {
            component.ForceUpdate();
        }
    }
    #endregion

    #region Default entities
    [Serializable]
    class EntityDefault
    {
        public ushort ID;
        public EntityData Entity;
        public Vector3 Position;
        public Transform HierarchyParent;
        public ushort[] Owns;
        public ushort Parent;
    }
    [HideInInspector]
    [SerializeField]
    EntityDefault[] defaults;

    /// <summary>
    /// Always reads the current player's controller, so static helpers see that player's defaults.
    /// </summary>
    static EntityDefault[] Defaults
    {
        get
        {
            return Player.Current.Entities.defaults;
        }
    }

    [SerializeField][HideInInspector] 
    ushort maxId = START_ID;
    [SerializeField] [HideInInspector]
    ushort maxIdDef = START_ID;
    readonly List<ushort> freeIDs = new List<ushort>(32);
    readonly List<EntityData> entitiesInStorage = new List<EntityData>();
    readonly List<EntityBase> entities = new List<EntityBase>();
    readonly List<ushort> removed = new List<ushort>();

    /// <summary>
    /// Built on lookup and rebuilt whenever the current player's defaults array changes.
    /// </summary>
    static Dictionary<ushort, EntityDefault> defaultsSearch = null;
    static EntityDefault[] defaultsSearchSource = null;

    #endregion

    #region JSON

    /// <summary>
    /// PlayerStored function. This function serialize component data.
    /// </summary>
    /// <returns>Serialized data</returns>
    public override JsonObject Serialize()
    {
        JsonObject js = new JsonObject
        {
            {"max", maxId}
        };
        // Temporary entities are not saved, but their ids are written into the free list so a
        // reload can reuse them.
        List<ushort> fIds = new List<ushort>();
        JsonArray list = new JsonArray(entities.Count);
        // BeforeSerialize runs on every kept entity before any of them serializes, so cross-entity
        // state is settled first.
        foreach (var entityBase in entities)
        {
            if (entityBase.IsTemporary)
                fIds.Add(EntityID.GetID(entityBase.ID));
            else
                entityBase.BeforeSerialize();
        }

        foreach (EntityBase entityBase in entities)
        {
            if (entityBase.IsTemporary)
                continue;
            JsonObject data = entityBase.Serialize();
            if (data != null)
                list.Add(data);
        }
        js.Add("list", list);

        list = new JsonArray(entitiesInStorage.Count);
        foreach (EntityData entityData in entitiesInStorage)
            list.Add(entityData.id);
        js.Add("stlist", list);

        list = new JsonArray(removed.Count);
        foreach (ushort i in removed)
            list.Add(i);
        js.Add("rem", list);

        list = new JsonArray(freeIDs.Count);
        foreach (ushort i in freeIDs)
            list.Add(i);
        foreach (ushort i in fIds)
            list.Add(i);
        js.Add("fid", list);
        // Format version 3; Deserialize treats anything older with duplicate filtering and repair
        // of stale free ids.
        js.Add("v", 3);
        return js;
    }

    /// <summary>
    ///  PlayerStored function. This function deserialize data.
    /// </summary>
    /// <param name="_data">Serialized data.</param>
    public override void Deserialize(JsonObject _data)
    {
        int version = JSONHelper.Get(_data, "v", 1);
        // maxIdDef is not saved; defaults bring their own ids from the serialized defaults array.
        maxId = JSONHelper.Get(_data, "max", START_ID);
        JsonArray jsonArray;
        // Older saves may hold duplicate or stale ids, so they are added with AddOnce and checked
        // against live entities further down.
        if (version < 3)
        {
            jsonArray = JSONHelper.GetForced<JsonArray>(_data, "fid");
            foreach (var obj in jsonArray)
                freeIDs.AddOnce(obj.Cast((ushort) 0));
            jsonArray = JSONHelper.GetForced<JsonArray>(_data, "rem");
            foreach (var obj in jsonArray)
                removed.AddOnce(obj.Cast((ushort)0));
        }
        else
        {
            jsonArray = JSONHelper.GetForced<JsonArray>(_data, "fid");
            foreach (var obj in jsonArray)
                freeIDs.Add(obj.Cast((ushort)0));
            jsonArray = JSONHelper.GetForced<JsonArray>(_data, "rem");
            foreach (var obj in jsonArray)
                removed.Add(obj.Cast((ushort) 0));
        }

        // Defaults are recreated before saved entities so their fixed ids are taken first. A child
        // default with a Parent is created only after its parent was removed; otherwise
        // UpdateHiddens creates it when the parent is destroyed.
        foreach (var def in Defaults)
        {
            if (removed.Contains(def.ID))
                continue;
            if (def.Parent > 0 && !removed.Contains(def.Parent))
                continue;
            EntityBase.Create(def.Entity, def.Position, def.ID, this);
        }

        JsonArray stList = JSONHelper.Get(_data, "stlist", (JsonArray) null);
        entitiesInStorage.Clear();
        if(stList != null)
            foreach (var obj in stList)
            {
                // Unknown or missing database ids read as -1 and are dropped, shrinking storage
                // silently.
                var item = EntityDatabase.instance[obj.Cast(-1)];
                if (item != null)
                    entitiesInStorage.Add(item);
            }

        JsonArray list = JSONHelper.Get(_data, "list", (JsonArray)null);
        if (list != null)
        {
            if (version < 3)
            {
                foreach (var obj in list)
                {
                    JsonObject js = (JsonObject) obj;
                    ushort eventId = JSONHelper.Get<ushort>(js, "eId", 0);
                    ushort valueId = EntityID.GetID(eventId);
                    // An id listed as free but used by a saved entity would be handed out twice,
                    // so it is taken out of the free list and logged. GetEntityByID here only
                    // finds defaults already created above.
                    int index = freeIDs.IndexOf(valueId);
                    if (index >= 0)
                    {
                        int sId = JSONHelper.Get(js, "sId", -1);
                        EntityData data = EntityDatabase.instance[sId];
                        if (data == null)
                        {
                            EntityBase entity = GetEntityByID(eventId);
                            if (entity != null)
                                data = entity.EntityData;
                        }
                        Debug.LogError("Fixing existing ID found in FreeIDs: " + valueId + " for entity " + (data != null ? data.name : "null"));
                        freeIDs.RemoveAt(index);
                    }
                }
            }

            // All entities are created before any AfterDeserialize, so each one can resolve
            // references to the others.
            foreach (var obj in list)
                EntityBase.Create((JsonObject) obj, this);
            foreach (var entityBase in entities)
                if (entityBase.JSONData != null)
                    entityBase.AfterDeserialize(entityBase.JSONData);
        }
        ForceUpdate();
    }

    public override void BeforeDeserialize()
    {
        // Iterates a copy because Destroy can remove entities from the live list.
        var tmp = entities.ToArray();
        foreach (EntityBase entityBase in tmp)
            entityBase.Destroy(true, true);
        entities.Clear();
        removed.Clear();
        // entitiesInStorage and maxId are left alone here; Deserialize replaces both.
        freeIDs.Clear();
    }


    #endregion
    #region PlayerStored

    /// <summary>
    /// Auto MonoBehaviour function. Used for wipes all entities from scene.
    /// </summary>
    private void OnDestroy()
    {
        BeforeDeserialize();
    }

    /// <summary>
    /// PlayerStored function. Called when player selects other controller instance.
    /// </summary>
    public override void OnDeactivated()
    {
        foreach (var entityBase in entities)
            entityBase.ViewObjectDestroy();
    }

    /// <summary>
    /// PlayerStored function. Called when player selects this controller instance.
    /// </summary>
    public override void OnActivated()
    {

    }

    #endregion

    /// <summary>
    /// Auto MonoBehaviour function.
    /// </summary>
    private void OnDisable()
    {
        if(!Application.isPlaying)
            return;
        EntityBase.OnEntityDestroy -= UpdateHiddens;
    }

    /// <summary>
    /// Auto MonoBehaviour function.
    /// </summary>
    private void OnEnable()
    {
        if (!Application.isPlaying)
            return;
        // Unsubscribing first keeps repeated enables from adding the handler twice.
        EntityBase.OnEntityDestroy -= UpdateHiddens;
        EntityBase.OnEntityDestroy += UpdateHiddens;
    }

    /// <summary>
    /// Used for add map-included entities, if other need entities destroyed. Calls from OnEntityDestroy.
    /// </summary>
    /// <param name="_entityBase">Entity</param>
    /// <param name="_isClearing">Is it needed to clear?</param>
    void UpdateHiddens(EntityBase _entityBase, bool _isClearing)
    {
        // Skipped during a full clear so wiping the map does not spawn hidden children.
        if(_isClearing)
            return;
        var entity = GetDefaults(_entityBase.ID);
        UpdateHiddens(entity);
    }

    void UpdateHiddens(EntityDefault _def)
    {
        if(_def == null || _def.Owns.CountSafe() == 0)
            return;
        foreach (var owned in _def.Owns)
        {
            // Owned defaults already removed by the player stay gone.
            if(removed.Contains(owned))
                continue;
            var ownDefault = GetDefaults(owned);
            // Assumes every owned id exists in the defaults array; an unknown id makes ownDefault
            // null here.
            EntityBase.Create(ownDefault.Entity, ownDefault.Position, owned, this);
        }
    }

    public static Vector3? GetDefaultPosition(ushort _id)
    {
        var def = GetDefaults(_id);
        return def == null ? null : (Vector3?)def.Position;
    }

    public static Transform GetOriginalParent(ushort _id)
    {
        var def = GetDefaults(_id);
        return def == null ? null : def.HierarchyParent;
    }

    static EntityDefault GetDefaults(ushort _id)
    {
        var arr = Defaults;
        if (defaultsSearch == null || defaultsSearchSource != arr)
        {// use dictionary for avoid array walking
            defaultsSearchSource = arr;
            defaultsSearch = new Dictionary<ushort, EntityDefault>(arr.Length);
            // Add throws on a duplicate default ID, so ids in the defaults array must be unique.
            for (int i = arr.Length - 1; i >= 0; --i)
                defaultsSearch.Add(arr[i].ID, arr[i]);
        }
        EntityDefault def;
        if(defaultsSearch.TryGetValue(_id, out def))
            return def;
        return null;
    }
}

public struct EntityID
{
    public ushort ID;
    public bool IsDefault;

    public EntityID(ushort _id, bool _isDefault)
    {
        ID = _id;
        IsDefault = _isDefault;
    }

    /// <summary>
    /// Unpacks a stored value: bit 0 is the default flag and the upper 15 bits are the id.
    /// </summary>
    public EntityID(ushort _value)
    {
        ID = _ID.Get(_value);
        IsDefault = _IsDefault.Get(_value) != 0;
    }


    public const ushort Max = ushort.MaxValue;

    private static PackedLayoutPosition_USHORT _IsDefault = new PackedLayoutPosition_USHORT(1, 0);
    /// <summary>
    /// With 15 id bits, ids above 32767 cannot be represented; for example id 10 non-default packs
    /// to 20, and as default to 21.
    /// </summary>
    private static PackedLayoutPosition_USHORT _ID = new PackedLayoutPosition_USHORT(15, 1);

    public static ushort SetID(ushort _value, ushort _type)
    {
        return _ID.Set(_value, _type);
    }

    public static ushort SetDefault(ushort _value, bool _isDefault)
    {
        return _IsDefault.Set(_value, _isDefault);
    }

    public static ushort GetID(ushort _value)
    {
        return _ID.Get(_value);
    }

    public static bool GetDefault(ushort _value)
    {
        return _IsDefault.Get(_value) > 0;
    }
    public ushort GetValue()
    {
        return GetValue(ID, IsDefault);
    }
    public static ushort GetValue(ushort _id, bool _isDefault)
    {
        ushort value = 0;
        value = _ID.Set(value, _id);
        value = _IsDefault.Set(value, _isDefault);
        return value;
    }

    public static bool IsSameID(ushort _value1, ushort _value2)
    {
        return _ID.Compare(_value1, _value2);
    }

    public static bool IsSameDefault(ushort _value1, ushort _value2)
    {
        return _IsDefault.Compare(_value1, _value2);
    }

    public override string ToString()
    {
        return AsText(GetValue());
    }

    public static string AsBinary(ushort _value)
    {
        string res = string.Empty;
        // The do-while yields "0" for zero rather than an empty string.
        do
        {
            res = (_value & 0x1) + res;
            _value = (ushort) (_value >> 1);
        } while (_value > 0);

        return res;
    }

    public static string AsText(ushort _value)
    {
        return "Packed ID: " + _value + ". ID: " + GetID(_value) + ". IsDefault: " + (GetDefault(_value) ? "true" : "false");
    }
}

static class EntityHelper
{
    public static int BuildTime(this EntityData _data)
    {
        return _data.GetBuildTime(Player.Current);
    }

    public static int BuildReward(this EntityData _data)
    {
        return _data.GetBuildReward(Player.Current);
    }

    public static Item Price(this EntityData _data)
    {
        if (_data == null)
            return new Item(ItemDatabase.instance.basicCurrency, 0);
        return _data.GetPrice(Player.Current);
    }

    public static Item SellPrice(this EntityData _data)
    {
        return _data.GetSellPrice(Player.Current);
    }

    public static int Count(this EntityData _data)
    {
        return Player.Current.Entities.GetEntities((DatabaseEntry)_data).Count;
    }

    public static EntityData.CanBuyInfo Buyable(this EntityData _data)
    {
        return _data.CanBuy(Player.Current);
    }

    public static int MaxCount(this EntityData _data)
    {
        return _data.GetMaximum(Player.Current);
    }

    public static int MinLevel(this EntityData _data)
    {
        return _data.GetMinLevel();
    }
}
