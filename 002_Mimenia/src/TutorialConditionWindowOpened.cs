/*
 * Completes when the Target window is open, at once if it already is and otherwise when it opens.
 * With no Target, the first window opened after Begin completes the stage.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;


// ReSharper disable once InconsistentNaming
public class TutorialConditionWindowOpened : TutorialCondition {

    public const string Name = "Conditions/WindowOpen";

    public WindowBase Target;

    protected override void Begin() {

        if (Target != null && Target.IsOpened) {
            Complete();
            return;
        }

        GUIManager.OnWindowOpened += Check;
    }

    protected override void End() {
        GUIManager.OnWindowOpened -= Check;
    }

    private void Check(WindowBase _windowBase) {
        if (_windowBase == Target || Target == null) {
            Complete();
        }
    }
}
