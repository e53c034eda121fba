 /*
  * Fills one objective row with the objective's icon, description and "progress/max" text, and
  * shows either a check mark or an info button. The button closes every window and then shows the
  * objective. Init can run again on the same row, because it removes old click handlers first.
  */
 using UnityEngine;
using System;
using Mimenia.SDK.Plugins;

public class QuestLine : GUIItem
{
    [SerializeField]
    private UnityEngine.UI.Image itemImage;
    [SerializeField]
    private UnityEngine.UI.Text itemProgress;
    [SerializeField]
    private UnityEngine.UI.Text itemDescription;
    [SerializeField]
    private UnityEngine.UI.Button infoButton;
    [SerializeField]
    private UnityEngine.UI.Image okImage;
    internal void Init(QuestActions.Objective obj)
    {
        itemImage.sprite = obj.Icon;
        // A null sprite gets a fully transparent color, so the empty Image draws nothing instead
        // of a white box.
        itemImage.color = itemImage.sprite == null ?new Color(0f,0f,0f,0f):Color.white;
        itemDescription.text = obj.Text;
        infoButton.onClick.RemoveAllListeners();
        if (obj.IsComplete)
        {
            // A complete objective shows max over max whatever Progress holds, so with MaxProgress
            // 5 the text is "5/5".
            itemProgress.text = obj.MaxProgress + "/" + obj.MaxProgress;
            okImage.enabled = true;
            infoButton.gameObject.SetActive(false);
        }
        else
        {
            itemProgress.text = obj.Progress + "/" + obj.MaxProgress;
            okImage.enabled = false;
            infoButton.gameObject.SetActive(true);
            infoButton.onClick.AddListener(() =>
            {
                Mimenia.SDK.GUI.GUIManager.Instance.CloseAllWindows(false);
                obj.Show();
            });            
        }
    }
}
