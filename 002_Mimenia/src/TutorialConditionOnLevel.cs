/*
 * Completes once the current player reaches Level. Begin checks the present level first. If that
 * falls short, WaitForAnimation chooses between waiting for the end of the experience slider
 * animation and reacting to the level-up event. End detaches whichever was chosen, so
 * WaitForAnimation must not change in between.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialConditionOnLevel : TutorialCondition {

	public const string Name = "Conditions/OnLevel";

    public int Level = 1;
    public bool WaitForAnimation = true;

    protected override void Begin() {

        OnLvlUp(Player.Current);

        if (IsComplete)
            return;

        if (WaitForAnimation) {
            UIItemCountSlider.OnAnimationEnd += AnimWait;
        }
        else {
            Player.OnLevelUp += OnLvlUp;
        }
	}

	protected override void End() {
        if (WaitForAnimation) {
            UIItemCountSlider.OnAnimationEnd -= AnimWait;
        }
        else {
            Player.OnLevelUp -= OnLvlUp;
        }
	}

    void OnLvlUp(Player _player) {
        if (_player.IsCurrent() && _player.level >= Level)
            Complete();
    }

    void AnimWait(Mimenia.SDK.Items.Item _item) {
        if (_item.id == ItemDatabase.instance.expId && Player.Current.level >= Level)
            Complete();
    }

}
