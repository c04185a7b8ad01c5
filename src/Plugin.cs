/*
 * BepInEx entry point that runs on load: it keeps the logger in a static field, creates the mod
 * object and applies every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace PelriRex.NordaDex
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;
        /// <summary>
        /// Set in Awake before PatchAll, so patch code that reads it finds an instance.
        /// </summary>
        internal static ObleNorTrafficCustomMod m_CustomMod;

        private void Awake()
        {
            Log = Logger;
            Log.LogInfo("PelriRex.NordaDex_0.2.1_by ObleNor");
            Log.LogInfo("Discord link: https://discord.gg/example");

            // This ID names these patches in Harmony.
            Harmony harmony = new Harmony("PelriRex.NordaDex");
            m_CustomMod = new ObleNorTrafficCustomMod();
            harmony.PatchAll();
        }
    }

    // Plugin PluginInfo
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "PelriRex.NordaDex";
        public const string PLUGIN_NAME = "PelriRex.NordaDex";
        public const string PLUGIN_VERSION = "0.2.1";
    }
}
