using Mimenia.SDK.Tutorial;

/// <summary>
/// Marks its owner tutorial weak when that tutorial begins, then clears the flag and completes at
/// once when this stage is reached. The OnBegin listener is attached only while the component is
/// enabled.
/// </summary>
public class TutorialActionConditionsEnd : TutorialAction {

	public const string Name = "Misc/ConditionsEnd";

	private void OnEnable() {
		Tutorials.OnBegin += OnBegin;
	}

	private void OnDisable() {
		Tutorials.OnBegin -= OnBegin;
	}

	private void OnBegin(Tutorial _tutorial, int _i) {
		if (ReferenceEquals(_tutorial, Owner)) {
			_tutorial.IsWeak = true;
		}
	}

    protected override void Begin() {
        Tutorial t = Owner as Tutorial;
        if (t != null) t.IsWeak = false;
        Complete();
    }
}
