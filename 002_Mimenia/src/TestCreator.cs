/*
 * Once enabled, adds and then removes basic currency on the current player in a loop of amounts
 * 100, 200 and 300, pausing one second after each call, so every remove restores the balance. Each
 * pair passes a different third argument: this object, null, then the experience slider's object.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class TestCreator : MonoBehaviour
{
    private void OnEnable()
    {
        // Every enable starts another endless loop, and Unity stops it when the GameObject is
        // deactivated but not when this component is disabled.
        StartCoroutine(creator());
    }

    private IEnumerator creator()
    {
        // Delays the first item call by one frame.
        yield return null;
        while (true) {
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 100, gameObject, StatisticTag.Test);
            yield return new WaitForSeconds(1);
            Player.Current.Items.RemoveItem(ItemDatabase.instance.basicCurrencyId, 100, gameObject, StatisticTag.Test);
            yield return new WaitForSeconds(1);
            // Same add/remove pair, with null as the third argument.
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 200, null, StatisticTag.Test);
            yield return new WaitForSeconds(1);
            Player.Current.Items.RemoveItem(ItemDatabase.instance.basicCurrencyId, 200, null, StatisticTag.Test);
            yield return new WaitForSeconds(1);
            Player.Current.Items.AddItem(ItemDatabase.instance.basicCurrencyId, 300, UIMainInterface.MainInterface.expSlider.gameObject,
                StatisticTag.Test);
            yield return new WaitForSeconds(1);
            Player.Current.Items.RemoveItem(ItemDatabase.instance.basicCurrencyId, 300, UIMainInterface.MainInterface.expSlider.gameObject,
                StatisticTag.Test);
            yield return new WaitForSeconds(1);
        }
    }
}
