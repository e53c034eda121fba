using System;
using System.Collections.Generic;
using Mimenia.SDK.HUD.MainHUD.Bubbles;
using Mimenia.SDK.HUD.MainHUD.Bubbles.Components;
using UnityEngine;

// The bubbles over map objects. A target's bubbles hang under its bubble node (a BubbleNode child);
// each shown set of bubbles is a BubbleGroup under the node, named by its key, so showing a key
// again replaces it and hiding a key removes it. The B* methods make the bubbles to show.
public static class Bubbles
{
	public const string NodeName = "BubbleNode";
	public const string ConfirmKey = "confirm";
	public const string IconKey = "icon";
	public const string CustomKey = "custom";

	// An animated hide takes this long.
	public const float HideTime = 0.3f;

	// A group being hidden carries this before its key, so the key is free at once.
	private const string HiddenPrefix = "~";

	// The node under _target, made on first use at the top of the target's collider (at its
	// pivot when it has none).
	public static Transform GetBubbleNode(Transform _target)
	{
		if (_target == null)
			return null;

		var existing = _target.GetComponentInChildren<BubbleNode>(true);
		if (existing != null)
			return existing.transform;

		var node = new GameObject(NodeName);
		node.AddComponent<BubbleNode>();
		var nodeTransform = node.transform;
		nodeTransform.SetParent(_target, false);

		var collider = _target.GetComponentInChildren<Collider>();
		var top = collider != null ? collider.bounds.max.y - _target.position.y : 0f;
		nodeTransform.position = _target.position + Vector3.up * top;
		return nodeTransform;
	}

	public static BubbleGroup ShowCustom(Transform _node, params Bubble[] _bubbles)
	{
		return ShowCustom(_node, CustomKey, 0f, _bubbles);
	}

	public static BubbleGroup ShowCustom(Transform _node, string _key, params Bubble[] _bubbles)
	{
		return ShowCustom(_node, _key, 0f, _bubbles);
	}

	// Shows _bubbles as the group _key under _node, replacing the group shown there under that
	// key; a positive _time hides the group after that many seconds.
	public static BubbleGroup ShowCustom(Transform _node, string _key, float _time, params Bubble[] _bubbles)
	{
		if (_node == null)
		{
			DestroyBubbles(_bubbles);
			return null;
		}

		Hide(_node, _key, 0f);

		var group = BubblePrefabs.Create<BubbleGroup>();
		if (group == null)
			group = new GameObject().AddComponent<BubbleGroup>();
		group.name = _key;

		var groupTransform = group.transform;
		groupTransform.SetParent(_node, false);
		groupTransform.localPosition = Vector3.zero;

		var shown = new List<Bubble>();
		if (_bubbles != null)
		{
			foreach (var bubble in _bubbles)
			{
				if (bubble == null)
					continue;
				bubble.transform.SetParent(groupTransform, false);
				bubble.transform.localPosition = Vector3.zero;
				bubble.gameObject.SetActive(true);
				shown.Add(bubble);
			}
		}
		group.bubbles = shown.ToArray();
		group.gameObject.SetActive(true);

		if (_time > 0f)
			Hide(group, _time);

		return group;
	}

	// The group shown under _key, or null.
	public static BubbleGroup Find(Transform _node, string _key)
	{
		if (_node == null)
			return null;

		for (int i = 0; i < _node.childCount; i++)
		{
			var child = _node.GetChild(i);
			if (child.name != _key)
				continue;
			var group = child.GetComponent<BubbleGroup>();
			if (group != null)
				return group;
		}
		return null;
	}

	public static void Hide(Transform _node, string _key, float _time)
	{
		var group = Find(_node, _key);
		if (group != null)
			Hide(group, _time);
	}

	// Removes the group, at once or after _time seconds; its key is free at once.
	public static void Hide(BubbleGroup _group, float _time)
	{
		if (_group == null)
			return;

		if (!_group.name.StartsWith(HiddenPrefix, StringComparison.Ordinal))
			_group.name = HiddenPrefix + _group.name;

		if (_time > 0f)
			UnityEngine.Object.Destroy(_group.gameObject, _time);
		else
			UnityEngine.Object.Destroy(_group.gameObject);
	}

	// Removes every group under _node, over HideTime when _animated.
	public static void HideAll(Transform _node, bool _animated)
	{
		if (_node == null)
			return;

		var groups = new List<BubbleGroup>();
		for (int i = 0; i < _node.childCount; i++)
		{
			var group = _node.GetChild(i).GetComponent<BubbleGroup>();
			if (group != null)
				groups.Add(group);
		}

		foreach (var group in groups)
			Hide(group, _animated ? HideTime : 0f);
	}

	// A button bubble; a tap on it runs _onClick.
	public static BubbleGroup ShowConfirm(Transform _node, Action _onClick)
	{
		var button = BubblePrefabs.Create<BubbleButton>();
		if (button != null)
			button.onClick = _onClick;
		return ShowCustom(_node, ConfirmKey, button);
	}

	public static void HideConfirm(Transform _node)
	{
		Hide(_node, ConfirmKey, 0f);
	}

	// An icon bubble, hidden after _time seconds when _time is positive.
	public static BubbleGroup ShowIcon(Transform _node, Sprite _icon, float _time)
	{
		var bubble = BubblePrefabs.Create<IconBubble>();
		if (bubble != null)
			bubble.Set(_icon);
		return ShowCustom(_node, IconKey, _time, bubble);
	}

	public static Bubble BText(float _value)
	{
		var bubble = BubblePrefabs.Create<TextBubble>();
		if (bubble != null)
			bubble.Set(FormatBonus(_value));
		return bubble;
	}

	public static Bubble BItem(float _value, Icons _icon)
	{
		var bubble = BubblePrefabs.Create<ItemBubble>();
		if (bubble != null)
			bubble.Set(_icon.GetSprite(), FormatBonus(_value));
		return bubble;
	}

	public static Bubble BHint(EntityView _view)
	{
		var bubble = BubblePrefabs.Create<HintBubble>();
		if (bubble != null)
			bubble.Set(_view);
		return bubble;
	}

	public static ProgressBubble BProgress()
	{
		var bubble = BubblePrefabs.Create<ProgressBubble>();
		if (bubble != null)
			bubble.Set(0f);
		return bubble;
	}

	// A copy of a bubble prefab of the game's own (a tutorial's custom bubble).
	public static Bubble BPrefab(GameObject _prefab)
	{
		if (_prefab == null)
			return null;

		var copy = UnityEngine.Object.Instantiate(_prefab);
		var bubble = copy.GetComponent<Bubble>();
		if (bubble == null)
			bubble = copy.AddComponent<Bubble>();
		return bubble;
	}

	private static string FormatBonus(float _value)
	{
		return (_value >= 0f ? "+" : string.Empty) + _value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
	}

	private static void DestroyBubbles(Bubble[] _bubbles)
	{
		if (_bubbles == null)
			return;
		foreach (var bubble in _bubbles)
		{
			if (bubble != null)
				UnityEngine.Object.Destroy(bubble.gameObject);
		}
	}
}
