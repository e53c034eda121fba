/*
 * A sprite on an item table that shows one drop and can be tapped or claimed. Set assigns the
 * sprite and hides the object when there is none. With AutoScale on, it scales the object from the
 * sprite's larger side and sizes the trigger collider used for taps. OnTap raises the static
 * OnClick event, and while playing, a long press on this item is redirected to its Owner through
 * GameCamera.OnClickEntity. TryClaim hands the drop to the owner's data only for the current
 * player and keeps the drop if the claim fails.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System;
using UnityEngine;

[ExecuteInEditMode, RequireComponent(typeof(SpriteRenderer))]
public class TableItem : MonoBehaviour, IClickable
{
    private const float targetScale = 0.4f;
    private const float targetSize = 128f;
    public static event Action<TableItem> OnClick;

    public ItemTableController Owner;

    [SerializeField, HideInInspector]
    private bool isClickable;

    /// <summary>
    /// Turning this on reuses or adds a trigger BoxCollider and sizes it through Set; turning it
    /// off destroys the collider at once.
    /// </summary>
    public bool IsClickable
    {
        get { return isClickable; }
        set
        {
            isClickable = value;
            collider = GetComponent<BoxCollider>();

            if (isClickable)
            {
                if (collider == null)
                {
                    collider = gameObject.AddComponent<BoxCollider>();
                }
                collider.isTrigger = true;

                // Reapplies the sprite to size the new collider, keeping the drop; the sprite is
                // cleared first, as Set returns early when the sprite is unchanged.
                if (sprite!=null)
                {
                    var current = sprite.sprite;
                    sprite.sprite = null;
                    Set(current, false);
                }
            }
            else if (collider != null)
            {
                DestroyImmediate(collider);
                collider = null;
            }
        }
    }

    public EntityProduction Drop;

    [HideInInspector, SerializeField]
    private SpriteRenderer sprite;
    private BoxCollider collider;

    [HideInInspector, SerializeField]
    private bool autoScale = true;
    public bool AutoScale { get { return autoScale; } set { autoScale = value; if(sprite != null) Set(sprite.sprite, false); } }

    private void Awake()
    {
        collider = GetComponent<BoxCollider>();
    }

    private void OnEnable()
    {
        if (Application.isPlaying)
        {
            GameCamera.OnClickEntity += Entity;
        }
    }
    private void OnDisable()
    {
        // The handler is removed only while playing and while GameCamera.instance still exists.
        if (Application.isPlaying && GameCamera.instance != null)
        {
            GameCamera.OnClickEntity -= Entity;
        }
    }

    /// <summary>
    /// A short press passes the target through unchanged; a long press on this item returns the
    /// owning table, and long presses on other targets are left as they are.
    /// </summary>
    private Transform Entity(Transform _target, bool _isLongPress)
    {
        if (!_isLongPress)
        {
            return _target;
        }
        return _target == transform ? Owner.transform : _target;
    }

    /// <summary>
    /// Clears the drop, caches the SpriteRenderer that Set relies on and hides the item until a
    /// sprite is set.
    /// </summary>
    public void Reset()
    {
        Drop = null;
        sprite = GetComponent<SpriteRenderer>();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Uses the item's icon when AsItem is set; otherwise it passes null, which hides the item but
    /// still stores the drop.
    /// </summary>
    public void Set(EntityDrop _drop) { Set(_drop, _drop.AsItem ? _drop.AsItem.icon : null); }

    public void Set(EntityDrop _drop, Sprite _sprite)
    {
        // Set resets Drop by default, so the drop must be assigned after it.
        Set(_sprite);
        Drop = _drop;
    }

    public void Set(Sprite _sprite, bool _resetDrop = true)
    {
        if (_resetDrop)
        {
            Drop = null;
        }
        gameObject.SetActive(_sprite != null);
        if (_sprite == null)
            return;
        // An unchanged sprite skips rescaling and collider sizing.
        if (sprite.sprite == _sprite)
            return;
        sprite.sprite = _sprite;

        float scale;
        if (autoScale)
        {
            var size = SpriteTools.Size(sprite.sprite);
            // For example, a size of 256 by 128 gives 0.4 * (128 / 256) = 0.2, so the larger side
            // decides the scale.
            scale = targetScale * (targetSize / (float)Math.Max(size.x, size.y));
            transform.localScale = new Vector3(scale, scale, scale);
        }
        else
        {
            scale = transform.localScale.x;
        }
        if (isClickable && autoScale)
        {
            // The size is divided by the scale so the box keeps the same size in world space: with
            // a scale of 0.2, s is 2.5, giving a 2.5 by 2.5 by 5 box whose depth runs from the
            // sprite's plane toward negative z.
            var s = 0.5f / scale;

            collider.size = new Vector3(s, s, 2 * s);
            collider.center = new Vector3(0, 0, -s);
        }
    }

    public void OnTap()
    {
        OnClick.Execute(this);
    }

    public bool TryClaim()
    {
        // Only an EntityDrop can be claimed; any other production, or none, returns false.
        var drop = Drop as EntityDrop;
        if(drop == null)
        {
            return false;
        }
        var player = Owner.View.Entity.Player;
        if (!player.IsCurrent())
        {
            return false;
        }
        // The item holds no drop while ClaimDrop runs, and the drop is put back below if the owner
        // refuses it.
        Drop = null;
        if(Owner.Data.ClaimDrop(drop, Owner.SplitDrop))
        {
            return true;
        }
        Drop = drop;
        return false;
    }

}
