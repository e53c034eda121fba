/*
 * A toggle whose checked state is simply whether checkImage is enabled; each pointer click flips
 * that state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CheckBoxButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private Image checkImage;
    public bool Active
    {
        get
        {
            return checkImage.enabled;
        }
        set
        {
            checkImage.enabled = value;
        }
    }
    public void OnPointerClick(PointerEventData data)
    {
        Active = !Active;
    }
}
