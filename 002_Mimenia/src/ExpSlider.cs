/*
 * Drives a filled Image as a progress bar; any value is clamped into 0..1, so 1.3 stores 1 and
 * -0.2 stores 0.
 */
using UnityEngine.UI;
using UnityEngine;

public class ExpSlider : MonoBehaviour
{

    public Image fillImage;
    private float fillAmount;
    public float value
    {
        get
        {
            return fillAmount;
        }
        set
        {
            fillAmount = value <= 0f ? 0f : value > 1f ? 1f : value;
            fillImage.fillAmount = fillAmount;
        }
    }
}
