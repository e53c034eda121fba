/*
 * Shows one social friend as an icon with name, photo and a button, in one of two modes. The first
 * Init binds the icon to the friend's save status: it subscribes to the friend's server responses
 * so RefreshStatus reruns on each one. Its button either loads the friend's save, asks for a new
 * save check, or shows a waiting notice. RefreshStatus turns the status into a colour or grayscale
 * photo and a mode index on modeSwitcher. The second Init only shows the friend and calls a
 * supplied invite callback on click.
 */
using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using Mimenia.SDK;
using Array = System.Array;
using Random = UnityEngine.Random;


public class FriendsIcon : GUIItem
{

    [SerializeField]
    protected Text name;
    [SerializeField]
    protected RawImage image;
    [SerializeField]
    protected Button inviteButton;
    [SerializeField]
    protected EntityModeSwitcher modeSwitcher;

    private SocialManager.SocialData myFriend;
    public void Init(SocialManager.SocialData friend)
    {
        myFriend = friend;

        myFriend.OnServerResponse += CheckResponse;
        SocialManager.instance.LoadIcon(friend, photo =>
        {
            image.texture = photo;
        });
        name.text = friend.name;

        RefreshStatus();
        // Clearing first keeps a reused icon from also firing handlers bound for an earlier
        // friend.
        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(() =>
        {
            // Available loads the friend, Unknown or Unavailable starts a new save check with a
            // notice, and waiting only shows the loading notice.
            if (myFriend.Status == SocialManager.SocialData.SaveStatus.Available)
            {
                Players.LoadFriend(myFriend);
                RefreshStatus();
            }
            else if (myFriend.Status == SocialManager.SocialData.SaveStatus.Unknown ||
                     myFriend.Status == SocialManager.SocialData.SaveStatus.Unavailable)
            {
                myFriend.CheckSaves();
                RefreshStatus();
                SoaringText.instance.Init("friendUnavailable".Localize());
            }
            else if (myFriend.Status == SocialManager.SocialData.SaveStatus.WaitingForResponse)
            {
                SoaringText.instance.Init("friendLoading".Localize());
            }
        });

        
    }



    /// <summary>
    /// Stops refreshing on the friend's responses; the null check covers icons that never went
    /// through the status-binding Init.
    /// </summary>
    private void OnDisable()
    {
        if (myFriend != null)
        {
            myFriend.OnServerResponse -= CheckResponse;
        }
    }

    private static FriendReward _rewards;
    /// <summary>
    /// Looks up the FriendReward component of Player.Current on first use and caches it in a static
    /// field shared by every icon; once set, the cached component is returned as is.
    /// </summary>
    private static FriendReward rewards
    {
        get
        {
            if (_rewards != null)
                return _rewards;
            _rewards = Player.Current.GetComponent<FriendReward>();
            return _rewards;
        }
    }
    void RefreshStatus()
    {
        var status = myFriend.Status;

        // While this friend is the active or loading player and not yet loaded, the icon shows the
        // waiting state whatever the friend's own status is.
        if (Players.ActiveOrLoading.UserId == myFriend.id && !Players.ActiveOrLoading.Loaded)
        {
            status = SocialManager.SocialData.SaveStatus.WaitingForResponse;
        }

        image.material = status == SocialManager.SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);

        // Mode 2 is waiting, 1 is an available friend whose reward can be collected, and 0 is
        // every other case.
        switch (status)
        {
            case SocialManager.SocialData.SaveStatus.WaitingForResponse:
                modeSwitcher.Mode = 2;
                break;
            case SocialManager.SocialData.SaveStatus.Available:
                modeSwitcher.Mode = rewards.CanCollectReward(myFriend.id) ? 1 : 0;
                break;
            default:
                modeSwitcher.Mode = 0;
                break;
        }
    }
    void CheckResponse(SocialManager.SocialData _socialData, SocialManager.SocialData.SaveStatus _saveStatus)
    {
        RefreshStatus();
    }
    /// <summary>
    /// Invite mode: no status subscription or refresh happens, and a null invite makes the button
    /// do nothing.
    /// </summary>
    public void Init(SocialManager.SocialData friend, Action<SocialManager.SocialData> invite)
    {

        SocialManager.instance.LoadIcon(friend, photo =>
        {
            image.texture = photo;
        });
        name.text = friend.name;

        inviteButton.onClick.RemoveAllListeners();
        inviteButton.onClick.AddListener(() =>
        {
            if (invite != null)
                invite(friend);
        });
    }
}
