using UnityEngine;

// Allows this script to run in the editor
[ExecuteInEditMode]
public class TempObject : MonoBehaviour
{
    /// <summary>
    /// Runs in edit mode too. It removes only this component, not its GameObject, when there is no
    /// parent.
    /// </summary>
    void OnEnable()
    {
        if (transform.parent == null)
        {
            DestroyImmediate(this);
        }
    }
}
