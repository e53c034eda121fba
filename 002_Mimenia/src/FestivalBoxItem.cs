/*
 * A festival box slot in one of three states: empty, holding an item for sale, or holding coins.
 * ShowEmpty, ShowItem and ShowCoin each set the price panel, box cap, icon and count text and
 * store the shown item. A click on a coin box claims it through FestivalManager.GetReward and
 * empties the slot. Any other click, an empty slot included, opens the load-goods dialog for this
 * slot's index, forces the shop's storage view and closes the festival window.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class FestivalBoxItem : GUIItem, IPointerClickHandler
{
    [SerializeField]
    private Text priceText;

    [SerializeField]
    private Text emptyText;

    [SerializeField]
    private Text itemCountText;

    [SerializeField]
    private Image itemIcon;

    [SerializeField]
    private Image boxIcon;

    [SerializeField]
    private GameObject boxCap;

    private Mimenia.SDK.Items.Item _myItem;

    public void ShowEmpty()
    {
        priceText.transform.parent.gameObject.SetActive(false);
        emptyText.enabled = true;
        boxCap.SetActive(false);
        itemIcon.enabled = false;
        itemCountText.enabled = false;
        _myItem = null;
    }

    public void ShowItem(Mimenia.SDK.Items.Item item)
    {
        priceText.transform.parent.gameObject.SetActive(true);
        priceText.text = FestivalManager.Instance.GetSellPrice(item).Count.ToString();
        emptyText.enabled = false;
        boxCap.SetActive(true);

        itemIcon.enabled = true;
        itemIcon.sprite = item.Data.icon;
        
        itemCountText.enabled = true;
        itemCountText.text = "x" + item.Count;
        
        _myItem = item;
    }

    public void ShowCoin(Mimenia.SDK.Items.Item item)
    {
        priceText.transform.parent.gameObject.SetActive(true);
        // Price is the largest of 1, round(BasicPrice × 0.9 × count) and count. BasicPrice 10 with
        // count 5 gives 45. BasicPrice 0 with count 5 gives 5.
        priceText.text = Mathf.Max(1, Mathf.RoundToInt(item.Data.BasicPrice * 0.9f * (int)item.Count), (int)item.Count).ToString();
        boxCap.SetActive(true);

        emptyText.enabled = false;
        itemIcon.enabled = true;
        itemIcon.sprite = item.Data.icon;
        itemCountText.enabled = false;
        
        _myItem = item;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Coin boxes are recognised by matching the player's coin item id.
        if (_myItem != null && _myItem.id == Mimenia.SDK.Player.Current.Items.Coins.id)
        {
            FestivalManager.Instance.GetReward(_myItem);
            ShowEmpty();
        }
        else
        {
            UILoadGoods.Show(_myItem, index);
            ShopWindow.instance.ForceShowStorage();
            UINewFestivalInterface.Instance.Close(false);
        }
    }
}
