/*
 * Fills a tooltip's title and description text from a serializable Content entry, the unit that
 * TooltipTrigger collects.
 */
using System;
using TMPro;
using UnityEngine;

public class Tooltip : MonoBehaviour
{
    public TMP_Text title;
    public TMP_Text description;

    public void Init(Content content)
    {
        title.text = content.title;
        description.text = content.description;
    }
    
    [Serializable]
    public class Content
    {
        public string title;
        [Multiline]
        public string description;
    }
}
