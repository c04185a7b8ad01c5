/*
 * Checks that a city simulation's per-kind traffic counts respond to traffic options, time and
 * population. Each test builds a reset city as JSON with four spawners at rate 1, runs it through
 * Host.Run, and reads the traffic dictionary. Comparisons between runs hold every setting fixed
 * except the one being varied.
 */
using System.Collections.Generic;
using Example;
using Xunit;

namespace NordaDex.Tests
{
    public class TrafficTests
    {
        private const string Spawners = """ "spawners": [ { "kind": "Car", "spawnRate": 1 }, { "kind": "Train", "spawnRate": 1 }, { "kind": "Airplane", "spawnRate": 1 }, { "kind": "Watercraft", "spawnRate": 1 } ] """;

        /// <summary>
        /// The options text goes inside the options braces, so it must be comma-separated JSON
        /// members. Frames are fixed at 4096.
        /// </summary>
        private static Dictionary<string, int> Traffic(string options, float time = 0.33f, int population = 1000)
        {
            return Host.Run(City.Parse($$"""{ "reset": true, "options": { {{options}} }, "time": {{time}}, "frames": 4096, "population": {{population}}, {{Spawners}} }""")).traffic;
        }

        [Fact]
        public void EachKindSwitchedOnGetsRandomTraffic()
        {
            Dictionary<string, int> traffic = Traffic(""" "UseRushHour": false, "RandomTrafficCar": true, "RandomTrafficTrain": true """);
            Assert.All(new[] { "car", "truck", "train", "airplane", "ship" }, kind => Assert.True(traffic[kind] > 0, kind));
            Assert.True(traffic["car"] > traffic["truck"]);
        }

        [Fact]
        public void KindsSwitchedOffGetNone()
        {
            // Car is left unset and expected at zero, while watercraft, also unset, is expected to
            // produce ships.
            Dictionary<string, int> traffic = Traffic(""" "UseRushHour": false, "RandomTrafficTrain": true, "RandomTrafficAirplane": false """);
            Assert.Equal(0, traffic["car"] + traffic["truck"] + traffic["bus"] + traffic["airplane"]);
            Assert.True(traffic["train"] > 0 && traffic["ship"] > 0);
        }

        [Fact]
        public void RushHourFollowsStrengthTimeOfDayAndCitySize()
        {
            // Rate 5 is compared against rate 1 below at the same time.
            const string rushOnly = """ "RandomTrafficAirplane": false, "RandomTrafficWatercraft": false, "RushHourTrafficRate": 5 """;
            Dictionary<string, int> citizenPeak = Traffic(rushOnly, 0.583f);
            Assert.True(citizenPeak["car"] > Traffic(rushOnly, 0f)["car"]);
            Assert.True(Traffic(rushOnly, 0.05f)["truck"] > Traffic(rushOnly, 0.8125f)["truck"]);
            // Same time, so only the larger population can explain fewer cars.
            Assert.True(Traffic(rushOnly, 0.4f)["car"] > Traffic(rushOnly, 0.4f, 200000)["car"]);
            Assert.True(citizenPeak["car"] > Traffic(""" "RandomTrafficAirplane": false, "RandomTrafficWatercraft": false, "RushHourTrafficRate": 1 """, 0.583f)["car"]);
            Assert.Equal(0, citizenPeak["bus"] + citizenPeak["train"] + citizenPeak["airplane"] + citizenPeak["ship"]);
        }
    }
}
