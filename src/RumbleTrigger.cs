using WelriNia.InputControl;
using Renrovio.CoolUtils;
using SRXD;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RumbleTrigger : MonoBehaviour
{


    public RumbleManager.Pattern pattern;


    /// <summary>
    /// An inactive trigger neither starts nor stops rumble.
    /// </summary>
    public void StartRumble()
    {
   
        if (!gameObject.activeInHierarchy) {
            return;
        }

        // The timer is reset so that re-adding the same pattern restarts it from zero.
        pattern.currentDuration = 0;
        Managers.RUMBLE.patterns.Add(pattern);
    }

    public void KillRumble()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Managers.RUMBLE.patterns.Remove(pattern);
    }
}
