/*
 * Logs the object's name on every disable, and on every enable except the first.
 */
using UnityEngine;

public class EnableDebugger : MonoBehaviour
{
    bool isFirstCall = true;
    void OnEnable()
    {
        if (isFirstCall)
        {
            isFirstCall = false;
            return;
        }

        Debug.Log("Enabled: " + name);
    }

    void OnDisable()
    {
        Debug.Log("Disabled: " + name);
    }
}
