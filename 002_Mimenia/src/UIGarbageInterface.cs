/*
 * Drag panel for clearing garbage entities. SetTargets puts the clicked garbage first, followed by
 * the others of its category, and sets isFirst; SetUIInfo stores the required item id and builds a
 * one-item recipe; InitReciept lays out the drag icons. A drop on a matching garbage collects it
 * directly, or, when Collect fails, pays for one required item and collects it with the forced
 * flag in the payment callback. Show opens the window before calling Init.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine.UI;
using UnityEngine;

public class UIGarbageInterface : UIFeedBase {
    public bool IsQuestRequired;
    public QuestData QuestRequired;
    public StringLocale OnBlockedMessage;
    bool isFirst;
    int itemId;

    protected override bool DragHandle(GameObject _mouseObject, int _reciepeId) {
        EntityGarbage garbage = CheckGarbage(_mouseObject);

        // While isFirst is set, only the clicked garbage accepts a drop.
        if (isFirst && garbage != null && target != garbage)
            return false;
        if (garbage != null) {
            isFirst = false;
            HidePanelAndItems();

            // When plain collection fails, one unit of the required item is paid for, the window
            // closes and the drop counts as handled at once; collection finishes in the callback.
            if (!garbage.Collect()) {
                Payment.Pay(new List<Item>() { new Item(garbage.ItemRequired, 1) }, StatisticTag.GarbageClick, () => {
                    AddInCollectedItem(garbage);
                    garbage.Collect(true);
                });
                Close();
                return true;
            }
            AddInCollectedItem(garbage);

        }
        return false;
    }

    protected override void InitReciept(List<ItemCraftData> _reciept) {
        int counter = -1;
        // Two-slot layout when the recipe has more than one entry, else one slot; positions apply
        // only while the counter fits the array.
        Vector3[] pos = _reciept.Count > 1 ? UIFeedBase.GetPosition(UIFeedBase.ItemCount.Two) : UIFeedBase.GetPosition(UIFeedBase.ItemCount.One);
        
        foreach (ItemCraftData comp in _reciept)
        {
            var drag = RecieptItems.getElement(++counter, true, true).GetComponent<DragItemPrefab>();
            var sawingIcon = GetSawingIcon(target);
            // Icon and id come from the first component when there are any, else from the item; a
            // sawing icon, when found, replaces the icon.
            var icon = comp.Components.Count > 0 ? comp.Components[0].Data.icon : comp.Item.Data.icon;
            var compId = comp.Components.Count > 0 ? comp.Components[0].id : comp.Item.id;

            drag.InitGarbage(sawingIcon ?? icon, target.EntityData.Category, Player.Current.Items.ItemCount(compId), true, compId);

            if (counter < pos.Length)
                drag.transform.localPosition = pos[counter];
        }
        // Farm and factory targets fire OnProducerDragStart; garbage targets fire nothing.
        switch (target.EntityData.Category) {
            case EntityCategory.Farm:
            case EntityCategory.Factory:
                UIEventManager.OnProducerDragStart.Execute(target);
                break;
            case EntityCategory.Garbage:
                break;
        }
    }

    EntityGarbage CheckGarbage(GameObject _object) {
        foreach (EntityBase t in targets) {
            // Every target is cast to EntityGarbage; a match is not yet collected, has a view
            // equal to the dropped object and needs the item stored in itemId.
            EntityGarbage garbage = (EntityGarbage)t;
            if (IsInCollectedItem(t) == false && t.ViewObject != null && t.ViewGameObject == _object &&
                itemId == garbage.ItemRequired.id) {
                return garbage;
            }
        }
        return null;
    }

    protected override void SetTargets(EntityBase _entity) {
        List<EntityBase> entities = Player.Current.Entities.GetEntities(_entity.EntityData.Category);
        // The array is sized before the clicked entity is removed from the list, leaving room for
        // it in slot 0.
        targets = new EntityBase[entities.Count];
        entities.Remove(_entity);
        targets[0] = _entity;
        for (int i = 0; i < entities.Count; i++) {
            targets[i + 1] = entities[i];
        }
        isFirst = true;
    }
    protected override void SetUIInfo(ref FeedUIResult _info) {
        EntityGarbage entity = (EntityGarbage)target;
        // This id is what CheckGarbage matches drops against.
        itemId = entity.ItemRequired.id;
        _info.Receipes = new List<ItemCraftData> { new ItemCraftData(entity.ItemRequired) };
        this.ShowPanel();
    }
    public static void Show(EntityBase entity) {
        var instance = GUIManager.Instance.GetWindow<UIGarbageInterface>();
        instance.Open();
        instance.Init(entity);
    }
}
