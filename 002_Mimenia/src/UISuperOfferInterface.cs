/*
 * Show keeps the bundle, writes its amount and price into the texts and opens the window. OnOpen
 * wires the buttons and OnClose unwires them, and Buy passes the kept bundle to the bank.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using UnityEngine;
using UnityEngine.UI;

// The time-limited offer: one bank bundle with its price; Buy goes to the bank, which delivers
// only when the store answers paid.
public class UISuperOfferInterface : WindowBase
{
	/// <summary>
	/// Set in Awake, so callers reach the window through it.
	/// </summary>
	public static UISuperOfferInterface Instance;

	[SerializeField]
	private Text amountText;

	[SerializeField]
	private Text priceText;

	[SerializeField]
	private Button buyButton;

	[SerializeField]
	private Button closeButton;

	private virtualGood bundle;

	protected override void Awake()
	{
		Instance = this;
		base.Awake();
	}

	public void Show(virtualGood _bundle)
	{
		// A null bundle leaves the window shut and keeps the earlier bundle.
		if (_bundle == null)
		{
			return;
		}
		bundle = _bundle;
		if (amountText != null)
		{
			amountText.text = _bundle.amount.ToString();
		}
		if (priceText != null)
		{
			priceText.text = _bundle.price;
		}
		Open();
	}

	public override void OnOpen()
	{
		buyButton.onClick.AddListener(Buy);
		closeButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		// Removing the listeners on each close keeps repeated opens from stacking handlers.
		buyButton.onClick.RemoveAllListeners();
		closeButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	private void Buy()
	{
		Bank.Buy(bundle);
		// Closes once Bank.Buy returns, whatever the purchase's outcome.
		Close(false);
	}
}
