/*
 * Holds a unit's list of renderers as a public field for other code to use.
 */
using System.Collections.Generic;
using Renrovio.CoolerTween;
using UnityEngine;

public class UnitFeedback : MonoBehaviour
{
    public List<Renderer> renderers;
}
