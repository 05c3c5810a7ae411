/*
 * Inspector-assigned asset with one FMOD ambience event per game area: three worlds, hell, altar,
 * hub, main menu and credits. Each field keeps its default value until it is set on the asset.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Global Sounds")]
public class GlobalSoundsData : ScriptableObject {
    public EventReference globalAmbienceWorld1 = default;
    public EventReference globalAmbienceWorld2 = default;
    public EventReference globalAmbienceWorld3 = default;
    public EventReference globalAmbienceHell = default;
    public EventReference globalAmbienceAltar = default;
    public EventReference globalAmbienceHub = default;
    public EventReference globalAmbienceMainMenu = default;
    public EventReference globalAmbienceCredits = default;
}
