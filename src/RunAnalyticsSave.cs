/*
 * Serializable per-run analytics: lists of level names, session-ending level names and power
 * names, each empty when created.
 */
using System.Collections.Generic;

[System.Serializable]
public class RunAnalyticsSave
{
    public List<string> levels = new List<string>();
    public List<string> sessionEndingLevels = new List<string>();
    public List<string> powers = new List<string>();
}
