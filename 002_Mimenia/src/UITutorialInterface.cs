/*
 * A popup tutorial window with a text bubble, an optional next button and an animated character
 * model. Show is the entry point. It fires any pending next callback, stores the new one,
 * subscribes camera clicks when asked, cancels a pending timed close and opens the window. OnClose
 * fires and clears the stored callback and raises onTutorialClose. Character models are
 * instantiated when no cached model's name matches, moved to layer 5 under mobParent and kept in
 * allMobs for reuse. Idle animations loop in coroutines on this component.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Game.Map;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Extensions;

public class UITutorialInterface : WindowBase
{
    public enum TutorialPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
    }

    /// <summary>
    /// Reads the instance set in Awake, so it needs the window to have woken.
    /// </summary>
    public static Button NextButton
    {
        get { return instance.nextButton; }
    }

    [SerializeField]
    private Button nextButton;

    [SerializeField]
    private Text text;
    [SerializeField]
    private GameObject defaultMob;

    private static UITutorialInterface instance;

    [SerializeField]
    private float animDelay = 8f;

    /// <summary>
    /// True for one frame after Show. It lets Hide(true) ignore a close request in the same frame
    /// the tutorial appeared.
    /// </summary>
    private bool justShown;

    private Coroutine CloseRoutine;

    public static System.Action<WindowBase> onTutorialOpen;
    public static System.Action<WindowBase> onTutorialClose;

    private event System.Action OnNext;

    /// <summary>
    /// Waits two frames, then closes, fires the callback and clears CloseRoutine so TryClose can
    /// schedule again.
    /// </summary>
    private IEnumerator TimeoutClose()
    {
        yield return null;
        yield return null;
        Close(true);
        OnNext.Execute();
        OnNext = null;
        CloseRoutine = null;
    }

    private IEnumerator JustShownRoutine()
    {
        justShown = true;
        //НЕ yield return new WaitUntil(() => UnityEngine.Input.GetMouseButtonUp(0));, потому что это не так работает. Сначала работает Update, и только потом WaitUntil.
        //в итоге после клика он сразу закрывался.
        //!!!не переносить эту строку вниз!!!
        yield return null;
        justShown = false;
    }

    /// <summary>
    /// Never closes directly: it schedules TimeoutClose once and reports false. The CloseRoutine
    /// check stops duplicate schedules.
    /// </summary>
    protected override bool TryClose()
    {
        if (IsOpened && gameObject.activeSelf && CloseRoutine == null)
        {
            CloseRoutine = StartCoroutine(TimeoutClose());
        }
        return false;
    }

    /// <summary>
    /// Show calls this so a re-shown tutorial is not shut by a close scheduled just before.
    /// </summary>
    private void CloseCancel()
    {
        if (CloseRoutine != null)
        {
            StopCoroutine(CloseRoutine);
            CloseRoutine = null;
        }
    }

    private void NextStep()
    {
        Close(false);
        OnNext.Execute();
        // Clearing OnNext keeps a later Show or OnClose from firing the same callback again.
        OnNext = null;
    }

    protected override void Awake()
    {
        instance = this;

        // Settings is set here rather than through base.Awake.
        Settings = WindowSettings.Popup;
    }

    public override void OnOpen()
    {
        // Clearing first stops reopenings from adding NextStep more than once.
        nextButton.onClick.RemoveAllListeners();
        nextButton.onClick.AddListener(NextStep);

        onTutorialOpen.Execute(this);
    }
    public override void OnClose()
    {
        // Unsubscribing stops camera clicks from closing the tutorial after it is already closed.
        GameCamera.OnClick -= OnClick;

        nextButton.onClick.RemoveAllListeners();
        OnNext.Execute();
        OnNext = null;

        onTutorialClose.Execute(this);
    }


    private void OnClick(Transform _transform)
    {
        Close(false);
    }

    /// <summary>
    /// The next button is shown only when a callback is given. Camera clicks close the window when
    /// _closeOnAnyClick is set, or when there is no callback and _forceButton is set. For example,
    /// Show(text, null, _forceButton: true) hides the button and closes on the next camera click.
    /// </summary>
    public static void Show(string _text, [CanBeNull] System.Action _onNext,
        TutorialPosition _position = TutorialPosition.TopLeft, bool _forceButton = false, GameObject mob = null, bool _closeOnAnyClick = false)
    {
        var tutorial = GUIManager.Instance.GetWindow<UITutorialInterface>();

        tutorial.text.text = _text;

        // The previous step's callback runs before it is replaced, so a step overtaken by a new
        // Show still completes.
        tutorial.OnNext.Execute();

        tutorial.OnNext = _onNext;
        tutorial.nextButton.gameObject.SetActive(_onNext != null);

        // Removing before the conditional add keeps at most one subscription.
        GameCamera.OnClick -= tutorial.OnClick;
        if ((_onNext == null && _forceButton) || _closeOnAnyClick)
        {
            GameCamera.OnClick += tutorial.OnClick;
        }

        tutorial.CloseCancel();

        if (!tutorial.IsOpened)
        {
            tutorial.Open();
        }

        tutorial.ShowMob(mob);

        // The just-shown frame is only tracked when the window object is active, since coroutines
        // need an active object.
        if (tutorial.gameObject.activeSelf)
        {
            tutorial.StartCoroutine(tutorial.JustShownRoutine());
        }
    }

    public static void Hide(bool _weak = false)
    {
        var tutorial = GUIManager.Instance.GetWindow<UITutorialInterface>();

        if (tutorial.IsOpened)
        {
            // A weak hide is skipped during the frame the tutorial was just shown; a normal hide
            // always closes an open tutorial.
            if (!_weak || !tutorial.justShown)
            {
                tutorial.Close(false);
            }
        }
    }

    public static bool IsOpen()
    {
        var tutorial = GUIManager.Instance.GetWindow<UITutorialInterface>();
        return tutorial.gameObject.activeSelf && !tutorial.isClosing;
    }
    
    private List<GameObject> allMobs = new List<GameObject>();

    public GameObject mobParent;

    /// <summary>
    /// A null model falls back to defaultMob.
    /// </summary>
    public void ShowMob(GameObject entityCustomer)
    {
        if (entityCustomer == null)
            entityCustomer = defaultMob;

        StopAllCoroutines();

        ShowMobsPrefab(entityCustomer);
    }
    
    private void HideMobsPrefabs()
    {
        foreach (var item in allMobs)
        {
            item.SetActive(false);
        }
    }

    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();

        foreach (var item in allMobs)
        {
            // A cached model is reused when either name contains the other; the first match wins.
            if (prefab.name.Contains(item.name) || item.name.Contains(prefab.name))
            {
                item.gameObject.SetActive(true);
                StartClickerAnim(item);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    private void SetMobsPrefab(GameObject prefab)
    {
        var t = Instantiate(prefab);
        // Stripping "(Clone)" lets later name matching compare against the prefab's own name.
        t.name = t.name.Replace("(Clone)", string.Empty);

        allMobs.Add(t);

        // These components are switched off so the copy is only displayed. UnitAppearance stays
        // attached and is read later for idle animation names.
        var unit = t.GetComponent<UnitAppearance>();
        if (unit != null)
        {
            unit.enabled = false;
        }
        var billboard = t.GetComponent<Billboard>();
        if (billboard != null)
        {
            billboard.enabled = false;
        }
        var YardUnit = t.GetComponent<YardUnit>();
        if (YardUnit != null)
        {
            YardUnit.enabled = false;
        }
        var BoxCollider = t.GetComponent<BoxCollider>();
        if (BoxCollider != null)
        {
            BoxCollider.enabled = false;
        }
        var ClickerObject = t.GetComponent<ClickerObject>();
        if (ClickerObject != null)
        {
            ClickerObject.enabled = false;
        }
        t.gameObject.layer = 5;
        t.transform.SetParent(mobParent.transform);

        // Passing true includes inactive children, so the whole hierarchy moves to layer 5,
        // Unity's built-in UI layer.
        var children = t.GetComponentsInChildren<Transform>(true);
        t.layer = 5;
        foreach (var child in children)
        {
            child.gameObject.layer = 5; //GUI
        }
        t.SetActive(false);
        t.transform.SetParent(mobParent.transform);

        // Places the model at mobParent's origin at unit scale.
        t.transform.localPosition = Vector3.zero;
        t.transform.localScale = Vector3.one;
        t.transform.rotation = new Quaternion(0, 0, 0, 0); 

        t.SetActive(true);
        allMobs.Add(t);

        StartClickerAnim(t);
    }

    private void StartClickerAnim(GameObject clicker)
    {
        // Stopping every coroutine first leaves only one animation loop running.
        StopAllCoroutines();

        var animations = new List<string>();

        var appearance = clicker.GetComponent<UnitAppearance>();
        if (appearance != null)
        {
            animations = appearance.IdleAnimationStates;
        }

        var anim = clicker.GetComponent<Animator>();
        if (anim == null) anim = clicker.GetComponentInChildren<Animator>();
        // Animator playback needs UnitAppearance for its idle state list; the Animator may sit on
        // the root or a child.
        if (anim != null && appearance != null)
        {
            StartAnim(anim, appearance);
        }

        var spine = clicker.GetComponent<Spine.Unity.SkeletonAnimation>();
        if (spine != null)
        {
            StartCoroutine(UpdateClickerAnimation(spine, animations));
        }
    }

    private void StartAnim(Animator anim, UnitAppearance _unit)
    {
        StopAllCoroutines();

        var list = _unit.IdleAnimationStates;

        StartCoroutine(UpdateAnimation(anim, list));
    }

    private IEnumerator UpdateAnimation(Animator mobAnimator, List<string> _animations)
    {
        while (true)
        {
            mobAnimator.Play(_animations.GetRandom());
            yield return null;
            // The one-frame wait lets the state info reflect the new state. A 2.0 s clip at 0.016
            // s per frame then waits about 1.984 s before choosing again.
            yield return new WaitForSeconds(mobAnimator.GetCurrentAnimatorStateInfo(0).length - Time.deltaTime);
        }
    }

    private IEnumerator UpdateClickerAnimation(Spine.Unity.SkeletonAnimation spine, List<string> idleAnimationStates)
    {
        while (true)
        {
            // A random idle plays for 1.5 s, then "stay_wait" plays for animDelay (8 s by
            // default), and the cycle repeats.
            spine.AnimationName = idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)];
            yield return new WaitForSeconds(1.5f);

            spine.AnimationName = "stay_wait";
            yield return new WaitForSeconds(animDelay);
        }
    }
}
