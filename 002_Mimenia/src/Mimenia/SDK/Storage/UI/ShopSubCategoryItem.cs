using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.Storage.UI
{
	// The shop's sub-category switcher; its Next button goes on to the next sub-category of the
	// tab (the tutorial points at it to lead the player there).
	public class ShopSubCategoryItem : MonoBehaviour
	{
		public Button Next;
	}
}
