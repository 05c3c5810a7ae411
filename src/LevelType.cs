/*
 * Asset holding a list of level names, which Room picks by weight.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Levels/Level Type", fileName = "New Level Type")]
public class LevelType : ScriptableObject
{
    public List<string> levels;
}
