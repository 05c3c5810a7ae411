/*
 * A named set of scene objects with a difficulty rating. Activating one disables the elements of
 * every variant in Managers.B.variants and then enables its own.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Renrovio;
using Renrovio.CoolUtils;
using Sirenix.Serialization;
using Steamworks;
using UnityEngine;

[Serializable]
public class Variant {
    [Delayed]
    public string name;
    public int difficulty;
    public List<VariantElement> elements;

    public bool isEliteVariant;

    public LifetimeQuest unlockCondition;
    public int onlyAtOrAfterCalamityLevel;

    public Variant(string name, int difficulty, List<VariantElement> elements = null) {
        this.name = name;
        this.difficulty = difficulty;
        this.elements = elements ?? new List<VariantElement>();
    }

    public void Activate() {
        Managers.B.variants.ForEach(v => v.SetElementsActive(false));
        SetElementsActive(true);
    }

    public void SetElementsActive(bool active) {
        elements.ForEach(e => {
            // Null elements are skipped.
            e?.gameObject.SetActive(active);
        });
    }

    public void OnDifficultyChanged() {
        elements.ForEach(e => e.ResetDifficulty());
    }

    public static Color DifficultyColor(int i) {
        // Maps difficulty to a color at fixed saturation and brightness, so only the hue changes
        // with difficulty.
        return Color.HSVToRGB(DifficultyHue(i), .75f, 1);
    }
    
    public static float DifficultyHue(int i) {
        // The hue runs from .33 at difficulty 0 down to 0 at 10, so difficulty 5 gives .165;
        // difficulties above 10 give negative values before Frac.
        return MathUtils.RemapUnclamped(i, 0, 10, .33f, 0).Frac();
    }

}
