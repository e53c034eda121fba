/*
 * An item cell showing an icon and an owned/needed counter, whose icon pops when pressed. Init
 * records the id, exposed as ItemId, sets the icon and colors the counter. A pointer press runs
 * MaximazeIcon, a two-stage scale tween. OnPointerUp is virtual and has an empty body.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ClickableItemPrefab : ItemPrefab, IPointerDownHandler, IPointerUpHandler
{
    [SerializeField]
    protected TweenScale iconScaleTweener;

    protected int myId;
    protected bool showHint;

    public int ItemId { get { return myId; } }

    /// <summary>
    /// First stage scales 1 to 1.4 over 0.15 s. The onFinished handler then retargets 1.4 to 1.2
    /// and plays again, clearing itself so the second stage does not repeat. The icon rests at 1.2.
    /// </summary>
    protected void MaximazeIcon()
    {
        iconScaleTweener.method = UITweener.Method.EaseInOut;
        iconScaleTweener.from = Vector3.one;
        iconScaleTweener.to = Vector3.one * 1.4f;
        iconScaleTweener.duration = 0.15f;

        iconScaleTweener.onFinished = new List<EventDelegate>()
    {
      new EventDelegate(() =>
      {
        iconScaleTweener.from = Vector3.one * 1.4f;
        iconScaleTweener.to = Vector3.one * 1.2f;
        iconScaleTweener.PlayForward();
        iconScaleTweener.onFinished = null;
      })
    };

        // Resetting before playing makes a repeated press start again from scale 1.
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
    }

    protected void MinIcon()
    {
        // Sets the image transform directly and does not stop or retarget the tweener.
        image.transform.localScale = Vector3.one;
    }

    public virtual void Init(int id, int count, int need)
    {
        myId = id;
        showHint = true;

        image.sprite = ItemDatabase.instance[id].icon;
        countText.text = string.Format("{0}/{1}", count, need);

        // Equal counts are good: 3/3 shows green, 2/3 red.
        if (count >= need)
            countText.color = GoodColor;
        else
            countText.color = BadColor;
    }

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        MaximazeIcon();
    }

    public virtual void OnPointerUp(PointerEventData eventData)
    {
    }
}
