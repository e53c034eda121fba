/*
 * Per-entity runtime data for one component. Init stores the entity, the owning component and the
 * entity's settings for that component, then subscribes to the component. Destroy reverses this
 * with OnDestroy, then Unsubscribe. While a view is enabled, View is set, and each type named by
 * RequireComponent on the concrete class is added to the view's GameObject when it is absent. The
 * serialization hooks do nothing by default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JetBrains.Annotations;

namespace Mimenia.SDK.Entities
{
	[Serializable]
	public class ComponentDataBase<TComponent, TSettings> : ISerializable<JsonObject>, iComponentData
		where TComponent : iComponent
		where TSettings : ComponentSettingsBase
	{
		[SerializeField]
		private EntityBase entity;
		public EntityBase Entity { get { return entity; } }

		[SerializeField]
		private TComponent owner;
		public TComponent Owner { get { return owner; } }
		public iComponent GetOwner { get { return owner; } }

		[SerializeField]
		private TSettings settings;
		public TSettings Settings { get { return settings; } }
		public iComponentSettings GetSettings { get { return settings; } }

		protected EntityView View;

		public void Init(EntityBase _entity, iComponent _component)
		{
			entity = _entity;
			owner = (TComponent) _component;

			settings = (TSettings) _entity.EntityData.GetSettings(_component);

			// Subscribes before OnInit, so a subclass's OnInit already sees this object in the
			// component's lists.
			Owner.Subscribe(this);

			OnInit();
		}

		public void Destroy()
		{
			OnDestroy();
			Owner.Unsubscribe(this);
		}

		/// <summary>
		/// A static field in a generic class, so there is one cache per constructed
		/// ComponentDataBase type. Whichever instance first runs ApplyComponents fills it.
		/// </summary>
		private static List<Type> RequiredComponents = null;

		private List<Type> GetRequirements()
		{
			var requirementsAtributes = GetType().GetCustomAttributes(typeof (RequireComponent), true);

			var list = new List<Type>();

			foreach (var attribute in requirementsAtributes)
			{
				var comp = attribute as RequireComponent;
				// RequireComponent holds up to three types, and unused slots are null.
				var types = new[] {comp.m_Type0, comp.m_Type1, comp.m_Type2};

				foreach (var type in types)
				{
					if (type != null)
						list.Add(type);
				}
			}

			return list;
		}

		private void ApplyComponents()
		{
			if (RequiredComponents == null)
			{
				RequiredComponents = GetRequirements();
			}

			foreach (var type in RequiredComponents)
			{
				// Searches Entity.ViewObject and its children, inactive ones included, but adds
				// the missing type to View's own GameObject.
				var comp = Entity.ViewObject.GetComponentsInChildren(type, true);
				if (comp.Length == 0)
					View.gameObject.AddComponent(type);
			}
		}

		public TComp GetComponent<TComp>() where TComp : class
		{
			// View is null before OnViewEnable and after OnViewDisable.
			if (View == null)
				return null;
			return View.gameObject.GetComponentInChildren<TComp>(true);
		}

		protected virtual void OnInit() { }

		protected virtual void OnDestroy() { }

		public virtual void UpdateFrame() { }

		public virtual void UpdateSecond(float _delta) { }


		public virtual void OnViewEnable(EntityView _viewObject)
		{
			View = _viewObject;
			ApplyComponents();
		}

		public virtual void OnViewDisable()
		{
			View = null;
		}

		public virtual void OnEditorGUI()
		{

		}

		public virtual void OnStateChanged(byte _stateIndex) { }

		public virtual JsonObject Serialize()
		{
			return null;
		}

		public virtual void Deserialize(JsonObject _data) { }

		public string NameShort()
		{
			return Owner.NameShort();
		}
	}
}
