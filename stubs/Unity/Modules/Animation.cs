// Stand-in for Unity's Animator, RuntimeAnimatorController, AnimatorOverrideController and
// AnimationEvent (engine not rebuilt). No clips are played: the Animator keeps its parameters, and
// the events that a controller lists for a trigger or state name are sent, as the clip would send
// them, to the Animator's GameObject `time` seconds (scaled by speed) later, never in the same frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public bool defaultBool;
    }

    public class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        // Filled by the host: per trigger or state name, the events that its clip sends.
        public Dictionary<string, List<AnimationEvent>> events = new Dictionary<string, List<AnimationEvent>>();

        internal List<AnimationEvent> EventsFor(string name) =>
            events != null && events.TryGetValue(name, out var list) ? list
            : (this as AnimatorOverrideController)?.runtimeAnimatorController?.EventsFor(name);
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public class Animator : Behaviour
    {
        [NonSerialized] Dictionary<string, AnimatorControllerParameter> ps;
        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters => ps == null ? new AnimatorControllerParameter[0] : ps.Values.ToArray();

        /// <summary>
        /// A name becomes a parameter of the type of its first call, while Unity knows only the
        /// controller's parameters and warns on any other name.
        /// </summary>
        AnimatorControllerParameter P(string name, AnimatorControllerParameterType type)
        {
            ps ??= new Dictionary<string, AnimatorControllerParameter>();
            if (!ps.TryGetValue(name, out var p)) ps[name] = p = new AnimatorControllerParameter { name = name, type = type };
            return p;
        }

        public void SetTrigger(string name)
        {
            // Values are kept in the default fields, and a trigger stays set until ResetTrigger,
            // while Unity leaves those fields at the controller's defaults.
            P(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
            AnimationEvents.Schedule(this, name);
        }

        public void ResetTrigger(string name) => P(name, AnimatorControllerParameterType.Trigger).defaultBool = false;
        public void SetBool(string name, bool value) => P(name, AnimatorControllerParameterType.Bool).defaultBool = value;
        public void SetFloat(string name, float value) => P(name, AnimatorControllerParameterType.Float).defaultFloat = value;
        public float GetFloat(string name) => ps != null && ps.TryGetValue(name, out var p) ? p.defaultFloat : 0f;
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => AnimationEvents.Schedule(this, stateName);
    }

    static class AnimationEvents
    {
        class Pending { public Animator animator; public AnimationEvent ev; public float elapsed; public int frame; }

        static readonly List<Pending> pending = new List<Pending>();

        static AnimationEvents()
        {
            EngineHost.onUpdate += Tick;
            EngineHost.onReset += pending.Clear;
        }

        public static void Schedule(Animator animator, string name)
        {
            var list = animator.runtimeAnimatorController?.EventsFor(name);
            if (list == null) return;
            foreach (var ev in list) pending.Add(new Pending { animator = animator, ev = ev, frame = Time.frameCount });
        }

        static void Tick()
        {
            foreach (var p in pending.ToList())
            {
                if (p.animator == null || !p.animator.isActiveAndEnabled) { pending.Remove(p); continue; }
                p.elapsed += Time.deltaTime * p.animator.speed;
                if (p.elapsed < p.ev.time || Time.frameCount <= p.frame) continue;
                pending.Remove(p);
                Send(p.animator.gameObject, p.ev);
            }
        }

        // Unity passes the parameter that the receiving method takes; a method without one ignores it.
        static void Send(GameObject go, AnimationEvent ev)
        {
            // The first non-default of object, string, float and int is sent whatever the method
            // takes, else the empty string, while Unity would pass 0 to a method taking float or
            // int.
            object arg = ev.objectReferenceParameter != null ? ev.objectReferenceParameter
                : !string.IsNullOrEmpty(ev.stringParameter) ? ev.stringParameter
                : ev.floatParameter != 0 ? ev.floatParameter
                : ev.intParameter != 0 ? ev.intParameter
                : (object)ev.stringParameter ?? "";
            go.SendMessage(ev.functionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
