// Stand-in for DOTween (DG.Tweening): the game only imports the namespace (ClickableItemPrefab) and uses nothing of it,
// so this keeps one of its types, how a tween loops.
namespace DG.Tweening
{
	public enum LoopType
	{
		Restart,
		Yoyo,
		Incremental
	}
}
