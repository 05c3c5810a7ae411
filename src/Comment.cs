/*
 * Holds one multi-line text note on a GameObject, edited in the inspector.
 */
using UnityEngine;

public class Comment : MonoBehaviour
{
    [TextArea(5, 20)]
    public string comment;
}
