/*
 * Declares an empty MonoBehaviour with an explicit parameterless constructor.
 */
using UnityEngine;

public class MonoCleaner : MonoBehaviour
{
    public MonoCleaner() { }
}
