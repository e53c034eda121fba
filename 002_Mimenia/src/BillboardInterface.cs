/*
 * City rename window: OK passes the typed text to the city billboard, closes the window and
 * records a rename statistic, while the close button only closes. Listeners are added in OnOpen
 * and all removed in OnClose, so reopening does not stack handlers.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class BillboardInterface : WindowBase
{
    [SerializeField]
    Button closeButton;
    [SerializeField]
    Button okButton;
    [SerializeField]
    InputField inputField;

    public BillboardInterface() { }

    void RenameCity()
    {
        string cityName = inputField.text;
        CityBillboard.Instance.SetCityName(cityName);
        Close(false);
        Mimenia.SDK.Plugins.Statistics.CityRenamed();
    }

    public override void OnOpen()
    {
        closeButton.onClick.AddListener(delegate { this.Close(false); });
        okButton.onClick.AddListener(RenameCity);

        base.OnOpen();
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        okButton.onClick.RemoveAllListeners();

        base.OnClose();
    }

    /// <summary>
    /// Fetches the window from GUIManager; opening it runs OnOpen.
    /// </summary>
    internal static void Show()
    {
        var instance = GUIManager.Instance.GetWindow<BillboardInterface>();
        instance.Open();
    }
}
