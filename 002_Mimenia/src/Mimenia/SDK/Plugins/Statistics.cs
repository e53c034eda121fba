using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Plugins
{
	// The analytics front: every call becomes an Event kept in Events (and a log line); no
	// analytics service is behind it.
	public static class Statistics
	{
		public class Event
		{
			public string Name;
			public object[] Args;

			public Event(string _name, object[] _args)
			{
				Name = _name;
				Args = _args;
			}

			public override string ToString()
			{
				return Name + "(" + string.Join(", ", Array.ConvertAll(Args, _a => _a != null ? _a.ToString() : "null")) + ")";
			}
		}

		public static readonly List<Event> Events = new List<Event>();

		public static event Action<Event> OnTracked;

		// The tag an item change of an entity of this category is reported with; the tags carry
		// no category, so it is the tag given.
		public static StatisticTag GetTagForCat(StatisticTag _tag, EntityCategory _category)
		{
			return _tag;
		}

		public static void TrackEvent(string _category, string _action, string _label)
		{
			Track("TrackEvent", _category, _action, _label);
		}

		public static void TrackEvent(string _category, string _action, string _label, string _key, int _value)
		{
			Track("TrackEvent", _category, _action, _label, _key, _value);
		}

		public static void TrackEvent(string _category, string _action, string _label, string _key, int _value, string _key2, int _value2)
		{
			Track("TrackEvent", _category, _action, _label, _key, _value, _key2, _value2);
		}

		// _bundle is the bank bundle bought (BankAssets.getBundle).
		public static void TrackPurchase(object _bundle)
		{
			Track("TrackPurchase", _bundle);
		}

		public static void UserStuck(string _itemName)
		{
			Track("UserStuck", _itemName);
		}

		public static void CityRenamed()
		{
			Track("CityRenamed");
		}

		public static void OrderDone(string _kind)
		{
			Track("OrderDone", _kind);
		}

		public static void OrderCancel(string _kind)
		{
			Track("OrderCancel", _kind);
		}

		public static void SaleBuilding(string _category)
		{
			Track("SaleBuilding", _category);
		}

		private static void Track(string _name, params object[] _args)
		{
			var ev = new Event(_name, _args);
			Events.Add(ev);
			Debug.Log("Statistics: " + ev);
			if (OnTracked != null)
				OnTracked(ev);
		}
	}
}
