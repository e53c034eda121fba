/*
 * Fills one cell of a list with an icon looked up by id, plus either a "new" badge or a "+count"
 * label, never both.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class NewItemsPrefab : MonoBehaviour
{
    [SerializeField]
    private Image itemImage, newImage;
    [SerializeField]
    private Text countText;

    public void InitItem(int id)
    {
        newImage.enabled = true;
        countText.enabled = false;
        itemImage.sprite = ItemDatabase.instance[id].icon;
    }

    public void InitEntity(int id)
    {
        newImage.enabled = true;
        countText.enabled = false;
        itemImage.sprite = EntityDatabase.instance[id].icon;
    }

    /// <summary>
    /// The count form always takes its icon from EntityDatabase; a count of 3 shows "+3".
    /// </summary>
    public void Init(int id, int count)
    {
        newImage.enabled = false;
        countText.enabled = true;
        itemImage.sprite = EntityDatabase.instance[id].icon;
        countText.text = "+" + count;
    }
}
