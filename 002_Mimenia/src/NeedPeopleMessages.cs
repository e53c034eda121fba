/*
 * A message window about population that opens on top of the shop, which is filtered to houses
 * when the limit is reached and to firestations when workers are lacking. Show first closes the
 * shop, then asks UIMainInterface to wait 0.5 and until all windows, the tutorial and the camera
 * restriction are clear before running InitMax or InitWork. Each of those opens the shop, opens
 * this window and fills the title, text and images for its case. Button listeners exist only while
 * the window is open.
 */
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using GUIManager = Mimenia.SDK.GUI.GUIManager;
using WindowBase = Mimenia.SDK.GUI.WindowBase;

public class NeedPeopleMessages : WindowBase
{
    private const string MaxPeopleTitleLocale = "maxPeopleLocale";
    private const string MaxPeopleTextLocale = "maxPeopleTextLocale";

    private const string WorkPeopleTitleLocale = "workPeopleLocale";
    private const string WorkPeopleTextLocale = "workPeopleTextLocale";

    [SerializeField]
    private Button closeButton;
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Text titleText;
    [SerializeField]
    private Text desText;
    [SerializeField]
    private Image peopleImage;
    [SerializeField]
    private Image houseImage;
    [SerializeField]
    private Sprite[] houseSprite = new Sprite[2];

    /// <summary>
    /// Set in Awake; UIMainInterface's people button reaches the window through it.
    /// </summary>
    public static NeedPeopleMessages Instance { get; set; }

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
    }

    public void InitWork()
    {
        ShopWindow.Show(EntityCategory.Firestation);
        Open();

        titleText.text = Language.Get(WorkPeopleTitleLocale);
        desText.text = Language.Get(WorkPeopleTextLocale);
        peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.People);
        houseImage.sprite = houseSprite[1];
    }

    public void InitMax()
    {
        ShopWindow.Show(EntityCategory.House);
        Open();

        titleText.text = Language.Get(MaxPeopleTitleLocale);
        desText.text = Language.Get(MaxPeopleTextLocale);
        peopleImage.sprite = ShopWindow.GetPriceSprite(SpritesEnum.MaxPeople);
        houseImage.sprite = houseSprite[0];
    }

    public void Show(bool max)
    {
        // The shop is closed first so that the wait below does not stall on it before it is
        // reopened with the right category.
        WindowBase.Close<ShopWindow>();

        if (max) UIMainInterface.MainInterface.WaitCloseWindows(InitMax, 0.5f);
        else UIMainInterface.MainInterface.WaitCloseWindows(InitWork, 0.5f);
    }

    public override void OnOpen()
    {
        // Listeners are added here and removed in OnClose, so opening the window again does not
        // stack extra Close calls.
        okButton.onClick.AddListener(() => Close(false));
        closeButton.onClick.AddListener(() => Close(false));
        base.OnOpen();
    }

    public override void OnClose()
    {
        okButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        base.OnClose();
    }

}
