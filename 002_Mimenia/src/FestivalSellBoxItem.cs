/*
 * A festival buy box showing one flagged item with its buy price and count, or, once bought, a
 * grayscale icon with an ok mark. ShowItem sends bought items to ShowEmpty. A click tries
 * FestivalManager.Buy and switches to the bought look when it returns true. _myItem is null in the
 * bought look, so further clicks return early.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FestivalSellBoxItem : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private Text priceText;

    [SerializeField]
    private Text itemCountText;

    [SerializeField]
    private Image itemIcon;

    [SerializeField]
    private Image okIcon;

    [SerializeField]
    private Image boxIcon;

    [SerializeField]
    private GameObject boxCap;

    private FestivalManager.ItemFlagged _myItem;

    public void ShowEmpty(Sprite itemSprite)
    {
        priceText.transform.parent.gameObject.SetActive(false);
        itemIcon.sprite = itemSprite;
        // The grayscale material marks the bought state. ShowItem sets the material back to null,
        // so a reused box loses the gray.
        itemIcon.material = Materials.Get(MaterialType.Grayscale);
        boxCap.SetActive(false);
        okIcon.enabled = true;
        itemCountText.enabled = false;
        _myItem = null;
    }

    public void ShowItem(FestivalManager.ItemFlagged item)
    {
        if (item.IsBought)
        {
            ShowEmpty(item.Data.icon);
            return;
        }
        priceText.transform.parent.gameObject.SetActive(true);
        priceText.text = FestivalManager.Instance.GetBuyPrice(item).Count.ToString();

        itemIcon.material = null;
        itemIcon.sprite = item.Data.icon;
        boxCap.SetActive(true);
        okIcon.enabled = false;
        _myItem = item;

        itemCountText.enabled = true;
        itemCountText.text = "x" + item.Count;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_myItem == null)
        {
            return;
        }
        if (FestivalManager.Instance.Buy(_myItem, false))
        {
            // The icon argument is read before ShowEmpty clears _myItem.
            ShowEmpty(_myItem.Data.icon);
        }
    }
}
