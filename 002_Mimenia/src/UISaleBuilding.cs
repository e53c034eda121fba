using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// Asks before a building dropped on the sale button is sold: shows it with its sale price; OK
// sells it (the entity goes, the price is paid), closing keeps it.
public class UISaleBuilding : WindowBase
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private Text priceText;

	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button closeButton;

	private EntityBase entity;

	private Item price;

	public static void Show(EntityBase _entity)
	{
		UISaleBuilding window = GUIManager.Instance.GetWindow<UISaleBuilding>();
		if (window != null && _entity != null)
		{
			window.Open(_entity);
		}
	}

	public override bool Open(EntityBase _entity)
	{
		entity = _entity;
		price = _entity.EntityData.SellPrice();
		if (icon != null)
		{
			icon.sprite = _entity.EntityData.icon;
		}
		if (priceText != null)
		{
			priceText.text = price.Count.ToString();
		}
		return Open();
	}

	public override void OnOpen()
	{
		okButton.onClick.AddListener(Sell);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		okButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		entity = null;
		base.OnClose();
	}

	private void Sell()
	{
		EntityBase sold = entity;
		Item soldFor = price;
		Close(false);
		if (sold != null)
		{
			Player.Current.Entities.SaleEntity(sold, soldFor);
		}
	}
}
