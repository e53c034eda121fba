/*
 * Completes once no windows are open, either immediately in Begin or on the first window close
 * after which none remain.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;

public class TutorialConditionNoWindows : TutorialCondition {
	public const string Name = "Conditions/NoWindowsOpened";
	protected override void Begin() {
		if (!GUIManager.Instance.AnyWindowsOpened(true)) {
			Complete();
			return;
		}

		GUIManager.OnWindowClosed += Try;
	}

	protected override void End() {
		GUIManager.OnWindowClosed -= Try;
	}

	private void Try(WindowBase _windowBase) {
		if (!GUIManager.Instance.AnyWindowsOpened(true))
			Complete();
	}
}
