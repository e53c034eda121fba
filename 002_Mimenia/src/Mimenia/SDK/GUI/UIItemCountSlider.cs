using System;
using System.Collections;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	// The bar that shows the count of one item (the experience bar of the main interface).
	// After Init, when the item reaches the player (the end of its drop) the bar runs to the new
	// count over AnimationTime and then raises OnAnimationEnd with the item.
	public class UIItemCountSlider : MonoBehaviour
	{
		public static event Action<Item> OnAnimationEnd;

		// The item shown; below 0 it is the player's experience.
		public int ItemId = -1;

		public float AnimationTime = 0.5f;

		// The count on show.
		[NonSerialized]
		public float Value;

		private bool initialized;

		private Coroutine animation;

		public void Init()
		{
			if (!initialized)
			{
				PlayerItems.ItemUpdatedEventEndGlobal += OnItemUpdated;
				initialized = true;
			}
			Value = Player.Current != null ? Player.Current.Items.ItemCount(GetItemId()) : 0;
		}

		private void OnDestroy()
		{
			if (initialized)
				PlayerItems.ItemUpdatedEventEndGlobal -= OnItemUpdated;
		}

		private int GetItemId()
		{
			return ItemId >= 0 || Player.Current == null ? ItemId : Player.Current.Items.Experience.id;
		}

		private void OnItemUpdated(Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem)
		{
			if (_player == null || !_player.IsCurrent() || _id != GetItemId())
				return;

			if (animation != null)
				StopCoroutine(animation);
			animation = StartCoroutine(Animate(_id, _player.Items.ItemCount(_id)));
		}

		private IEnumerator Animate(int _id, int _target)
		{
			var start = Value;
			for (var time = 0f; time < AnimationTime; time += Time.deltaTime)
			{
				Value = Mathf.Lerp(start, _target, time / AnimationTime);
				yield return null;
			}
			Value = _target;
			animation = null;

			if (OnAnimationEnd != null)
				OnAnimationEnd(new Item(_id, _target));
		}
	}
}
