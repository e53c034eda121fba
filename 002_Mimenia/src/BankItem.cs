/*
 * Draws one bank offer row from the sprites, price and amount it is given, with the badge image
 * hidden when no badge sprite is passed. Clicking the row's button sends the stored good to
 * Bank.Buy.
 */
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using UnityEngine;
using UnityEngine.UI;

public class BankItem : GUIItem {
    [SerializeField]
    Image typeImage;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    Image bedgeImage;
    [SerializeField]
    Text countText;
    [SerializeField]
    Text priceText;

    int id;
    virtualGood good;

    public void Init(int id, virtualGood _good, Sprite typeSprite, Sprite itemSprite, Sprite badge, string price, int amount) {
        good = _good;
        typeImage.sprite = typeSprite;
        itemImage.sprite = itemSprite;
        itemImage.transform.localPosition = new Vector3(0f, 15f, 0f);
        // A null badge disables the image rather than showing an empty sprite.
        bedgeImage.enabled = badge != null;
        bedgeImage.sprite = badge;
        priceText.text = price;
        countText.text = amount.ToString();
        // The row's button buys its good; a pooled row is joined once.
        GetComponent<Button>().onClick.RemoveListener(OnClick);
        GetComponent<Button>().onClick.AddListener(OnClick);
    }

    public void OnClick() {
        Bank.Buy(good);
    }
}
