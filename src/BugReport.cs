/*
 * Holds free-text notes on a bug, edited as multi-line inspector fields.
 */
using UnityEngine;

public class BugReport : MonoBehaviour
{
    public string createdBy;
    
    [TextArea(5, 20)]
    public string howToRepro;
    
    [TextArea(5, 20)]
    public string whatShouldHappen;
    
    [TextArea(5, 20)]
    public string whatActuallyHappens;
    
    [TextArea(5, 20)]
    public string comment;
}
