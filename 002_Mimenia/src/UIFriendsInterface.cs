using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;
using Behaviour = UnityEngine.Behaviour;

public class UIFriendsInterface : WindowBase
{
    [SerializeField]
    private Button closeButton, facebookButton, addButton;
    [SerializeField]
    private GUIList friendsList;


    private void Init()
    {
        facebookButton.transform.parent.gameObject.SetActive(!SocialManager.facebookLoggedIn);
        facebookButton.onClick.RemoveAllListeners();
        facebookButton.onClick.AddListener(() =>
        {
            if (SocialManager.facebookLoggedIn)
                facebookButton.transform.parent.gameObject.SetActive(false);
            else
                SocialManager.FacebookLogin(Init);
        });

        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(() =>
        {
           if (SocialManager.facebookLoggedIn)
           {
               SocialManager.AppRequest();
           }
           else
               SocialManager.FacebookLogin(Init);
        });


        var friends = SocialManager.friends;
        int i = 0;
        foreach (var friend in friends)
        {
            FriendsIcon Friend = friendsList.getElement(i++) as FriendsIcon;
            Friend.Init(friend);
        }
    }
    public static void Show()
    {
        GUIManager.Instance.GetWindow<UIFriendsInterface>().Open();
    }

    public override void OnOpen()
    {
        Player.OnActiveChanged += PlayerOnOnActiveChanged;
#if !UNITY_WEBGL && !UNITY_WEBPLAYER
        closeButton.onClick.AddListener(() => { Close(); });
        Init();
        SocialManager.OnFriendsLoaded += OnLoaded;
#endif
    }

    private void OnLoaded(List<SocialManager.SocialData> _socialDatas)
    {
        Init();
    }

    private void PlayerOnOnActiveChanged(Player player)
    {
        Close();
    }

    public override void OnClose()
    {
        Player.OnActiveChanged -= PlayerOnOnActiveChanged;
        closeButton.onClick.RemoveAllListeners();
        SocialManager.OnFriendsLoaded -= OnLoaded;
    }
}
