/*
 * A data asset holding the FMOD event references for one boss's spell-charge loop, its charge and
 * unleash animation boundaries, and its intro.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// This menuName adds the asset to the creation menu under the Sound data group.
/// </summary>
[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/BOSS W2")]
public class W2BossSoundData : ScriptableObject
{
    public EventReference spellChargeLoop;
    public EventReference spellChargeAnimStart;
    public EventReference spellChargeAnimEnd;
    public EventReference spellUnleashAnimStart;
    public EventReference spellUnleashAnimEnd;
    public EventReference introAnimStart;
}
