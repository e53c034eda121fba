using System;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

// The billboard with the city's name. The name is the player's own, saved with the profile under
// "city"; a profile that loads with a name, or a rename, shows it and tells OnNameLoad.
public class CityBillboard : MonoBehaviour
{
	private const string SaveKey = "city";

	public static CityBillboard Instance;

	public static event Action<string> OnNameLoad;

	[SerializeField]
	private Text nameText;

	private string cityName;

	private void Awake()
	{
		Instance = this;
		PlayerData.SerializationSubscribe<string>(SaveKey, Serialize, Deserialize);
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
			PlayerData.SerializationUnsubscribe(SaveKey);
		}
	}

	public void SetCityName(string _name)
	{
		if (string.IsNullOrEmpty(_name))
		{
			return;
		}
		cityName = _name;
		Show(_name);
	}

	private void Show(string _name)
	{
		if (nameText != null)
		{
			nameText.text = _name;
		}
		OnNameLoad.Execute(_name);
	}

	private string Serialize(Player _player)
	{
		return cityName;
	}

	private void Deserialize(Player _player, string _name)
	{
		if (_player != Player.Current)
		{
			return;
		}
		cityName = _name;
		if (!string.IsNullOrEmpty(_name))
		{
			Show(_name);
		}
	}
}
