/*
 * Holds a named color palette as an asset created from the editor menu.
 */
using UnityEngine;
using static Renrovio.CoolUtils.MathUtils;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Feedback Data", fileName = "Feedback Data")]
public class FeedbackData : ScriptableObject
{
    public Color red;
    public Color purple;
    public Color white;
    public Color green;
    public Color yellow;
    public Color blue;
    public Color black;
}
