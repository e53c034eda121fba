/*
 * A base cell for item lists: an icon, a count text and shared colors for enough and not enough.
 * Each Init overload sets the icon from ItemDatabase by id. Depending on the overload it also
 * writes owned/needed in green or red, writes a given string, or does nothing more. Subclasses
 * override Init to add marks and buttons.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

public class ItemPrefab : GUIItem
{
    /// <summary>
    /// Colors are given as 0–255 components divided down to Unity's 0–1 range.
    /// </summary>
    public static readonly Color GoodColor = new Color(150.0f / 255.0f, 219.0f / 255.0f, 0.0f / 255.0f);
    public static readonly Color BadColor = new Color(244.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f);
    public static readonly Color DarkOutlineColor = new Color(73.0f / 255.0f, 31.0f / 255.0f, 10.0f / 255.0f);
    public static readonly Color LightOutlineColor = new Color(111.0f / 255.0f, 72.0f / 255.0f, 48.0f / 255.0f);

    [SerializeField]
    protected Text countText;

    [SerializeField]
    protected Image image;

    public virtual void Init(Mimenia.SDK.Items.Item component)
    {
        image.sprite = ItemDatabase.instance[component.id].icon;

        int count = (int)component.Count;

        int playerCount = Mimenia.SDK.Player.Current.Items.ItemCount(component.id);

        // Owning exactly the needed count counts as enough: "3/3" is green.
        if (playerCount >= count)
        {
            countText.color = GoodColor;
        }
        else
        {
            countText.color = BadColor;
        }

        countText.text = playerCount + "/" + count;
    }

    public virtual void Init(int id, string count)
    {
        ItemData item = ItemDatabase.instance[id];
        // Only this overload checks for a missing database entry and leaves the sprite null; the
        // others read icon directly.
        image.sprite = item != null ? item.icon : null;

        countText.text = count;
    }

    public virtual void Init(int id)
    {
        image.sprite = ItemDatabase.instance[id].icon;
    }

    public void SetImage(Sprite _sprite)
    {
        image.sprite = _sprite;
    }
}
