/*
 * Shows an entity's sprite on one SpriteRenderer, flips it by using a negative x scale, and
 * ignores calls when no renderer is set.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class HouseView: MonoBehaviour, IEntityView {

    [SerializeField]
    private SpriteRenderer TargetImage;
    public void SetImage(Sprite _sprite) {
        if (TargetImage != null) TargetImage.sprite = _sprite;
    }
    public void SetFlip(bool _isFlipped) {
        if (TargetImage != null) TargetImage.transform.localScale = _isFlipped ? new Vector3(-1f, 1f, 1f) : Vector3.one;
    }
    #region IEntityView implementation

    public void Init(EntityBase _base, EntityData _data) {
        // A builder shows the icon of the entity it builds; any other entity shows its own data
        // icon.
        if (!(_base is EntityBuilder)) {
            SetImage(_data.icon);
        } else SetImage((_base as EntityBuilder).Entity.icon);
    }

    #endregion
}
