/*
 * Holds the two text fields of the stat tooltip; SetContent overwrites both, as StatIcon does on
 * each hover.
 */
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

public class StatInfoTooltip : MonoBehaviour
{
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public TMP_Text title;
    [FoldoutGroup("References"), Required, ChildGameObjectsOnly]
    public TMP_Text description;

    public void SetContent(string title, string description)
    {
        this.title.text = title;
        this.description.text = description;
    }
}
