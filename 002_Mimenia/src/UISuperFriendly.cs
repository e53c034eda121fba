/*
 * Tracks a three-step social quest and its window. The stage number is static and is saved and
 * restored under the "fbquest" key through the player serialization hooks registered in Awake.
 * FBButtonPressed advances the stage one step at a time and grants gems. Load then refreshes the
 * main interface button and every task button from the current stage.
 */
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendly : WindowBase
{
    const string key = "fbquest";

    public static int QuestStage
    {
        get { return UISuperFriendly.questStage; }
    }

    public static bool QuestDone
    {
        get { return UISuperFriendly.questStage >= TASK_COUNT; }
    }


    const int TASK_COUNT = 3;

    public static UISuperFriendly instance = null;

    public string LikeURL = "https://www.facebook.com/";
    public UISuperFriendlyButton[] buttons;
    public Button CloseButton;

    Action<int> onClick;

    /// <summary>
    /// Counts finished tasks from 0 to TASK_COUNT; task n can complete only while the stage is n -
    /// 1.
    /// </summary>
    static int questStage;

    protected override void Awake()
    {
        instance = this;
        PlayerData.SerializationUnsubscribe(key);
        PlayerData.SerializationSubscribe<JsonObject>(key, OnSerialize, OnDeserialize);
    }

    private void OnDeserialize(Player player, JsonObject jsonObject)
    {
        // A save without questStage restores stage 0.
        questStage = JSONHelper.Get<int>(jsonObject, "questStage", 0);
    }

    private JsonObject OnSerialize(Player player)
    {
        JsonObject jsonObject = new JsonObject();

        jsonObject["questStage"] = questStage;

        return jsonObject;
    }

    public void FBButtonPressed(int FBType)
    {
        // Finished tasks are ignored, and each branch below also needs FBType to be exactly one
        // above the stage, so tasks complete in order.
        if (FBType <= questStage)
        {
            return;
        }

        if (FBType == 1 && questStage == 0)
        {
            bool logged = SocialManager.facebookLoggedIn;

            if (logged)
            {
                questStage = 1;
                Load();
                Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 3), null, StatisticTag.Quest);
            }
            else
            {
                // Without a login the stage is not advanced here; Load is passed to the login
                // call, and the player presses the task again to claim it.
                SocialManager.FacebookLogin(Load);
            }

        }
        else if (FBType == 2 && questStage == 1)
        {
            // The like task pays 5 gems as soon as the page is opened.
            NativeTools.OpenURL(LikeURL);
            Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 5), null, StatisticTag.Quest);
            questStage = 2;
            Load();
        }
        else if (FBType == 3 && questStage == 2)
        {
            List<SocialManager.SocialData> friends = SocialManager.friends;
            
            // Needs at least three friends; otherwise an app request is sent and the window closes
            // with the stage unchanged. The three tasks pay 3 + 5 + 10 = 18 gems in all.
            if (friends.Count > 2)
            {
                questStage = 3;
                Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, 10), null, StatisticTag.Quest);
                Load();
            }
            else
            {
                SocialManager.AppRequest();
                Close(false);
            }
        }
    }

    public void Load()
    {
        // The main interface button stays visible only while tasks remain.
        UIMainInterface.MainInterface.ShowFBButton(questStage < TASK_COUNT);

        onClick = FBButtonPressed;

        foreach (UISuperFriendlyButton button in buttons)
        {
            button.Init(onClick);
        }
    }

    public override void OnOpen()
    {
        // OnClose removes all close listeners, so reopening adds this one to an empty list.
        CloseButton.onClick.AddListener(() => Close(false));
        Load();
        base.OnOpen();
    }

    public override void OnClose()
    {
        CloseButton.onClick.RemoveAllListeners();
        base.OnClose();
    }
}
