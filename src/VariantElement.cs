/*
 * Links a scene object to a variant by name and supplies helpers for an inspector drop-down, name
 * checks and difficulty colors. Each lookup searches Managers.B.variants for an exact name match
 * and takes the first one.
 */
using System.Collections.Generic;
using System.Linq;
using Renrovio;
using UnityEngine;

public class VariantElement : MonoBehaviour {
    public string variantName = "Select";
    public int variantDifficulty;
    public string newVariantName;
    public int newVariantDifficulty = 1;
    
    [HideInInspector]
    public bool createMode;
    [HideInInspector]
    public string oldVariantName;

    public const string defaultName = "Select";
    public const string defaultNewName = "Default";
    public const string selectPrompt = "[Create new variant...]";

    public void ResetDifficulty() {
        // Copies the linked variant's difficulty, or 0 when no variant has this name.
        variantDifficulty = GetVariant()?.difficulty ?? 0;
    }

    public Variant GetVariant() {
        return GetVariant(variantName);
    }

    public Variant GetVariant(string s) {
        return Managers.B.variants.FirstOrDefault(v => v.name == s);
    }

    public Color GetColor(int i) {
        return Variant.DifficultyColor(i);
    }

    public bool NewVariantNameNotEmpty() {
        return !string.IsNullOrEmpty(newVariantName);
    }

    public bool VariantExists() {
        return GetVariant() != null;
    }

    public bool NewVariantAlreadyExists() {
        return Managers.B.variants.Any(v => v.name == newVariantName);
    }

    public List<string> VariantsDropDown() {
        // The prompt entry always comes first, so variant names start at index 1.
        return Managers.B.variants.Select(v => v.name).Prepend(selectPrompt).ToList();
    }

    private bool VariantNameValidator(string s, ref string errorMessage) {
        // s is compared only with the placeholder name, while the existence check uses
        // variantName; true only when a selected variant exists.
        if (s == defaultName) errorMessage = "No variant selected";
        else if (!VariantExists()) errorMessage = $"Variant \"{variantName}\" doesn't exist anymore";
        else return true;
        return false;
    }

    private bool NewVariantNameValidator(string s, ref string errorMessage) {
        // Rejects empty names and names already used by a variant, with the duplicate check
        // reading newVariantName.
        if (string.IsNullOrEmpty(s)) errorMessage = "Variant name can't be empty";
        else if (NewVariantAlreadyExists()) errorMessage = $"Variant \"{newVariantName}\" already exists";
        else return true;
        return false;
    }
}
