using WelriNia.InputControl;
using Renrovio.CoolUtils;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class RumbleManager : MonoBehaviour
{
    public bool editState;

    public float currentRumbleLeft;
    public float currentRumbleRight;

    [Serializable]
    public class Pattern
    {
        public AnimationCurve leftRumble;
        public AnimationCurve rightRumble;

        public float totalDuration;
        public float currentDuration;
    }
    /// <summary>
    /// This list holds active patterns. Triggers add their own instance, so duplicates share one
    /// timer.
    /// </summary>
    public List<Pattern> patterns;



    public static RumbleManager instance
    {
        get
        {
            return _instance ?? (_instance = FindObjectOfType<RumbleManager>());
        }
    }
    static RumbleManager _instance;
    /// <summary>
    /// A duplicate is destroyed, but it still runs the reparent and DontDestroyOnLoad lines below.
    /// </summary>
    public void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        if (_instance != this)
        {
            Destroy(gameObject);
        }

        transform.parent = null;
        DontDestroyOnLoad(this);
    }

    public void OnDisable()
    {
        KillRumble();
    }


    /// <summary>
    /// Motors are zeroed every frame after the timers advance, so no rumble outlasts a frame.
    /// </summary>
    public void Update()
    {
        UpdatePatterns();
        KillRumble();
    }


    public void UpdatePatterns()
    {
        patterns.ForEach((p) =>
        {
            p.currentDuration += UnityEngine.Time.deltaTime;
        });
        // A pattern is removed once elapsed time passes its total. For example, with a total of
        // 0.5 it is dropped on the first frame that pushes the elapsed time above 0.5.
        patterns.RemoveAll((p) => p.currentDuration > p.totalDuration);
    }

    /// <summary>
    /// Rumble is allowed only with at least one pattern and the gamepad control scheme.
    /// </summary>
    public bool CanRumble()
    {
        if (patterns.IsEmpty())
        {
            return false;
        }

        if (Managers.INPUT.controlScheme != InputManager.ControlScheme.Gamepad)
        {
            return false;
        }

        return true;
    }


    public void UpdateRumble()
    {

    }

    public void KillRumble()
    {
       Gamepad.current?.SetMotorSpeeds(0f, 0f);
    }



}
