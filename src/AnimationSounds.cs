/*
 * Relays up to ten numbered sound triggers from parameterless public methods (for example,
 * animation events or UnityEvents that call methods by name) to matching UnityEvent2 slots set in
 * the inspector. Each SFXn() method invokes its own event first and then, if debug mode is on,
 * logs its number along with the game object that fired it.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimationSounds : MonoBehaviour
{
    /// <summary>
    /// Every slot starts null, and its SFXn() method calls Invoke with no null check, so a slot
    /// must be assigned before its method is called.
    /// </summary>
    public UnityEvent2 SFX1_Event = null;
    public UnityEvent2 SFX2_Event = null;
    public UnityEvent2 SFX3_Event = null;
    public UnityEvent2 SFX4_Event = null;
    public UnityEvent2 SFX5_Event = null;
    public UnityEvent2 SFX6_Event = null;
    public UnityEvent2 SFX7_Event = null;
    public UnityEvent2 SFX8_Event = null;
    public UnityEvent2 SFX9_Event = null;
    public UnityEvent2 SFX10_Event = null;

    /// <summary>
    /// This flag is static, so it covers every AnimationSounds instance at once. Nothing in this
    /// class changes it, so the logs stay off unless it is set elsewhere.
    /// </summary>
    static bool debug_triggers_mode = false;

    public void SFX1()
    {
        SFX1_Event.Invoke();

        if (debug_triggers_mode)
        {
            // The log includes the game object so that a trigger can be traced back to the object
            // that fired it.
            Debug.Log("SFX1 - " + gameObject);
        }
    }

    public void SFX2()
    {
        SFX2_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX2 - " + gameObject);
        }
    }

    public void SFX3()
    {
        SFX3_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX3 - " + gameObject);
        }
    }

    public void SFX4()
    {
        SFX4_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX4 - " + gameObject);
        }
    }

    public void SFX5()
    {
        SFX5_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX5 - " + gameObject);
        }
    }

    public void SFX6()
    {
        SFX6_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX6 - " + gameObject);
        }
    }

    public void SFX7()
    {
        SFX7_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX7 - " + gameObject);
        }
    }

    public void SFX8()
    {
        SFX8_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX8 - " + gameObject);
        }
    }

    public void SFX9()
    {
        SFX9_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX9 - " + gameObject);
        }
    }

    public void SFX10()
    {
        SFX10_Event.Invoke();

        if (debug_triggers_mode)
        {
            Debug.Log("SFX10 - " + gameObject);
        }
    }
}
