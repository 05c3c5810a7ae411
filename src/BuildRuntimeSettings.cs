/*
 * Holds the BuildData used while running in the editor and the BuildData of the current build, so
 * other code can pick the configuration that applies.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RuntimeSettings", order = -100, menuName = "Day of the Shell/ConfigData/BuildRuntimeSettings")]
public class BuildRuntimeSettings : ScriptableObject
{
    public BuildData defaultEditorData; // used while in editor
    public BuildData currentBuildData; // data of current build

    private void ApplyBuildConfig()
    {
        bool hasEnoughContext = currentBuildData;
    }

    public void ApplyDefines(BuildData config)
    {
    }
}
