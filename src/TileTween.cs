/*
 * Moves one float from its current reading toward a target over time, through getter and setter
 * delegates and an easing function. Each instance adds itself to the given tile's tweens list, and
 * Update has to be called each frame to advance it. Finish fires the end callback and then clears
 * it, so the callback runs only once.
 */
using System;
using UnityEngine;
using Renrovio;
using Renrovio.CoolUtils;
using Renrovio.CoolerTween;
using Renrovio.CoolerTween.Utils;
using UnityEngine.Events;

public class TileTween {
    public Func<float> getValue;
    public Action<float> setValue;
    public bool playing;
    public float targetValue, duration, startValue;
    [Range(0, 1)]
    public float linearValue;
    public UnityEvent OnEnd = new UnityEvent();
    public Func<float, float> evaluate;

    public TileTween(Func<float> getValue, Action<float> setValue, Tile t) {
        this.getValue = getValue;
        this.setValue = setValue;
        t.tweens.Add(this);
    }

    public void Start(float newTargetValue, float newDuration, Style newStyle = Style.linear, Action newOnEnd = null) {
        Start(newTargetValue, newDuration, f => newStyle.Evaluate(f), newOnEnd);
    }

    public void Start(float newTargetValue, float newDuration, Func<float, float> newEvaluate, Action newOnEnd = null) {
        if (!playing) {
            // An idle tween already about at the target returns early and keeps its old state; a
            // running tween is finished first, so its callback fires before the new one is
            // installed.
            if (newTargetValue.IsAbout(getValue())) return;
        }
        Finish();
        targetValue = newTargetValue;
        duration = newDuration;
        evaluate = newEvaluate;
        OnEnd.RemoveAllListeners();
        OnEnd.AddListener((newOnEnd ?? (() => { })).Invoke);
        // The start value is read after Finish, so retargeting midway carries on from wherever the
        // value currently is.
        startValue = getValue();
        linearValue = 0;
        playing = true;
    }

    public void Update() {
        if (!playing) return;
        float lastLinearValue = linearValue;
        // Progress grows by deltaTime over duration and is capped at 1, and the 0.001 floor avoids
        // dividing by zero; with duration 0.5, a 0.1 s frame adds 0.2.
        linearValue = (linearValue + Time.deltaTime / duration.AtLeast(.001f)).AtMost(1);
        // Finish runs before the final setValue, so on the last frame OnEnd fires first and the
        // target value is written afterwards.
        if (linearValue.IsAbout(1) && lastLinearValue < 1) Finish();
        setValue(evaluate(linearValue).LerpUnclamped(startValue, targetValue));
    }

    public void Finish() {
        if (OnEnd != null) {
            OnEnd.Invoke();
            OnEnd.RemoveAllListeners();
        }
        playing = false;
    }
}
