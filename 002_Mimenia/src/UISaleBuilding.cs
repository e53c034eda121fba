using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

// Asks before a building dropped on the sale button is sold: shows it with its sale price; OK
// sells it (the entity goes, the price is paid), closing keeps it.
public class UISaleBuilding : UIEntityConfirmWindow<UISaleBuilding>
{
	[SerializeField]
	private Text priceText;

	private Item price;

	public override bool Open(EntityBase _entity)
	{
		price = _entity.EntityData.SellPrice();
		if (priceText != null)
		{
			priceText.text = price.Count.ToString();
		}
		return base.Open(_entity);
	}

	protected override void Confirm(EntityBase _entity)
	{
		Player.Current.Entities.SaleEntity(_entity, price);
	}
}
