/*
 * Unity component that links a built GameObject to its EntityBase and builds helper transforms on
 * first use. Transform is only set in Awake, so BubbleNode and ChildNode need the object to have
 * been activated first.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.HUD.MainHUD.Bubbles;
using UnityEngine;
using Pathfinding.Util;

[SelectionBase]
public class EntityView : MonoBehaviour, IEntityView
{
	[NonSerialized] public EntityBase Entity;
	[NonSerialized] public Transform Transform;
	[NonSerialized] private Transform bubbleNode;
	[NonSerialized] private Transform childNode;

	private IEntityView[] viewInterfaces;
	public IEntityView[] ViewInterfaces
	{
		// Cached on first read, so IEntityView components added later are not seen; the list
		// includes this component itself.
		get { return viewInterfaces ?? (viewInterfaces = GetComponentsInChildren<IEntityView>()); }
	}

	public Transform BubbleNode
	{
		get { return bubbleNode != null ? bubbleNode : (bubbleNode = Bubbles.GetBubbleNode(Transform)); }
	}

	public Transform ChildNode
	{
		get
		{
			if (childNode == null)
			{
				GameObject gameObject = new GameObject("childs");
				childNode = gameObject.transform;
				Transform _transform = Transform;
				// Starts under the view with zero local offset, then moves under the view's first
				// child, keeping its world placement.
				childNode.SetParent(_transform, false);

				if (Transform.childCount > 0)
				{
					childNode.SetParent(Transform.GetChild(0), true);
				}
			}
			return childNode;
		}
	}

	protected virtual void Awake()
	{
		Transform = gameObject.transform;
	}

	protected virtual void Start()
	{
	}

	public virtual void Init(EntityBase _base, EntityData _data)
	{
	}
}
