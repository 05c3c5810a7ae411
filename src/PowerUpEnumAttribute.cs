/*
 * Empty marker attribute; its uses are compiled in only when UNITY_EDITOR is defined.
 */
using System;
using System.Diagnostics;

[AttributeUsage(
    AttributeTargets.All,
    AllowMultiple = false, Inherited = true)]
[Conditional(conditionString: "UNITY_EDITOR")]
public class PowerUpEnumAttribute : Attribute
{
}
