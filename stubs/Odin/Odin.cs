// Stand-in for Odin Inspector (Sirenix.OdinInspector, Sirenix.Serialization, Sirenix.Utilities): the inspector
// attributes do nothing; SerializedMonoBehaviour / SerializedScriptableObject are plain bases; LinqExtensions.ForEach.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public enum ButtonSizes { Small = 0 }

    /// <summary>
    /// A plain MonoBehaviour, so only Unity's own serialization applies: dictionaries, interface
    /// fields and [OdinSerialize] fields that Odin would save are not kept.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour { }
    public class SerializedScriptableObject : ScriptableObject { }

    public class ShowIfAttribute : Attribute
    {
        public ShowIfAttribute(string condition, bool animate = true) { }
        public ShowIfAttribute(string condition, object optionalValue, bool animate = true) { }
    }

    public class HideIfAttribute : Attribute
    {
        public HideIfAttribute(string condition, bool animate = true) { }
    }

    public class FoldoutGroupAttribute : Attribute
    {
        public FoldoutGroupAttribute(string groupName, float order = 0f) { }
        public FoldoutGroupAttribute(string groupName, bool expanded, float order = 0f) { }
    }

    public class BoxGroupAttribute : Attribute
    {
        public BoxGroupAttribute(string group = "_DefaultBoxGroup", bool showLabel = true, bool centerLabel = false, float order = 0f) { }
    }

    public class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string group, string tab, bool useFixedHeight = false, float order = 0f) { }
    }

    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute() { }
        public ButtonAttribute(string name) { }
        public ButtonAttribute(string name, ButtonSizes buttonSize) { }
    }

    public class ButtonGroupAttribute : Attribute
    {
        public ButtonGroupAttribute(string group = "_DefaultGroup", float order = 0f) { }
    }

    public class HorizontalGroupAttribute : Attribute
    {
        public HorizontalGroupAttribute(string group, float width = 0f, int marginLeft = 0, int marginRight = 0, float order = 0f) { }
    }

    public class ListDrawerSettingsAttribute : Attribute
    {
        public bool Expanded;
    }

    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title, string subtitle = null, TitleAlignments titleAlignment = TitleAlignments.Left, bool horizontalLine = true, bool bold = true) { }
    }

    public enum TitleAlignments { Left }

    public class GUIColorAttribute : Attribute
    {
        public GUIColorAttribute(string getColor) { }
    }

    public class ColorPaletteAttribute : Attribute
    {
        public ColorPaletteAttribute() { }
    }

    public class TypeRegistryItemAttribute : Attribute
    {
        public TypeRegistryItemAttribute(string name = null, string categoryPath = null) { }
    }

    public class RequiredAttribute : Attribute { }
    public class ChildGameObjectsOnlyAttribute : Attribute { }
    public class AssetsOnlyAttribute : Attribute { }
    public class ReadOnlyAttribute : Attribute { }
    public class ShowInInspectorAttribute : Attribute { }
}

namespace Sirenix.Serialization
{
    public class OdinSerializeAttribute : Attribute { }
}

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source) action(item);
            return source;
        }
    }
}
