/*
 * Runtime model of a game entity, built as a ScriptableObject from EntityData or from saved JSON,
 * with one iComponentData per configured component. Create converts the position to
 * controller-local space, builds the component data, registers with the controller, then runs Init
 * and schedules Start. The Unity view is built and torn down separately: ViewObjectCreate clones
 * the prefab, attaches an EntityView, parents it and notifies the components, while
 * viewObjectPosition keeps the position while no view exists. State changes, serialization and
 * view events all walk componentData, which only Create fills, so entities must come from Create.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.HUD.Components;
using Mimenia.SDK.HUD.MainHUD.Bubbles;
using Mimenia.SDK.HUD.MainHUD.Bubbles.Components;
using JetBrains.Annotations;
using Pathfinding;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public abstract class EntityBase : ScriptableObject, ISerializable<JsonObject>
	{
		/// <summary>
		/// Static events fire for every entity and the instance events below only for this one; the
		/// bool on destroy events is the _isClearing flag given to Destroy.
		/// </summary>
		public static event Action<EntityBase> OnEntityCreate;
		public static event Action<EntityBase, bool> OnEntityDestroy;

		public static event Action<EntityView, bool> OnEntityVisibility; 

		public event Action<bool> OnThisEntityDestroy;
		public event Action<EntityView, bool> OnThisEntityVisibility;

		private ushort _ID;
		protected EntityType entityType;

		/// <summary>
		/// Reading gives ToString's text, e.g. data name "Tree" and ID 12 give "Tree - 12"; writing
		/// sets the Unity name, which this getter never returns.
		/// </summary>
		public new string name
		{
			get { return ToString(); }
			set { base.name = value; }
		}

		public override string ToString()
		{
			return EntityData.name + " - " + ID;
		}

		public ushort ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public bool IsDefault => EntityID.GetDefault(ID);

		public ushort IDLocal => EntityID.GetID(ID);
		
		public bool IsTemporary { get; protected set; }

		[CanBeNull]
		public EntityView ViewObject { get; protected set; }

		[CanBeNull]
		public GameObject ViewGameObject => ViewObject != null ? ViewObject.gameObject : null;

		/// <summary>
		/// With a view this reads and writes the view's local position. The setter also stores the
		/// value in the field, so a view built later starts there.
		/// </summary>
		public Vector3 ViewObjectPosition
		{
			get
			{
				if (ViewObject != null) return ViewObject.Transform.localPosition;
				return viewObjectPosition;
			}
			set
			{
				viewObjectPosition = value;
				if (ViewObject != null)
					ViewObject.Transform.localPosition = value;
			}
		}

		public Vector3 ViewObjectWorldPosition
		{
			get
			{
				if (ViewObject != null) return ViewObject.Transform.position;
				return viewObjectPosition;
			}
			// Only has an effect with a view; the resulting local position is copied back so the
			// stored value stays in parent space.
			set
			{
				if (ViewObject != null)
				{
					ViewObject.Transform.position = value;
					viewObjectPosition = ViewObject.Transform.localPosition;
				}
			}
		}

		public Transform ViewObjectTransform => ViewObject != null ? ViewObject.Transform : null;

		public Transform BubbleNode => ViewObject != null ? ViewObject.BubbleNode : null;

		/// <summary>
		/// Needs Controller, which Create sets.
		/// </summary>
		public Player Player => Controller.Player;
		public EntitiesController Controller;
		private EntityBase parent;

		public EntityBase Parent
		{
			get { return parent; }
			// An existing view is re-parented at once; without a view, parenting waits for
			// ViewObjectCreate.
			set
			{
				parent = value;
				ViewObjectUpdateParent();
			}
		}

		/// <summary>
		/// Holds the JSON last passed through Create(JsonObject, ...) or produced by Serialize.
		/// </summary>
		public JsonObject JSONData { get; set; }

		private byte m_level;

		public byte Level
		{
			get
			{
				return m_level;
			}
			set
			{
				this.m_level = value;
			}
		}

		private EntityData _mEntityData;
		public virtual EntityData EntityData
		{
			get { return _mEntityData; }
		}

		private EntityState m_currentEntityState = EntityState.Idle;

		
		public EntityState CurrentEntityState
		{
			get
			{
				return m_currentEntityState;
			}
			// Always runs the full StateChange, even for the current value, which ViewObjectCreate
			// relies on to replay the state.
			set
			{
				StateChange(value);
			}
		}

		/// <summary>
		/// A subclass may swap the state in OnStateChanged first; components then get that state as
		/// a byte before the field changes, so during their callbacks CurrentEntityState still
		/// shows the old state.
		/// </summary>
		public void StateChange(EntityState _newState)
		{
			_newState = OnStateChanged(_newState);
			foreach (iComponentData t in componentData)
				t.OnStateChanged((byte)_newState);
			m_currentEntityState = _newState;
			OnAfterStateChanged(_newState);
		}

		/// <summary>
		/// _sender is not used; this goes through the property setter.
		/// </summary>
		public void StateChange(iComponentData _sender, EntityState _newState)
		{
			CurrentEntityState = _newState;
		}

		public void StateReset(iComponentData _sender)
		{
			StateChange(_sender, EntityState.Idle);
		}

		protected virtual EntityState OnStateChanged(EntityState _newState)
		{
			return _newState;
		}

		protected virtual void OnAfterStateChanged(EntityState _newState)
		{
		}

		protected virtual void OnLevelChanged(EntityLevelData _levelData)
		{
		}

		/// <summary>
		/// components and componentData run in parallel: Create builds one data object per
		/// component, in the same order.
		/// </summary>
		private List<ScriptableObject> components;
		private List<iComponentData> componentData;
		private Vector3 viewObjectPosition;

		protected virtual void Init()
		{
		}

		public virtual void Start(){}

		/// <summary>
		/// Returns null for null data and creates nothing. _id defaults to 0 and _controller to the
		/// current player's controller. AddEntity runs before Init and RegisterStart after it, and
		/// the create event fires last. No view is built here.
		/// </summary>
		public static EntityBase Create(EntityData _data, Vector3 _position, ushort? _id = null, EntitiesController _controller = null)
		{
			if (_data == null) return null;

			EntityBase _entity = (EntityBase) ScriptableObject.CreateInstance(_data.GetBehaviour());
			_entity._mEntityData = _data;

			_entity.ID = (_id.HasValue) ? _id.Value : (ushort)0;

			if (_controller == null) _controller = Player.Current.Entities;

			// MultiplyPoint3x4 applies rotation, scale and translation, so the controller's
			// own offset is taken off the position.
			_position = _controller.Transform.worldToLocalMatrix.MultiplyPoint3x4(_position);
			_entity.ViewObjectPosition = _position;
			
			List<ScriptableObject> _components = _data.ComponentList();
			_entity.components = _components;
			_entity.componentData = new List<iComponentData>(_components.Count);

			// foreach casts each ScriptableObject to iComponent, so an entry that is not one
			// throws InvalidCastException.
			foreach (iComponent c in _components)
			{
				_entity.componentData.Add(c.MakeData(_entity));
			}

			_entity.Controller = _controller;
			_controller.AddEntity(_entity);

			_entity.Init();

			_controller.RegisterStart(_entity);

			if (OnEntityCreate != null) OnEntityCreate(_entity);
			return _entity;
		}

		/// <summary>
		/// Reuses the entity whose eId the controller already holds and only moves it; otherwise
		/// builds one from the database entry "sId" (-1 when missing) and returns null if none is
		/// found. x and z come from JSON, defaulting to the current values, and y is kept: an
		/// entity at (3,1,4) given {"x":5} moves to (5,1,4).
		/// </summary>
		public static EntityBase Create(JsonObject _data, [NotNull] EntitiesController _controller)
		{
			//General
			ushort _entityID = JSONHelper.Get<ushort>(_data, "eId");

			EntityBase _entity = _controller.GetEntityByID(_entityID);

			Vector3 _position = _entity == null ? Vector3.zero : _entity.ViewObjectPosition;
			Vector3 _nextPosition = new Vector3(
				JSONHelper.Get<float>(_data, "x", _position.x),
				_position.y,
				JSONHelper.Get<float>(_data, "z", _position.z));

			if (_entity == null)
			{
				int _entityDatabaseID = JSONHelper.Get(_data, "sId", -1);

				EntityData _entityData = EntityDatabase.instance[_entityDatabaseID];
				if (_entityData == null) return null;

				// _nextPosition is controller-local, and the other Create turns its input back
				// into local space, so it is made world-space here first.
				_entity = Create(_entityData, _controller.Transform.TransformPoint(_nextPosition), _entityID, _controller);
			}
			else
			{
				_entity.ViewObjectPosition = _nextPosition;
			}

			_entity.JSONData = _data;
			_entity.Deserialize(_data);

			return _entity;
		}

#pragma warning disable 109
		public new virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true)
#pragma warning restore 109
		{
			// Unity's overloaded equality makes this true for an entity already destroyed.
			if (this == null)
			{
				Debug.LogError("Trying to destroy already destroyed object");
				return;
			}

			// Destroy events fire first, while the view and components are still intact.
			if (OnThisEntityDestroy != null) OnThisEntityDestroy(_isClearing);
			if (OnEntityDestroy != null) OnEntityDestroy(this, _isClearing);

			if (_removeViewObject) ViewObjectDestroy();
			else if (ViewObject != null)
			{
				foreach (iComponentData t in componentData)
					t.OnViewDisable();
				ViewObject.Entity = null;
			}

			Controller.RemoveEntity(this, _isClearing);

			foreach (iComponentData component in componentData)
			{
				component.Destroy();
			}

			DestroyObject(this);
		}

		public virtual void BeforeSerialize()
		{
		}

		/// <summary>
		/// y is not written; Create from JSON keeps y. "sId" is written only for non-default
		/// entities and "st" only when not Idle, e.g. ID 7 at (2,0,5), Idle, default, with no
		/// component output gives {"eId":7,"x":2,"z":5}.
		/// </summary>
		public virtual JsonObject Serialize()
		{
			Vector3 _position = ViewObjectPosition;

			JsonObject _jsonData = new JsonObject()
			{
				{"eId", ID},
				{"x", _position.x},
				{"z", _position.z},
			};
			if (!IsDefault) _jsonData["sId"] = EntityData.id;
			if (CurrentEntityState != EntityState.Idle) _jsonData["st"] = (byte)CurrentEntityState;

			JsonObject _componentsData = null;
			foreach (iComponentData component in componentData)
			{
				JsonObject _cData = component.Serialize();
				if (_cData != null)
				{
					if (_componentsData == null) _componentsData = new JsonObject();

					// Components sharing a NameShort overwrite each other here, and Deserialize
					// only ever finds the first of them.
					_componentsData[component.NameShort()] = _cData;
				}
			}
			if (_componentsData != null) _jsonData["cm"] = _componentsData;

			JSONData = _jsonData;

			return _jsonData;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			JsonObject _Components = JSONHelper.Get(_data, "cm", (JsonObject)null);
			if (_Components != null)
			{
				foreach (KeyValuePair<string, object> pair in _Components)
				{
					// Keys with no matching component are skipped.
					iComponentData componentData = this.componentData.Find(t => t.NameShort() == pair.Key);

					if (componentData != null) componentData.Deserialize((JsonObject)pair.Value);
				}
			}

			// State is applied after the component data is loaded, so state callbacks see restored
			// data; a missing "st" is read as 0.
			CurrentEntityState = (EntityState)JSONHelper.Get(_data, "st", (byte)0);
		}

		public virtual void AfterDeserialize(JsonObject _data)
		{
		}
		
		public EntityView ViewObjectCreate(Vector3 _position)
		{
			ViewObjectPosition = _position;
			return ViewObjectCreate();
		}

		// The entity as TouristSpawner names it: its model, whose Hex is its view's place among its
		// controller's views, and its walking unit as its navigator.
		public EntityBase Model => this;
		public int Hex => ViewObject != null ? ViewObject.Transform.GetSiblingIndex() : 0;
		public Unit Navigator => GetViewComponentInChildren<Unit>();

		// A view under _controller's views at the place _hex.
		public EntityView ViewObjectCreate(EntitiesController _controller, int _hex)
		{
			Controller = _controller;
			EntityView view = ViewObjectCreate();
			if (view != null) view.Transform.SetSiblingIndex(_hex);
			return view;
		}

		protected bool IsInitializing { get; private set; }

		public EntityView ViewObjectCreate()
		{
			return ViewObjectCreate(EntityData);
		}

		/// <summary>
		/// Returns the existing view if one is already built.
		/// </summary>
		public EntityView ViewObjectCreate(EntityData _entity)
		{
			if (ViewObject != null)
			{
				return ViewObject;
			}

			if (_entity == null)
			{
				Debug.LogError("EntityData is null! Cannot create object");
				return null;
			}

			IsInitializing = true;

			// The clone comes back inactive, so its Awake methods wait until the entity link and
			// position are set.
			GameObject _go = ViewObjectInstantiate(_entity);

			if (_go == null)
			{
				IsInitializing = false;
				return null;
			}

			_go.name = _entity.name;
			// Falls back to AddComponent when GetComponent finds no EntityView, including
			// Unity's fake-null objects.
			EntityView _entityView = _go.GetComponent<EntityView>();
			if (_entityView == null) _entityView = _go.AddComponent<EntityView>();
			// Uses the lowercase transform because EntityView.Transform is only set in Awake,
			// which has not run yet.
			_entityView.transform.localPosition = ViewObjectPosition;
			_entityView.Entity = this;
			ViewObject = _entityView;

			// Runs Awake, which sets the EntityView.Transform that parenting and components use
			// next.
			_go.SetActive(true);

			// Parents with worldPositionStays false, so the stored position stays a local position
			// under the new parent.
			ViewObjectUpdateParent();

			foreach (iComponentData component in componentData)
			{
				component.OnViewEnable(ViewObject);
			}

			OnViewEnable();

			foreach (IEntityView _view in _entityView.ViewInterfaces)
				_view.Init(this, _entity);

			CurrentEntityState = CurrentEntityState;//forcing updating

			// Handlers above may destroy the view, which clears ViewObject.
			if (ViewObject == null)
			{
				Debug.LogError("View Object " + name + " got deleted during initialization event.");
				return null;
			}

			if (OnThisEntityVisibility != null) OnThisEntityVisibility(ViewObject, true);
			if (OnEntityVisibility != null) OnEntityVisibility(ViewObject, true);
			IsInitializing = false;
			return ViewObject;
		}

		private void ViewObjectUpdateParent()
		{
			if (ViewObject == null) return;

			// A parent's view is created on demand, so a chain of parents is built from the top
			// down.
			ViewObject.Transform.SetParent(
				parent == null ? 
					Controller.Transform :
					parent.ViewObjectCreate().ChildNode,
				false);
		}

		protected virtual GameObject ViewObjectInstantiate([NotNull] EntityData _entity)
		{
			// The prefab is turned off only while cloning, so the clone starts inactive and the
			// prefab ends up active again.
			_entity.prefab.SetActive(false);
			GameObject _go = UnityEngine.Object.Instantiate(_entity.prefab);
			_entity.prefab.SetActive(true);
			
			return _go;
		}

		protected virtual void OnViewEnable()
		{
		}

		public void ViewObjectDestroy()
		{
			if (ViewObject == null) return;

			// The local position is stored in the local field, so a later rebuild places the view
			// at this value as a local position.
			ViewObjectPosition = ViewObject.Transform.localPosition;

			if (OnThisEntityVisibility != null) OnThisEntityVisibility(ViewObject, false);
			if (OnEntityVisibility != null) OnEntityVisibility(ViewObject, false);

			foreach (iComponentData t in componentData)
				t.OnViewDisable();
			OnViewDisable();

			// Checked again because a handler above may already have destroyed the view.
			if (ViewObject != null)
			{
				ViewObjectDestructor();
				ViewObject = null;
			}
		}

		protected virtual void ViewObjectDestructor()
		{
			UnityEngine.Object.Destroy(ViewObject.gameObject);
		}

		protected virtual void OnViewDisable()
		{
		}

		/// <summary>
		/// Returns the entity's own list, so changes made by the caller affect the entity.
		/// </summary>
		public List<iComponentData> GetData()
		{
			return componentData;
		}

		/// <summary>
		/// First match of the type or a subtype, or null when none matches; the other lookups below
		/// work the same way.
		/// </summary>
		protected TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
		{
			return components.Find(t => t is TComp) as TComp;
		}

		public TData GetData<TData>() where TData : class, iComponentData
		{
			return componentData.Find(t => t is TData) as TData;
		}

		public iComponentData GetData(Type _type)
		{
			return componentData.Find(_type.IsInstanceOfType);
		}

		public TSettings GetSettings<TSettings>() where TSettings : class, iComponentSettings
		{
			iComponentData data = componentData.Find(t => t.GetSettings is TSettings);
			return data != null ? data.GetSettings as TSettings : null;
		}

		/// <summary>
		/// Includes inactive children; returns null when no view exists, as Navigator does then.
		/// </summary>
		protected T GetViewComponentInChildren<T>() where T : Component
		{
			if (ViewObject == null) return null;
			return ViewObject.GetComponentInChildren<T>(true);
		}

		protected T[] GetViewComponentsInChildren<T>() where T : Component
		{
			if (ViewObject == null) return null;
			return ViewObject.GetComponentsInChildren<T>(true);
		}
	}
}
