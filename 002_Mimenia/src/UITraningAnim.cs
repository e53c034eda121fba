using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using UnityEngine.UI;

// The tutorial's animated lesson: plays the animation of the lesson (the state named after it)
// and closes on OK, which is the moment the tutorial step waits for.
public class UITraningAnim : WindowBase
{
	public static UITraningAnim instance;

	public Button okButton;

	[SerializeField]
	private Animator lessonAnimator;

	protected override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public void PlayAnim(TraningAnimationEnum _type)
	{
		Open();
		if (lessonAnimator != null && lessonAnimator.isInitialized)
		{
			lessonAnimator.Play(_type.ToString());
		}
	}

	public override void OnOpen()
	{
		okButton.onClick.AddListener(() => Close(false));
		base.OnOpen();
	}

	public override void OnClose()
	{
		okButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
