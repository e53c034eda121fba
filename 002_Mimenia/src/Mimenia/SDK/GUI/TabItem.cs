using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	// A category tab of the shop and the storage: icon, name or a badge with the count of new
	// things, a tab sprite, a selected mark, and a click that reports the tab's index.
	public class TabItem : MonoBehaviour
	{
		[SerializeField]
		private Image iconImage;

		[SerializeField]
		private Image tabImage;

		[SerializeField]
		private Text nameText;

		[SerializeField]
		private GameObject newBadge;

		[SerializeField]
		private Text newCountText;

		[SerializeField]
		private GameObject selectedMark;

		// The button the tab's own object carries.
		private Button button;

		private int index;

		private Action<int> onClick;

		public void Init(Sprite _icon, int _newCount, Sprite _tabSprite, bool _selected, int _index, Action<int> _onClick)
		{
			Init(_icon, _tabSprite, _index, _onClick);
			if (nameText != null)
			{
				nameText.gameObject.SetActive(false);
			}
			Reset(_selected, _newCount);
		}

		public void Init(Sprite _icon, string _name, Sprite _tabSprite, bool _selected, int _index, Action<int> _onClick)
		{
			Init(_icon, _tabSprite, _index, _onClick);
			if (nameText != null)
			{
				nameText.gameObject.SetActive(true);
				nameText.text = _name;
			}
			Reset(_selected, -1);
		}

		// A count above zero shows the badge; zero or less hides it.
		public void Reset(bool _selected, int _newCount)
		{
			if (selectedMark != null)
			{
				selectedMark.SetActive(_selected);
			}
			if (newBadge != null)
			{
				newBadge.SetActive(_newCount > 0);
			}
			if (newCountText != null && _newCount > 0)
			{
				newCountText.text = _newCount.ToString();
			}
		}

		private void Init(Sprite _icon, Sprite _tabSprite, int _index, Action<int> _onClick)
		{
			index = _index;
			onClick = _onClick;
			if (iconImage != null)
			{
				iconImage.sprite = _icon;
			}
			if (tabImage != null)
			{
				tabImage.sprite = _tabSprite;
			}
			if (button == null)
			{
				button = GetComponent<Button>();
			}
			if (button != null)
			{
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(Click);
			}
		}

		private void Click()
		{
			onClick.Execute(index);
		}
	}
}
