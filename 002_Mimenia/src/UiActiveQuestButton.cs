using UnityEngine;
using UnityEngine.UI;

// An active quest on the HUD's list: its title, a mark while it is new, and a tap that opens the
// quest's window.
public class UiActiveQuestButton : GUIItem
{
	[SerializeField]
	private Text titleText;

	[SerializeField]
	private GameObject newMark;

	[SerializeField]
	private Button button;

	private QuestActionsOrder order;

	public void Init(QuestActionsOrder _order, bool _isNew)
	{
		order = _order;
		if (titleText != null)
		{
			titleText.text = _order.Title;
		}
		if (newMark != null)
		{
			newMark.SetActive(_isNew);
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
		QuestsInterface.Show(order);
	}
}
