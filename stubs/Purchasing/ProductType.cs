// Stand-in for Unity IAP (UnityEngine.Purchasing): the game only imports the namespace (UIMobsInterface) and uses
// nothing of it, so this keeps one of its types, the kind of a product.
namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}
}
