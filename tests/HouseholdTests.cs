/*
 * Checks the mod's household rules by running a city described in JSON through Host.Run and
 * reading the counts in the returned report. The counts cover households that arrive, get housed,
 * shelter in a park or an abandoned building, or move away, and the cars they buy. Run resets the
 * options, sets the given ones, runs 256 frames unless told otherwise, and adds one car spawner
 * whose spawn rate is 0.
 */
using Example;
using Xunit;

namespace NordaDex.Tests
{
    public class HouseholdTests
    {
        private static Report Run(string options, string city, int frames = 256)
        {
            return Host.Run(City.Parse($$"""{ "reset": true, "options": { {{options}} }, "frames": {{frames}}, "spawners": [ { "kind": "Car", "spawnRate": 0 } ], {{city}} }"""));
        }

        [Fact]
        public void NewcomersArriveWithDemandAndFindHomesOrShelter()
        {
            // Places: homes of 2 and 1 units give 3, the park holds 2 and the abandoned building
            // 1, so 6 households can stay. Every arrival past the sixth must move away, and demand
            // 90 has to bring in more than 6.
            Report report = Run(""" "AllowHomeless": true """, """ "householdDemand": 90, "homes": [ 2, 1 ], "parks": [ 2 ], "abandoned": [ 1 ] """);
            Assert.True(report.households["arrived"] > 6);
            Assert.Equal(3, report.households["housed"]);
            Assert.Equal(2, report.households["sheltered in a park"]);
            Assert.Equal(1, report.households["sheltered in an abandoned building"]);
            Assert.Equal(report.households["arrived"] - 6, report.households["moved away"]);

            // With demand 0, not one household arrives, even over 4096 frames.
            Assert.Equal(0, Run(""" "AllowHomeless": true """, """ "householdDemand": 0, "homes": [ 2 ] """, 4096).households["arrived"]);
        }

        [Fact]
        public void WithoutHomelessAllowedTheRestMoveAway()
        {
            // This is the same city without AllowHomeless: only the 3 home units count, so
            // arrivals minus 3 move away and no one shelters.
            Report report = Run("", """ "householdDemand": 90, "homes": [ 2, 1 ], "parks": [ 2 ], "abandoned": [ 1 ] """);
            Assert.Equal(3, report.households["housed"]);
            Assert.Equal(0, report.households["sheltered in a park"] + report.households["sheltered in an abandoned building"]);
            Assert.Equal(report.households["arrived"] - 3, report.households["moved away"]);
        }

        [Fact]
        public void HomelessHouseholdsStartSeekingAHome()
        {
            // Two households have no money and no home: the single home unit takes one, and the
            // other shelters in the park, which has room for 5.
            Report report = Run(""" "AllowHomeless": true """, """ "homes": [ 1 ], "parks": [ 5 ], "households": [ { "money": 0 }, { "money": 0 } ] """);
            Assert.Equal((1, 1), (report.households["housed"], report.households["sheltered in a park"]));
        }

        [Fact]
        public void HouseholdsBuyCarsByPreferenceUpToThree()
        {
            // Five units house both households; the first has no car and the second has two, so a
            // cap of three each allows 3 + 1 = 4 purchases. VeryHigh reaches that in 4096 frames,
            // and None buys nothing.
            const string city = """ "homes": [ 5 ], "households": [ { "money": 1000000 }, { "money": 1000000, "cars": 2 } ] """;
            Assert.Equal(0, Run(""" "PreferBuyingCar": "None" """, city, 4096).carsBought);
            Assert.Equal(4, Run(""" "PreferBuyingCar": "VeryHigh" """, city, 4096).carsBought);

            // Ten rich households are already housed; over a short 640 frames, the stronger
            // preference must buy more cars than the weaker one.
            string rich = """ "households": [ """ + string.Join(", ", System.Linq.Enumerable.Repeat("""{ "money": 1000000, "home": true }""", 10)) + " ]";
            Assert.True(Run(""" "PreferBuyingCar": "VeryHigh" """, rich, 640).carsBought > Run(""" "PreferBuyingCar": "VeryLow" """, rich, 640).carsBought);
        }

        [Fact]
        public void OnlyHouseholdsWithMoreThanTenThousandBuyACar()
        {
            // Exactly 10000 does not buy and 10001 does, so the limit is strictly more than 10000.
            Assert.Equal(1, Run(""" "PreferBuyingCar": "VeryHigh" """, """ "households": [ { "money": 10000, "home": true }, { "money": 10001, "home": true } ] """, 4096).carsBought);
        }
    }
}
