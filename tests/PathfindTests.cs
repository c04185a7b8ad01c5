/*
 * Checks how the mod rewrites pathfinding requests. Dispatch repeats one trip count times in a
 * city JSON, runs a single frame at a time given as a fraction of the day (0.33 by default) with
 * 1000 citizens by default, and returns the parameters of each request that reached the
 * pathfinder, in queue order. The expected maximum costs are fractions of 170000: 85000 is half,
 * 51000 is 0.3, 34000 a fifth and 1700 a hundredth. Where the mod draws at random, the tests count
 * over 200 requests and allow wide ranges.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Game.Pathfind;
using Xunit;

namespace NordaDex.Tests
{
    public class PathfindTests
    {
        private static List<PathfindParameters> Dispatch(string options, string trip, int count = 1, float time = 0.33f, int population = 1000)
        {
            string trips = string.Join(", ", Enumerable.Repeat("{ " + trip + " }", count));
            City city = City.Parse($$"""{ "reset": true, "options": { {{options}} }, "time": {{time}}, "frames": 1, "population": {{population}}, "trips": [ {{trips}} ] }""");
            return Host.Run(city).dispatched.Select(item => item.m_Parameters).ToList();
        }

        [Fact]
        public void QueuedRequestsAreRewrittenByDestination()
        {
            string[] destinations = { "Leisure", "Attraction", "SchoolSeekerTo", "JobSeekerTo", "Sightseeing", "Safety" };
            string trips = string.Join(", ", destinations.Select(d => $$"""{ "origin": "CurrentLocation", "destination": "{{d}}", "methods": "Pedestrian, Road" }"""));
            // These trips use no options, so the defaults apply, and the results arrive in the
            // order of the destinations.
            List<PathfindParameters> dispatched = Host.Run(City.Parse($$"""{ "reset": true, "frames": 1, "trips": [ {{trips}} ] }""")).dispatched.Select(item => item.m_Parameters).ToList();

            // Leisure, JobSeekerTo and Sightseeing get 170000, Attraction 34000 and SchoolSeekerTo
            // 85000, while Safety ends at 0.
            Assert.Equal(new[] { 170000f, 34000f, 85000f, 170000f, 170000f, 0f }, dispatched.Select(p => p.m_MaxCost));
            // The first five lose Road and walk only, with the extra start access check skipped;
            // Safety, the sixth, keeps both Pedestrian and Road.
            Assert.All(dispatched.Take(5), p => Assert.Equal(PathMethod.Pedestrian, p.m_Methods));
            Assert.All(dispatched.Take(5), p => Assert.Equal(PathfindFlags.IgnoreExtraStartAccessRequirements, p.m_PathfindFlags));
            Assert.Equal(PathMethod.Pedestrian | PathMethod.Road, dispatched[5].m_Methods);
        }

        [Fact]
        public void VanillaStyleLeavesTaxiTripsAsTheyCame()
        {
            const string taxiRequest = """ "origin": "TaxiRequest", "destination": "None", "methods": "Pedestrian, Taxi" """;
            // With PreferTaxi None, a taxi request gets a maximum cost of 1; with the
            // vanilla-style switch on, the same request keeps the 0 it came with.
            Assert.Equal(1f, Dispatch(""" "PreferTaxi": "None" """, taxiRequest).Single().m_MaxCost);
            Assert.Equal(0f, Dispatch(""" "PreferTaxi": "None", "UseVanillaStylePathFind": true """, taxiRequest).Single().m_MaxCost);
        }

        [Fact]
        public void TripsWithoutACarFollowThePreferences()
        {
            // A walking trip with random cost 30 serves the next four cases.
            const string walk = """ "origin": "CurrentLocation", "destination": "None", "methods": "Pedestrian", "randomCost": 30 """;
            PathfindParameters walking = Dispatch(""" "PreferTaxi": "None", "PreferTransport": "None" """, walk).Single();
            // With both preferences None, the trip stays on foot with 1700.
            Assert.Equal((PathMethod.Pedestrian, 1700f), (walking.m_Methods, walking.m_MaxCost));

            PathfindParameters taxi = Dispatch(""" "PreferTaxi": "VeryHigh", "PreferTransport": "None" """, walk).Single();
            // With taxi at VeryHigh, Taxi is added and the cost is 85000.
            Assert.Equal((PathMethod.Pedestrian | PathMethod.Taxi, 85000f), (taxi.m_Methods, taxi.m_MaxCost));

            PathfindParameters transit = Dispatch(""" "PreferTaxi": "None", "PreferTransport": "Low" """, walk).Single();
            // With transport at Low, both public transport flags are added and the cost is 51000.
            Assert.Equal((PathMethod.Pedestrian | PathMethod.PublicTransportDay | PathMethod.PublicTransportNight, 51000f), (transit.m_Methods, transit.m_MaxCost));

            // Transit weighs ten times taxi: at VeryHigh both, about one trip in eleven takes a taxi.
            Assert.InRange(Dispatch(""" "PreferTaxi": "VeryHigh", "PreferTransport": "VeryHigh" """, walk, 200).Count(p => p.m_Methods.HasFlag(PathMethod.Taxi)), 4, 40);

            // A trip that may drive and park still gains PublicTransportDay and 85000, even with
            // both preferences None.
            PathfindParameters car = Dispatch(""" "PreferTaxi": "None", "PreferTransport": "None" """, """ "origin": "CurrentLocation", "destination": "None", "methods": "Pedestrian, Road, Parking", "randomCost": 30 """).Single();
            Assert.Equal((PathMethod.Pedestrian | PathMethod.Road | PathMethod.Parking | PathMethod.PublicTransportDay, 85000f), (car.m_Methods, car.m_MaxCost));
        }

        [Fact]
        public void ResourceSellerSearchesFollowTheCitizenAndCargoCurves()
        {
            // 0.583 of a day is about 14:00, the citizen peak used just below.
            const string citizen = """ "origin": "CurrentLocation", "destination": "ResourceSeller", "methods": "Pedestrian, Road" """;
            const string cargo = """ "origin": "CurrentLocation", "destination": "ResourceSeller", "methods": "Road", "roadTypes": "Car" """;

            // The citizen peak of a small city always searches wide; its night, or a big city,
            // less often; cargo searches wide least at its trough.
            Assert.All(Dispatch("", citizen, 200, 0.583f), p => Assert.Equal((PathMethod.Pedestrian, 170000f), (p.m_Methods, p.m_MaxCost)));
            // Time 0 is midnight, and 200000 citizens is far above the default 1000, so 20 to 100
            // of the 200 searches go wide.
            Assert.InRange(Dispatch("", citizen, 200, 0f, 200000).Count(p => p.m_MaxCost == 170000f), 20, 100);
            // 0.8125 of a day is 19:30, where at most 30 of the 200 cargo searches go wide.
            Assert.InRange(Dispatch("", cargo, 200, 0.8125f).Count(p => p.m_MaxCost == 170000f), 0, 30);
            // 0.05 of a day is about 1:12, where at least 80 of the 200 go wide.
            Assert.InRange(Dispatch("", cargo, 200, 0.05f).Count(p => p.m_MaxCost == 170000f), 80, 200);
            // Cargo requests keep Road alone; no walking mode is added.
            Assert.All(Dispatch("", cargo, 200, 0.05f), p => Assert.Equal(PathMethod.Road, p.m_Methods));
        }
    }
}
