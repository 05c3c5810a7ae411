/*
 * Shows the version label and adds a not-for-public-use line unless build data reports a Full or
 * Demo content context.
 */
using TMPro;
using UnityEngine;

public class BuildNumber : MonoBehaviour
{
    public TMP_Text text;

    public void Start()
    {
        bool isDev = Managers.S?.buildData?.contentContext == BuildData.ContentContext.Full || Managers.S?.buildData?.contentContext == BuildData.ContentContext.Demo;

        text.text = "Day of the Shell v" + Application.version + "\n" + (isDev ? "" : "NOT FOR PUBLIC USE");
    }
}
