/*
 * A floating message, kept as a static instance, that starts a color and scale animation either
 * after a delay or at the next camera pre-click, whichever comes first, and hides itself when the
 * scale tween ends. Both Init overloads act only when the text is hidden, so a message already on
 * screen is left alone and UpdateText changes it in place. Hide raises hideMessage, turns the text
 * and tweeners off, and also runs whenever GUIManager opens a window.
 */
using Mimenia.SDK;
using UnityEngine;
using Mimenia.SDK.GUI;
using System.Collections;
using UnityEngine.UI;

public class SoaringText : MonoBehaviour
{
    private const string needLevelKey = "Level_needed";
    
    public delegate void HideMessage();

    public event HideMessage hideMessage;

    /// <summary>
    /// Length of both tweens; only the level overload of Init changes it, and the text overload
    /// keeps the last value.
    /// </summary>
    private float duration = 1f;
    public float delay;
    [SerializeField]
    private Text text;
    [SerializeField]
    private TweenColor colorTweener;
    [SerializeField]
    private TweenScale scaleTweener;

    private int prevLvl;

    public static SoaringText instance;

    public void Init(int level, float duration)
    {
        if (!text.gameObject.activeSelf)
        {
            // Removing the handler before adding it keeps a single subscription when Init runs
            // again after a Hide.
            GameCamera.instance.preClick -= AnimStart;
            GameCamera.instance.preClick += AnimStart;
            
            text.gameObject.SetActive(true);
            text.gameObject.transform.localScale = Vector3.one;

			text.color = Color.white;

			text.text = string.Format(Language.Get(needLevelKey), level);

            this.duration = duration;

            StopCoroutine(WaitStart());
            StartCoroutine(WaitStart());
        }
    }

    /// <summary>
    /// Shows arbitrary text; the level overload instead formats the localized "Level_needed" string
    /// with the level number.
    /// </summary>
    public void Init(string pText)
    {
		if (!text.gameObject.activeSelf)
		{
			GameCamera.instance.preClick -= AnimStart;
			GameCamera.instance.preClick += AnimStart;

			text.gameObject.SetActive(true);
			text.gameObject.transform.localScale = Vector3.one;

			text.color = Color.white;

			text.text = pText;

			StopCoroutine(WaitStart());
			StartCoroutine(WaitStart());
		}
    }

	/// <summary>
	/// Works while the message is visible, unlike Init, which ignores calls in that state.
	/// </summary>
	public void UpdateText(string pText)
	{
		text.text = pText;
	}

	public bool IsActive()
	{
		return text.gameObject.activeSelf;
	}

    public void Hide()
    {                                           
        if (hideMessage != null)
        {
            hideMessage();
        }

        text.gameObject.SetActive(false);
        scaleTweener.enabled = false;
        colorTweener.enabled = false;
        StopCoroutine(WaitStart());
    }

    void OnEnable()
    {
        GUIManager.OnWindowOpened += GuiManagerOnOnWindowOpened;
    }
    void OnDisable()
    {
        GUIManager.OnWindowOpened -= GuiManagerOnOnWindowOpened;
    }
    private void GuiManagerOnOnWindowOpened(WindowBase windowBase)
    {
        Hide();
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The tweens restart from the beginning, so a second trigger from the delay coroutine plays
    /// the animation again.
    /// </summary>
    private void AnimStart()
    {
        scaleTweener.onFinished.Clear();
        scaleTweener.onFinished.Add(new EventDelegate(() => Hide()));
        colorTweener.duration = duration;
        scaleTweener.duration = duration;
        scaleTweener.ResetToBeginning();
        colorTweener.ResetToBeginning();
        colorTweener.PlayForward();
        scaleTweener.PlayForward();

        // The handler is removed so that only the first click after Init starts the animation.
        GameCamera.instance.preClick -= AnimStart;
    }

    private IEnumerator WaitStart()
    {
        yield return new WaitForSeconds(delay);
        AnimStart();
    }


}
