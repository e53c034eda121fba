/*
 * Shows the border object only while at least one dependency zone's object is active, that is,
 * while that zone is clickable. It re-checks on every OnUnlocked of each dependency and
 * unsubscribes in OnDestroy.
 */
using UnityEngine;

[SelectionBase]
public class AreaBorder : MonoBehaviour
{
    public Area[] Dependencies = new Area[0];

    private void Awake()
    {
        if (Dependencies != null)
        {
            for (var i = Dependencies.Length - 1; i >= 0; i--)
            {
                if (Dependencies[i] != null) Dependencies[i].OnUnlocked += Check;
            }
        }
    }

    private void OnDestroy()
    {
        if (Dependencies != null)
        {
            for (var i = Dependencies.Length - 1; i >= 0; i--)
            {
                if (Dependencies[i] != null) Dependencies[i].OnUnlocked -= Check;
            }
        }
    }

    private void Check(bool _b)
    {
        Check();
    }

    private void Check()
    {
        var enabled = false;

        for (var i = Dependencies.Length - 1; i >= 0; i--)
        {
            // Area activates its object before raising OnUnlocked, so this check sees the new
            // state.
            if (Dependencies[i] != null && Dependencies[i].gameObject.activeSelf)
            {
                enabled = true;
                break;
            }
        }

        gameObject.SetActive(enabled);
    }
}
