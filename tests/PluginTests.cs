/*
 * Checks the plug-in's start-up against the game. Loading it installs its Harmony patches, and
 * building the system order brings in the mod, its settings page and its update timings. The
 * settings are kept in a JSON file between starts. The options page shows its groups in a set
 * order and in each locale's own texts.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Example;
using Game;
using Game.SceneFlow;
using Game.Simulation;
using HarmonyLib;
using PelriRex.NordaDex;
using Unity.Entities;
using Xunit;

// The plug-in, its settings and the game are one per process, as in the game.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NordaDex.Tests
{
    public class PluginTests
    {
        private const string SettingsFile = "Settings/RANDOM TRAFFIC CUSTOM MOD.json";

        [Fact]
        public void LoadPatchesTheGameAndLoadsTheModWhenTheGameBuildsItsSystems()
        {
            Host.LoadPlugin();
            // Exactly 20 game methods must carry a patch owned by the plug-in's Harmony ID.
            Assert.Equal(20, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains("PelriRex.NordaDex")));

            World world = new World();
            // Building the system order is what loads the mod, so afterwards its settings must be
            // the newest options page.
            SystemOrder.Initialize(world.GetOrCreateSystemManaged<UpdateSystem>());

            Assert.Same(ObleNorTrafficCustomMod.Settings, GameManager.instance.optionsPages.Last());
            // GameSystemBase gives interval 1 and offset 0, and these systems only call base. So
            // these values come from the patches: traffic spawning every 256 frames at offset 32,
            // household spawning and property search every 16, and household behavior every 64.
            Assert.Equal(256, world.GetOrCreateSystemManaged<TrafficSpawnerAISystem>().GetUpdateInterval(SystemUpdatePhase.GameSimulation));
            Assert.Equal(32, world.GetOrCreateSystemManaged<TrafficSpawnerAISystem>().GetUpdateOffset(SystemUpdatePhase.GameSimulation));
            Assert.Equal(16, world.GetOrCreateSystemManaged<HouseholdSpawnSystem>().GetUpdateInterval(SystemUpdatePhase.GameSimulation));
            Assert.Equal(16, world.GetOrCreateSystemManaged<HouseholdFindPropertySystem>().GetUpdateInterval(SystemUpdatePhase.GameSimulation));
            Assert.Equal(64, world.GetOrCreateSystemManaged<HouseholdBehaviorSystem>().GetUpdateInterval(SystemUpdatePhase.GameSimulation));
        }

        [Fact]
        public void FirstStartWritesEveryOptionAndStoredValuesWinNextStart()
        {
            // The test starts without a stored file, so the first run has to write one.
            if (File.Exists(SettingsFile))
            {
                File.Delete(SettingsFile);
            }
            Host.Run(City.Parse("{}"));
            JsonObject stored = JsonNode.Parse(File.ReadAllText(SettingsFile))["ObleNorTrafficCustomMod"].AsObject();
            // All 12 options are written, the hidden DefaultBlock among them, as false.
            Assert.Equal(12, stored.Count);
            Assert.False((bool)stored["DefaultBlock"]);

            // One value is changed and another dropped before starting again, to see what the
            // stored file decides.
            stored["RushHourTrafficRate"] = 5;
            stored.Remove("PreferTaxi");
            File.WriteAllText(SettingsFile, new JsonObject { ["ObleNorTrafficCustomMod"] = stored.DeepClone() }.ToJsonString());
            Host.Run(City.Parse("{}"));

            // The stored 5 wins, the dropped PreferTaxi ends as VeryLow, and DefaultBlock stays
            // false.
            Assert.Equal(5, ObleNorTrafficCustomMod.Settings.RushHourTrafficRate);
            Assert.Equal(CustomSettings.PreferTraffic.VeryLow, ObleNorTrafficCustomMod.Settings.PreferTaxi);
            Assert.False(ObleNorTrafficCustomMod.Settings.DefaultBlock);
        }

        [Fact]
        public void OptionsPageShowsEachLocalesOwnTextsInGroupOrder()
        {
            string page = Host.Run(City.Parse("""{ "reset": true, "options": { "PreferTaxi": "High" } }""")).page;
            // Group headers are the lines that start with '['; Trim drops the '\r' left when a
            // "\r\n" newline is split on '\n'.
            string[] groups = page.Split('\n').Where(l => l.StartsWith("[")).Select(l => l.Trim()).ToArray();
            Assert.Equal(new[] { "[ObleNor Traffic Custom]", "[RUSH HOUR CUSTOM MOD]", "[RANDOM TRAFFIC CUSTOM MOD]", "[CITIZEN TRAFFIC PREFERENCE SELECT MOD]", "[Not applicable in vanilla version]", "[EXPERIMENTAL MOD]" }, groups);
            Assert.Contains("Taxi Preference: High", page);
            // The hidden DefaultBlock option must not appear on the page.
            Assert.DoesNotContain("DefaultBlock", page);

            // These runs do not reset, so PreferTaxi is still High from the run above, here in
            // Korean and then in Simplified Chinese.
            Assert.Contains("택시 선호도: 높음", Host.Run(City.Parse("""{ "locale": "ko-KR" }""")).page);
            Assert.Contains("出租车偏好: 高级", Host.Run(City.Parse("""{ "locale": "zh-HANS" }""")).page);
            // For fr-FR, the expected line holds the untranslated IDs: the option ID is built from
            // the mod's full type name, and the level ID from the enum type name in capitals.
            Assert.Contains("Options.OPTION[PelriRex.NordaDex.ObleNorTrafficCustomMod.PreferTaxi]: Options.PREFERTRAFFIC[High]", Host.Run(City.Parse("""{ "locale": "fr-FR" }""")).page);
        }

        [Fact]
        public void ResetRestoresTheDefaults()
        {
            // Without reset, the given options stay set after the run.
            Host.Run(City.Parse("""{ "options": { "UseRushHour": false, "PreferBuyingCar": "None" } }"""));
            Assert.False(ObleNorTrafficCustomMod.Settings.UseRushHour);

            // Reset alone, with no options, brings back the defaults, so the page shows the Medium
            // car preference.
            string page = Host.Run(City.Parse("""{ "reset": true }""")).page;

            Assert.True(ObleNorTrafficCustomMod.Settings.UseRushHour);
            Assert.Contains("Buying PersonalCar Preference: Medium", page);
        }
    }
}
