/*
 * Draws the attached UnitPath's gizmos while its object is selected.
 */
using UnityEngine;

public class UnitPathMono : MonoBehaviour
{
    public UnitPath Path = new UnitPath();

    private void OnDrawGizmosSelected()
    {
        this.Path.DrawGizmos();
    }
}
