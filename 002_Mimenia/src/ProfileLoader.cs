/*
 * Offers to preview a cloud profile after a successful social login. If the cloud save is newer,
 * has a higher level, or the local profile is new, a queued dialog asks to preview it. Previewing
 * saves the local profile, subscribes to Player events that veto saves and patch the level, and
 * loads the user's profile. A later dialog replaces, postpones or reverts. Replace and revert both
 * unsubscribe, which re-enables saving.
 */
using UnityEngine;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;


public class ProfileLoader : MonoBehaviour
{

	public StringLocale DialogTitle = "Cloud Save";

	[Header("Server check")]
	[Tooltip("Сообщение, показываемое когда на сервере найден более новый профиль. {0} - уровень игрока в профиле, {1} - Дата загрузки профиля")]
	public StringLocale LoadMessage = "There is a newer savegame in the Cloud.\n<color=#FFC923FF>Level {0}, {1}</color>\nDo you wish to preview it? Loading may take some time.";
	public StringLocale LoadConfirm = "Preview";
	public StringLocale LoadRefuse 	= "Cancel";

	public StringLocale LoadFailedMessage 	= "Failed to load profile. Try again later by reconnecting to Facebook.";
	public StringLocale LoadFailedOK 		= "OK.";


	[Header("Pereview Mode")]
	public StringLocale PreviewModeMessage = "Profile loaded in <color=#FFC923FF>Preview Mode</color>. Do you want to replace your current savegame with this profile?";
	public StringLocale PreviewModeReplace = "Replace";
	public StringLocale PreviewModeAskLater = "Wait";
	public StringLocale PreviewModeCancel = "Cancel";

	int levelOnServer;



	void Awake ()
	{
		SocialManager.OnLogin += ReturnProfileInfo;
	}

	void OnDestroy ()
	{
		SocialManager.OnLogin -= ReturnProfileInfo;
	}



	void ReturnProfileInfo (bool _b)
	{
		if(!_b) return;

		Player.Current.CheckUploadedProfile (CheckProfileTime);
	}



	void CheckProfileTime (Player.CloudInfo _info)
	{
		if(_info == null) return;

		// Any one of the three conditions triggers the prompt. For example, a cloud level of 12
		// against a local level of 8 prompts even if the local save is more recent.
		if (Player.Current.IsNewProfile || _info.SaveTime > Player.Current.LastSave || _info.Level > Player.Current.level) 
		{
			levelOnServer = _info.Level;
			UIDialog.ShowQueued (DialogTitle, string.Format (LoadMessage, _info.Level, _info.SaveTime.ToString("g")),
				new UIDialog.ButtonInfo(LoadConfirm, DoLoad, UIDialog.ButtonType.Blue),
				new UIDialog.ButtonInfo(LoadRefuse, null, UIDialog.ButtonType.Red));
		}
	}



	void DoLoad ()
	{
		Player.Current.StartCoroutine (loadingRoutine ());
	}



	IEnumerator loadingRoutine ()
	{
		// Saves the current profile first, before subscribing blocks further saves, so it can be
		// restored by loading with a null id.
		Player.Current.Save(false, false);
		Subscribe ();

		yield return Player.Current.Load (Player.Current.UserId, false);

		// On a failed load, the handlers are detached, the same null-id load used by Cancel runs,
		// and the failure message is queued after a delay of 3.
		if(!Player.Current.Loaded)
		{
			Unsubscribe();
			Player.Current.Load(null, false);

			Player.Current.CallTimeout(() => 
			{
				UIDialog.ShowQueued (DialogTitle, LoadFailedMessage, new UIDialog.ButtonInfo(LoadFailedOK));
			}, 3);

			yield break;
		}

		// The five-second wait lets the previewed profile show before the replace dialog appears.
		yield return new WaitForSeconds (5);

		ShowReplaceDialog ();
	}



	void ShowReplaceDialog ()
	{
		UIDialog.Show (DialogTitle, PreviewModeMessage,
			new UIDialog.ButtonInfo (PreviewModeReplace, DoReplace, UIDialog.ButtonType.Blue),
			new UIDialog.ButtonInfo (PreviewModeAskLater, RemindLater, UIDialog.ButtonType.Default, true),
			new UIDialog.ButtonInfo (PreviewModeCancel, DoRevert, UIDialog.ButtonType.Red));
	}



	void DoRevert ()
	{
		Unsubscribe ();
		Player.Current.Load(null, false);
	}



	void RemindLater ()
	{
		// The Wait button schedules the same dialog again after a delay of 15, so the choice is
		// offered until Replace or Cancel is picked.
		Player.Current.CallTimeout (ShowReplaceDialog, 15);
	}



	void DoReplace ()
	{
		Unsubscribe ();
		// Unsubscribing first lifts the save veto, so this save writes the previewed profile.
		Player.Current.Save(false, false);
	}



	void Subscribe ()
	{
		Player.CanSave += DisabeSaves;
		Player.OnLoaded += OnLoaded;
	}



	void Unsubscribe ()
	{
		Player.CanSave -= DisabeSaves;
		Player.OnLoaded -= OnLoaded;
	}



	void OnLoaded (Player _player, bool _b)
	{
		if (!_player.IsCurrent ()) {
			Unsubscribe ();
			return;
		}

		// A loaded profile still at level 1 takes the level reported by the cloud info, if that
		// level is higher.
		if (_player.level < levelOnServer && _player.level == 1)
		{
			_player.level = levelOnServer;
		}
	}



	static void DisabeSaves (ref bool _canSave)
	{
		// While subscribed, this handler vetoes every save so that the previewed profile is not
		// written.
		_canSave = false;
	}
}
