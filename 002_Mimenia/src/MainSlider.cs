/*
 * A horizontal fill bar that resizes Image to a fraction of its starting width, for example width
 * 200 and value 0.25 give 50.
 */
using UnityEngine;

public class MainSlider : MonoBehaviour 
{

    public RectTransform Image;
    
    private bool isInitialized;
    private float width;
    private float height;
    private float fillAmount;

	void Start () 
    {
        width = Image.rect.width;
        height = Image.rect.height;

        isInitialized = true;

        // A value set before Start is stored clamped and applied here, once the full size is
        // known.
        value = fillAmount;
	}


    public float value
    {
        set
        {
            // Input outside 0..1 is clamped, so 1.5 fills the bar and -1 empties it.
            fillAmount = Mathf.Clamp01(value);
            if (!isInitialized) return;
            Image.sizeDelta = new Vector2(width*fillAmount, height);
        }
    }
}
