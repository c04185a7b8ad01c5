/*
 * Hooks the mod into the game's startup and replaces several simulation systems through Harmony
 * prefix patches. The postfix on SystemOrder.Initialize calls the mod's OnLoad and then
 * OnCreateWorld, so settings and translations are built at that point. Each system patch looks up
 * a replacement system in the same ECS World with GetOrCreateSystemManaged, which creates it on
 * first use, and forwards the scheduling or update call to it. A prefix that returns false stops
 * the game's own method from running, while one that returns true lets the original run after it.
 */
using Colossal;
using Colossal.IO.AssetDatabase;
using Game;
using Game.Modding;
using Game.SceneFlow;
using HarmonyLib;
using Game.Common;
using Game.Simulation;
using System.Collections.Generic;

namespace PelriRex.NordaDex
{
    /// <summary>
    /// The static Settings stays null until OnLoad assigns it, so anything reading it must run
    /// after OnLoad.
    /// </summary>
    public class ObleNorTrafficCustomMod : IMod
    {
        public static CustomSettings Settings { get; private set; }

        private Harmony _harmony;


        public void OnCreateWorld(Game.UpdateSystem updateSystem)
        {
        }

        public void OnDispose()
        {
        }

        public void OnLoad()
        {
            // The constructor already calls SetDefaults, so this instance holds default values
            // before it is registered for the options screen.
            Settings = new(this);
            Settings.RegisterInOptionsUI();

            // Each source is keyed by a language code and reads option IDs from Settings, so
            // Settings must exist before these calls.
            GameManager.instance.localizationManager.AddSource("ko-KR", new LocaleKR(Settings));
            GameManager.instance.localizationManager.AddSource("en-US", new LocaleUS(Settings));
            GameManager.instance.localizationManager.AddSource("zh-HANS", new LocaleHans(Settings));

            // A second instance is handed to LoadSettings alongside Settings; DefaultBlock is set
            // to true only here, because SetDefaults never touches that flag.
            var setting = new CustomSettings(this);
            setting.DefaultBlock = true;
            // Settings is filled from the stored data under this name, and SaveSettingsNow then
            // flushes the settings at once.
            AssetDatabase.global.LoadSettings("ObleNorTrafficCustomMod", Settings, setting);
            AssetDatabase.global.SaveSettingsNow();

        }

        /// <summary>
        /// CustomSettings.Apply calls this after the base apply has run.
        /// </summary>
        internal void RefreshSystems()
        {
        }
    }


   /// <summary>
   /// Several methods below share a name, such as OnCreate, OnUpdate and GetUpdateInterval, and
   /// differ only in the __instance type; Harmony reads each target from that method's own
   /// attribute.
   /// </summary>
   [HarmonyPatch]
    class ObleNorCustomModsPatches
    {
        [HarmonyPatch(typeof(SystemOrder), "Initialize")]
        [HarmonyPostfix]
        static void Initialize(Game.UpdateSystem updateSystem)
        {
            // Order matters: OnLoad builds Settings before OnCreateWorld runs, and as a postfix
            // both run after the game's own Initialize has finished.
            Plugin.m_CustomMod.OnLoad();
            Plugin.m_CustomMod.OnCreateWorld(updateSystem);

        }

        // PathfindSetupSystem
        [HarmonyPatch(typeof(PathfindSetupSystem), "OnCreate")]
        [HarmonyPrefix]
        public static bool OnCreate(PathfindSetupSystem __instance)
        {
            // The bool that the replacement returns decides whether the game's own OnCreate still
            // runs.
            return ObleNorCustomPathfindSetupParameters.Create(__instance);
        }

        [HarmonyPatch(typeof(PathfindSetupSystem), "OnUpdate")]
        [HarmonyPrefix]
        public static bool OnUpdate(PathfindSetupSystem __instance, List<ObleNorCustomPathfindSetupParameters.SetupQueue> ___m_ActiveQueues, SimulationSystem ___m_SimulationSystem)
        {
            // Harmony injects ___m_ActiveQueues and ___m_SimulationSystem from the instance's
            // private fields of the same names, using its triple-underscore convention.
            return ObleNorCustomPathfindSetupParameters.PathfindSetupParameters(__instance, ___m_ActiveQueues, ___m_SimulationSystem);
        }

        // HouseholdFindPropertySystem
        [HarmonyPatch(typeof(HouseholdFindPropertySystem), "GetUpdateInterval")]
        [HarmonyPrefix]
        public static bool GetUpdateInterval(HouseholdFindPropertySystem __instance, SystemUpdatePhase phase, ref int __result)
        {
            // The return value comes from the replacement, and returning false means the game's
            // own interval is never computed, so the replacement sets the tick rate.
            __result = __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdFindPropertySystem>().GetUpdateInterval(phase);
            return false;
        }

        [HarmonyPatch(typeof(HouseholdFindPropertySystem), "OnDestroy")]
        [HarmonyPrefix]
        public static bool OnDestroy(HouseholdFindPropertySystem __instance)
        {
            // The call only makes sure the replacement exists, and returning false skips the
            // original's teardown.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdFindPropertySystem>();
            return false;
        }

        [HarmonyPatch(typeof(HouseholdFindPropertySystem), "OnCreate")]
        [HarmonyPrefix]
        public static bool OnCreate(HouseholdFindPropertySystem __instance)
        {
            // The replacement is created in the same World, and returning false skips the original
            // OnCreate completely.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdFindPropertySystem>();
            return false;
        }

        [HarmonyPatch(typeof(HouseholdFindPropertySystem), "OnUpdate")]
        [HarmonyPrefix]
        public static bool OnUpdate(HouseholdFindPropertySystem __instance)
        {
            // Each time the game updates the original, the replacement's Update runs instead of
            // the original body.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdFindPropertySystem>().Update();
            return false;
        }

        [HarmonyPatch(typeof(HouseholdFindPropertySystem), "OnCreateForCompiler")]
        [HarmonyPrefix]
        public static bool OnCreateForCompiler(HouseholdFindPropertySystem __instance)
        {
            // Returning false with no other work stops this method of the original from running.
            return false;
        }

        // HouseholdSpawnSystem
        [HarmonyPatch(typeof(HouseholdSpawnSystem), "GetUpdateInterval")]
        [HarmonyPrefix]
        public static bool GetUpdateInterval(HouseholdSpawnSystem __instance, SystemUpdatePhase phase, ref int __result)
        {
            // Forwarding works as for HouseholdFindPropertySystem, but no OnDestroy patch exists
            // here, so this system's own teardown still runs.
            __result = __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdSpawnSystem>().GetUpdateInterval(phase);
            return false;
        }


        [HarmonyPatch(typeof(HouseholdSpawnSystem), "OnCreate")]
        [HarmonyPrefix]
        public static bool OnCreate(HouseholdSpawnSystem __instance)
        {
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdSpawnSystem>();
            return false;
        }

        [HarmonyPatch(typeof(HouseholdSpawnSystem), "OnUpdate")]
        [HarmonyPrefix]
        public static bool OnUpdate(HouseholdSpawnSystem __instance)
        {
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdSpawnSystem>().Update();
            return false;
        }

        [HarmonyPatch(typeof(HouseholdSpawnSystem), "OnCreateForCompiler")]
        [HarmonyPrefix]
        public static bool OnCreateForCompiler(HouseholdSpawnSystem __instance)
        {
            return false;
        }

        // TrafficSpawnerAISystem
        [HarmonyPatch(typeof(TrafficSpawnerAISystem), "GetUpdateInterval")]
        [HarmonyPrefix]
        public static bool GetUpdateInterval(TrafficSpawnerAISystem __instance, SystemUpdatePhase phase, ref int __result)
        {
            __result = __instance.World.GetOrCreateSystemManaged<ObleNorCustomTrafficSpawnerAISystem>().GetUpdateInterval(phase);
            return false;
        }

        [HarmonyPatch(typeof(TrafficSpawnerAISystem), "GetUpdateOffset")]
        [HarmonyPrefix]
        public static bool GetUpdateOffset(TrafficSpawnerAISystem __instance, SystemUpdatePhase phase, ref int __result)
        {
            // Both interval and offset are forwarded, so the replacement decides on which frames
            // within each interval the update lands.
            __result = __instance.World.GetOrCreateSystemManaged<ObleNorCustomTrafficSpawnerAISystem>().GetUpdateOffset(phase);
            return false;
        }

        [HarmonyPatch(typeof(TrafficSpawnerAISystem), "OnCreate")]
        [HarmonyPrefix]
        public static bool OnCreate(TrafficSpawnerAISystem __instance)
        {
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomTrafficSpawnerAISystem>();
            return false;
        }

        [HarmonyPatch(typeof(TrafficSpawnerAISystem), "OnUpdate")]
        [HarmonyPrefix]
        public static bool OnUpdate(TrafficSpawnerAISystem __instance)
        {
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomTrafficSpawnerAISystem>().Update();
            return false;
        }
        
        //HouseholdBehaviorSystem
        [HarmonyPatch(typeof(HouseholdBehaviorSystem), "GetUpdateInterval")]
        [HarmonyPrefix]
        public static bool GetUpdateInterval(HouseholdBehaviorSystem __instance, SystemUpdatePhase phase, ref int __result)
        {
            __result = __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdBehaviorSystem>().GetUpdateInterval(phase);
            return false;
        }

        [HarmonyPatch(typeof(HouseholdBehaviorSystem), "OnCreate")]
        [HarmonyPrefix]
        public static bool OnCreate(HouseholdBehaviorSystem __instance)
        {
            // Unlike the other systems, this prefix returns true, so the original OnCreate also
            // runs after the replacement is created and both systems exist with their own setup.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdBehaviorSystem>();
            return true;
        }

        [HarmonyPatch(typeof(HouseholdBehaviorSystem), "OnDestroy")]
        [HarmonyPrefix]
        public static bool OnDestroy(HouseholdBehaviorSystem __instance)
        {
            // This also returns true, so the original teardown still runs; the call only makes
            // sure the replacement exists.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdBehaviorSystem>();
            return true;
        }

        [HarmonyPatch(typeof(HouseholdBehaviorSystem), "OnUpdate")]
        [HarmonyPrefix]
        public static bool OnUpdate(HouseholdBehaviorSystem __instance)
        {
            // Only the update is taken over here; creation and teardown of the original still
            // happen.
            __instance.World.GetOrCreateSystemManaged<ObleNorCustomHouseholdBehaviorSystem>().Update();
            return false;
        }
    }
}
