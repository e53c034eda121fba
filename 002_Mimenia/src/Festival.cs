using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

// The festival market's building, a part of its view: it gives the market's entity (shown in the
// progress window while the market is not open yet) and a sign over the building that shows when
// the open market has goods of the player's to buy. Goods collected by a swipe change that, so
// UpdateSwipe refreshes the sign.
public class Festival : MonoBehaviour, IEntityView
{
	public static Festival Instance;

	[SerializeField]
	private GameObject goodsSign;

	public EntityBase FestivalEntityBase { get; private set; }

	public bool SignVisible { get; private set; }

	public static void UpdateSwipe()
	{
		if (Instance != null)
			Instance.Refresh();
	}

	public void Refresh()
	{
		var player = Player.Current;
		SignVisible = FestivalManager.Instance != null && FestivalManager.Instance.IsAvailable
			&& player != null && player.Items != null && player.Items.totalCount() > 0;
		if (goodsSign != null)
			goodsSign.SetActive(SignVisible);
	}

	#region IEntityView implementation

	public void Init(EntityBase _base, EntityData _data)
	{
		Instance = this;
		FestivalEntityBase = _base;
		Refresh();
	}

	#endregion

	private void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}
}
