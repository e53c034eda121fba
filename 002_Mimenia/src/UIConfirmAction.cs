/*
 * Reusable yes/no dialog. Init sets the question from a Language tag and rewires both buttons:
 * each first closes the window, then runs the caller's action. Open and close show or hide the
 * singleton's object.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UIConfirmAction : WindowBase
{
  public static UIConfirmAction Instance;
  public Button CancelButton;
  public Button ConfirmButton;
  public Text Question;

  protected override void Awake()
  {
    UIConfirmAction.Instance = this;
    base.Awake();
  }

  public void Init(UnityEngine.Events.UnityAction onConfirm, UnityEngine.Events.UnityAction onCancel = null, string questionTag = "")
  {
    this.Question.text = Language.Get(questionTag);
    // Earlier listeners are removed so a previous caller's actions do not fire again.
    this.ConfirmButton.onClick.RemoveAllListeners();
    this.ConfirmButton.onClick.AddListener((UnityEngine.Events.UnityAction) (() => this.Close(false)));
    this.ConfirmButton.onClick.AddListener(onConfirm);
    this.CancelButton.onClick.RemoveAllListeners();
    this.CancelButton.onClick.AddListener((UnityEngine.Events.UnityAction) (() => this.Close(false)));
    this.CancelButton.onClick.AddListener(onCancel);
  }

  public override void OnOpen()
  {
    UIConfirmAction.Instance.gameObject.SetActive(true);
  }

  public override void OnClose()
  {
    UIConfirmAction.Instance.gameObject.SetActive(false);
  }
}
