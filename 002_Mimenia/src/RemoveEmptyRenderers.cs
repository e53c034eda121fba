/*
 * When the component is reset in the editor, destroys each SpriteRenderer on this object or its
 * children, inactive ones included, that has no sprite.
 */
using UnityEngine;

public class RemoveEmptyRenderers : MonoBehaviour {
    private void Reset()
    {
        var spriteRenderers = this.GetComponentsInChildren<SpriteRenderer>(true);

        foreach (var renderer in spriteRenderers)
        {
            if (renderer.sprite == null)
            {
                Debug.Log("Removing empty renderer " + renderer);
                DestroyImmediate(renderer);
            }
        }
    }
}
