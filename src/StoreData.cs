/*
 * Configuration asset that records which storefront the build targets, along with each store's
 * settings. The context enum picks the store, while the nested serializable classes group one
 * store's app name, id and wishlist path, and another's sandbox, deployment and client credential
 * fields, for editing in the inspector.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Day of the Shell/ConfigData/Store Data", fileName = "Store Data")]
public class StoreData : ScriptableObject
{
    /// <summary>
    /// Not serialized, so it is never written to the asset and returns to false on reload.
    /// </summary>
    [NonSerialized]
    public bool edit = false;

    public StoreContext context;
    public Steam steam;
    public EGS egs;

    public enum StoreContext
    {
        Standalone,
        Steam,
        EGS,
        Xbox,
        PS,
        Switch,
        GOG
    }

    [Serializable]
    public class Steam
    {
        public SteamAppName appName;
        public uint appId;
        public string wishlistPath;
    }

    public enum SteamAppName
    {
        Main,
        Demo,
        Playtest,
        Prologue
    }

    [Serializable]
    public class EGS
    {
        /// <summary>
        /// Selects which of the three store environments the build connects to.
        /// </summary>
        public EGSStandbox sandbox;
        public string appID_epicGameStore;
        public string egs_sandboxId;
        public string egs_deploymentId;
        public string egs_clientId;
        public string egs_clientSecret;
        public string egs_loginCredentialId;
        public string egs_loginCredentialToken;
    }

    public enum EGSStandbox
    {
        Dev,
        Stage,
        Live
    }
}
