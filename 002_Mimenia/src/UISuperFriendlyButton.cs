/*
 * Sets up one task button of the social quest window from its FBType. Open tasks show a reward
 * label and pass FBType on click, while finished ones show the done flag and get no listener.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendlyButton : MonoBehaviour
{
    public Text buttonText;
    public Text rewardText;
    public Image doneFlag;
    public Button button;

    public int FBType;

    public void Init(Action<int> onClick)
    {
        buttonText.text = Language.Get("FB_QUEST_" + FBType);
        // Cleared on every Init, so Load can call it repeatedly without stacking handlers.
        button.onClick.RemoveAllListeners();

        if (UISuperFriendly.QuestStage < FBType)
        {
            rewardText.text = Language.Get("FB_REWARD");
            rewardText.gameObject.SetActive(true);
            doneFlag.gameObject.SetActive(false);
            button.onClick.AddListener(() => onClick(FBType));
        }
        else
        {
            doneFlag.gameObject.SetActive(true);
            rewardText.gameObject.SetActive(false);
        }
    }
}
