/*
 * An empty marker component with no behaviour of its own.
 */
using UnityEngine;

public class BubbleNode : MonoBehaviour {}
