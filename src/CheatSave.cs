/*
 * Serializable set of cheat switches plus a game-speed value; isInitialized starts true, and
 * ES3NonSerializable keeps editCheats out of Easy Save data.
 */
using UnityEngine;

[System.Serializable]
public class CheatSave
{
    [HideInInspector]
    public bool isInitialized = true;
    [ES3NonSerializable]
    public bool editCheats;
    public bool enemiesDontPlay;
    public bool heroCantDrown;
    public float gameSpeed;
    public bool videoControlsEnabled;
    public bool dealOneDamage;
    public bool dodgeEverything;
    public bool moveEverywhere;
    public bool oneShotEveryone;
}
