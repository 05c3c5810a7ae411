/*
 * Data asset for one world's look; Activate pushes its ambient colors, directional light, fog,
 * shader globals and post-processing profile into the running scene and swaps the board's water
 * object.
 */
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/World Data", fileName = "World Data")]
public class WorldData : ScriptableObject
{
  [ColorUsage(true, true)]public Color sky;
  [ColorUsage(true, true)]public Color equator;
  [ColorUsage(true, true)]public Color ground;
  public Color directional;
  public float intensity;
  public bool enableFog;
  public Color fogColor;
  public int fogStart;
  public int fogEnd;
  public float isNight;
  public Color fogEnvColor;
  public float windEnvIntensity;
  public UnityEngine.Rendering.VolumeProfile postProcessingPrefab;
  public GameObject waterPrefab;

  public void Activate() {
    RenderSettings.ambientSkyColor = sky;
    RenderSettings.ambientEquatorColor = equator;
    RenderSettings.ambientGroundColor = ground;
    Managers.CAM.directionalLight.color = directional;
    Managers.CAM.directionalLight.intensity = intensity;
    RenderSettings.fog = enableFog;
    RenderSettings.fogColor = fogColor;
    RenderSettings.fogStartDistance = fogStart;
    RenderSettings.fogEndDistance = fogEnd;
    // These globals reach every material whose shader reads these property names.
    Shader.SetGlobalFloat("_isNight", isNight);
    Shader.SetGlobalColor("_fogEnvColor", fogEnvColor);
    Shader.SetGlobalFloat("_windEnvIntensity", windEnvIntensity);
    
    Managers.CAM.standardVolume.profile = postProcessingPrefab;

    // water
    DestroyImmediate(Managers.B.water);
    // The previous water is destroyed immediately rather than at end of frame, then the new
    // instance is parented under the board's essentials holder.
    Managers.B.water = Instantiate(waterPrefab, Managers.B.boardEssentialsHolder);
  }
}
