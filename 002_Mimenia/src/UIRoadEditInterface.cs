/*
 * Confirm/cancel panel for road editing that also shows the price. Init replaces each button's
 * listeners with the given action, and UpdateText writes the price.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIRoadEditInterface : WindowBase
{
  public static UIRoadEditInterface Instance;
  public Button CancelButton;
  public Button ConfirmButton;
  public Text PaymentText;

  protected override void Awake()
  {
    UIRoadEditInterface.Instance = this;
    base.Awake();
  }

  public void Init(UnityEngine.Events.UnityAction onConfirm, UnityEngine.Events.UnityAction onCancel)
  {
    // Replaces rather than adds, so repeated Init calls leave one action per button.
    this.ConfirmButton.onClick.RemoveAllListeners();
    this.ConfirmButton.onClick.AddListener(onConfirm);
    this.CancelButton.onClick.RemoveAllListeners();
    this.CancelButton.onClick.AddListener(onCancel);
  }

  public override void OnOpen()
  {
    UIRoadEditInterface.Instance.gameObject.SetActive(true);
    // The map's taps reach the editor through the clear back under its panel.
    WindowBackground.ShowTransparent(this);
  }

  public void UpdateText(int payment)
  {
    this.PaymentText.text = payment.ToString();
  }
}
