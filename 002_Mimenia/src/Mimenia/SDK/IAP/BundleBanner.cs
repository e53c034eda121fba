namespace Mimenia.SDK.IAP
{
	// The badge over a bank bundle; the value indexes UIBank's badges.
	public enum BundleBanner : byte
	{
		None,
		Popular,
		BestValue
	}
}
