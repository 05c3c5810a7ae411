/*
 * Creatable sound asset for a level type; it declares no fields, so its instances carry no data.
 */
using FMODUnity;
using UnityEngine;

[CreateAssetMenu(order = -100, menuName = "Day of the Shell/Data/Sound/Level Type")]
public class LevelTypeSoundData : ScriptableObject {

}
