/*
 * A delivery requirement cell: it shows owned/needed through ItemPrefab.Init, adds a check mark
 * when the player holds enough, and opens the item hint for the stored item when the image is
 * tapped.
 */
using UnityEngine;
using UnityEngine.UI;

public class DeliveryItemPrefab : ItemPrefab
{
    public GameObject Mark;
    [SerializeField]
    protected Button ImageButton;
    private Mimenia.SDK.Items.Item Item;

    private void Awake()
    {
        if (ImageButton == null)
        {
            Debug.LogWarning("нет кнопки " + gameObject.name);
            return;
        }
        ImageButton.onClick.AddListener(() =>
        {
            Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UIItemHInt>().Init(Item);
        });
    }

    public override void Init(Mimenia.SDK.Items.Item component)
    {
        Item = component;
        int count = (int)component.Count;

        int playerCount = Mimenia.SDK.Player.Current.Items.ItemCount(component.id);
        // Needing 4 and owning 4 turns the mark on.
        Mark.SetActive(playerCount >= count);

        base.Init(component);
    }
}
