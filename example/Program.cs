// The host's part: loads the plug-in as BepInEx does, starts the stand-in game, applies the city
// file's options as a player would on the options page, then builds the city and runs its frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using BepInEx;
using Game;
using Game.Buildings;
using Game.Citizens;
using Game.City;
using Game.Common;
using Game.Modding;
using Game.Net;
using Game.Objects;
using Game.Pathfind;
using Game.Prefabs;
using Game.SceneFlow;
using Game.Simulation;
using Game.Vehicles;
using Unity.Collections;
using Unity.Entities;

namespace Example
{
    /// <summary>
    /// Input read from the city file; System.Text.Json matches these lower-case names to the file's
    /// keys exactly, and a key left out keeps the default shown here.
    /// </summary>
    public class City
    {
        public string locale { get; set; } = "en-US";
        public bool reset { get; set; }
        /// <summary>
        /// Set by name through SetOption; each value goes as text via JsonElement.ToString, so a
        /// JSON string arrives without its quotes and a number as written.
        /// </summary>
        public Dictionary<string, JsonElement> options { get; set; } = new();
        /// <summary>
        /// Start time as a fraction of a day: Run sets the frame index to time times kTicksPerDay,
        /// so 0.25 starts a quarter day in, with the fraction dropped by the cast to uint.
        /// </summary>
        public float time { get; set; }
        public int frames { get; set; }
        public int population { get; set; }
        public int householdDemand { get; set; }
        public List<Spawner> spawners { get; set; } = new();
        /// <summary>
        /// Each number is the unit count of one residential building, and each in parks and
        /// abandoned is the household capacity of one shelter.
        /// </summary>
        public List<int> homes { get; set; } = new();
        public List<int> parks { get; set; } = new();
        public List<int> abandoned { get; set; } = new();
        /// <summary>
        /// Households already there; those with a home count in the renter baseline, so they don't
        /// show as housed.
        /// </summary>
        public List<CityHousehold> households { get; set; } = new();
        public List<Trip> trips { get; set; } = new();

        public static City Parse(string json) => JsonSerializer.Deserialize<City>(json);
    }

    public class Spawner
    {
        /// <summary>
        /// A RoadTypes name or, failing that, a TrackTypes name; Run throws if it is neither.
        /// </summary>
        public string kind { get; set; }
        public float spawnRate { get; set; }
    }

    public class CityHousehold
    {
        public int money { get; set; }
        public int cars { get; set; }
        public bool home { get; set; }
    }

    /// <summary>
    /// One pathfinding request; origin, destination, methods and roadTypes must each name a member
    /// of SetupTargetType, PathMethod or RoadTypes, since Enum.Parse throws otherwise.
    /// </summary>
    public class Trip
    {
        public string origin { get; set; }
        public string destination { get; set; }
        public string methods { get; set; }
        public string roadTypes { get; set; } = "None";
        public float randomCost { get; set; }
    }

    public class Report
    {
        public string page;
        public List<SetupQueueItem> dispatched;
        /// <summary>
        /// Random traffic requests per kind; Run sets all six kinds to zero first, so each is
        /// printed even with none.
        /// </summary>
        public Dictionary<string, int> traffic = new();
        public Dictionary<string, int> households = new();
        /// <summary>
        /// Personal cars added during the frames: the count after minus the count before.
        /// </summary>
        public int carsBought;
    }

    public static class Host
    {
        /// <summary>
        /// Set before the load is tried, so a later call returns even if the first one threw.
        /// </summary>
        private static bool s_PluginLoaded;

        /// <summary>
        /// Finds the [BepInPlugin] class beside the host, creates it and calls Awake, once a process.
        /// </summary>
        public static void LoadPlugin()
        {
            if (s_PluginLoaded)
            {
                return;
            }
            s_PluginLoaded = true;
            // Looked for in the host's own base directory, not the working directory.
            Assembly mod = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "NordaDex.dll"));
            // Single throws unless exactly one type in the assembly carries BepInPlugin.
            Type pluginType = mod.GetTypes().Single(t => t.GetCustomAttribute<BepInPlugin>() != null);
            // Awake is found as a non-public instance method and invoked with no arguments on a
            // new instance, which is not kept.
            pluginType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Activator.CreateInstance(pluginType), null);
        }

        /// <summary>
        /// Builds everything in a new World before the first frame (plug-in, options, city entities
        /// and queued trips), then runs the frames and counts the results.
        /// </summary>
        public static Report Run(City city)
        {
            LoadPlugin();
            World world = new World();
            UpdateSystem updateSystem = world.GetOrCreateSystemManaged<UpdateSystem>();
            SystemOrder.Initialize(updateSystem);

            ModSetting options = GameManager.instance.optionsPages.Last();
            // resetSettings is set before the file's own options, and the single Apply takes them
            // all.
            if (city.reset)
            {
                options.SetOption("resetSettings", "true");
            }
            foreach (var option in city.options)
            {
                options.SetOption(option.Key, option.Value.ToString());
            }
            options.Apply();

            // Rendered after Apply, in the city's locale.
            Report report = new Report { page = options.GetOptionsPage(city.locale) };
            EntityManager entityManager = world.EntityManager;
            world.GetOrCreateSystemManaged<SimulationSystem>().frameIndex = (uint)(city.time * TimeSystem.kTicksPerDay);
            world.GetOrCreateSystemManaged<ResidentialDemandSystem>().householdDemand = city.householdDemand;
            // The one Population entity Run creates; the spawner AI reads it with GetSingleton,
            // which needs exactly one.
            entityManager.AddComponentData(entityManager.CreateEntity(), new Population { m_Population = city.population });

            foreach (Spawner spawner in city.spawners)
            {
                // The spawner's settings sit on a separate prefab entity, reached from the
                // connection through PrefabRef, which is where the spawner AI reads them.
                Entity prefab = entityManager.CreateEntity();
                TrafficSpawnerData spawnerData = new TrafficSpawnerData { m_SpawnRate = spawner.spawnRate };
                // On failure TryParse leaves m_RoadType at its default, and the kind is parsed as
                // a TrackTypes name instead, throwing if that fails too.
                if (!Enum.TryParse(spawner.kind, out spawnerData.m_RoadType))
                {
                    spawnerData.m_TrackType = Enum.Parse<TrackTypes>(spawner.kind);
                }
                entityManager.AddComponentData(prefab, spawnerData);
                // With OutsideConnection, TrafficSpawner and PrefabRef it matches the spawner AI's
                // query, and OutsideConnection alone makes it an arrival point for the spawn
                // system.
                Entity outsideConnection = entityManager.CreateEntity();
                entityManager.AddComponent<OutsideConnection>(outsideConnection);
                entityManager.AddComponent<TrafficSpawner>(outsideConnection);
                entityManager.AddComponentData(outsideConnection, new PrefabRef { m_Prefab = prefab });
            }
            city.homes.ForEach(units => entityManager.AddComponentData(entityManager.CreateEntity(), new ResidentialProperty { m_Units = units }));
            city.parks.ForEach(places => entityManager.AddComponentData(entityManager.CreateEntity(), new Park { m_Capacity = places }));
            city.abandoned.ForEach(places => entityManager.AddComponentData(entityManager.CreateEntity(), new Abandoned { m_Capacity = places }));

            foreach (CityHousehold cityHousehold in city.households)
            {
                Entity household = entityManager.CreateEntity();
                entityManager.AddComponentData(household, new Household { m_Money = cityHousehold.money });
                if (cityHousehold.home)
                {
                    // A home of its own, full with this household.
                    Entity home = entityManager.CreateEntity();
                    entityManager.AddComponentData(home, new ResidentialProperty { m_Units = 1 });
                    entityManager.AddComponentData(household, new PropertyRenter { m_Property = home });
                }
                // Each car is tied to the household through Owner, which the behaviour system
                // counts toward its limit of three.
                for (int i = 0; i < cityHousehold.cars; ++i)
                {
                    Entity car = entityManager.CreateEntity();
                    entityManager.AddComponent<PersonalCar>(car);
                    entityManager.AddComponentData(car, new Owner { m_Owner = household });
                }
            }

            PathfindSetupSystem pathfindSetupSystem = world.GetOrCreateSystemManaged<PathfindSetupSystem>();
            NativeQueue<SetupQueueItem> queue = pathfindSetupSystem.GetQueue(nameof(Host));
            foreach (Trip trip in city.trips)
            {
                queue.Enqueue(new SetupQueueItem
                {
                    m_Origin = new SetupQueueTarget { m_Type = Enum.Parse<SetupTargetType>(trip.origin), m_RandomCost = trip.randomCost },
                    m_Destination = new SetupQueueTarget { m_Type = Enum.Parse<SetupTargetType>(trip.destination), m_RoadTypes = Enum.Parse<RoadTypes>(trip.roadTypes) },
                    m_Parameters = new PathfindParameters { m_Methods = Enum.Parse<PathMethod>(trip.methods) }
                });
            }

            EntityQuery renterQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PropertyRenter>());
            EntityQuery carQuery = entityManager.CreateEntityQuery(ComponentType.ReadOnly<PersonalCar>());
            // Baselines taken before the frames; housed and carsBought are later counts minus
            // these.
            int renters = renterQuery.CalculateEntityCount();
            int cars = carQuery.CalculateEntityCount();
            for (int frame = 0; frame < city.frames; ++frame)
            {
                updateSystem.Update(SystemUpdatePhase.GameSimulation);
            }

            report.dispatched = pathfindSetupSystem.dispatched;
            foreach (string kind in new[] { "car", "truck", "bus", "train", "airplane", "ship" })
            {
                report.traffic[kind] = 0;
            }
            NativeArray<Entity> requests = entityManager.CreateEntityQuery(ComponentType.ReadOnly<RandomTrafficRequest>()).ToEntityArray(Allocator.Temp);
            for (int i = 0; i < requests.Length; ++i)
            {
                RandomTrafficRequest request = entityManager.GetComponentData<RandomTrafficRequest>(requests[i]);
                // The order decides the kind: a train track first, then airplane and watercraft
                // road types, and only then size class, with Large as truck, Medium as bus and
                // anything else as car.
                string kind = request.m_TrackType == TrackTypes.Train ? "train" : request.m_RoadType == RoadTypes.Airplane ? "airplane" : request.m_RoadType == RoadTypes.Watercraft ? "ship"
                    : request.m_SizeClass == SizeClass.Large ? "truck" : request.m_SizeClass == SizeClass.Medium ? "bus" : "car";
                report.traffic[kind]++;
            }

            // Entities with CurrentBuilding, which the spawn system gives each household it brings
            // in.
            report.households["arrived"] = entityManager.CreateEntityQuery(ComponentType.ReadOnly<CurrentBuilding>()).CalculateEntityCount();
            report.households["housed"] = renterQuery.CalculateEntityCount() - renters;
            report.households["sheltered in a park"] = 0;
            report.households["sheltered in an abandoned building"] = 0;
            NativeArray<Entity> homeless = entityManager.CreateEntityQuery(ComponentType.ReadOnly<HomelessHousehold>()).ToEntityArray(Allocator.Temp);
            for (int i = 0; i < homeless.Length; ++i)
            {
                Entity shelter = entityManager.GetComponentData<HomelessHousehold>(homeless[i]).m_TempHome;
                // Any shelter that isn't a park counts as an abandoned building.
                report.households[entityManager.HasComponent<Park>(shelter) ? "sheltered in a park" : "sheltered in an abandoned building"]++;
            }
            // The property system marks a household MovingAway when it finds neither a free home
            // nor a shelter.
            report.households["moved away"] = entityManager.CreateEntityQuery(ComponentType.ReadOnly<MovingAway>()).CalculateEntityCount();
            report.carsBought = carQuery.CalculateEntityCount() - cars;
            return report;
        }

        public static void Main(string[] args)
        {
            Report report = Run(City.Parse(File.ReadAllText(args[0])));
            Console.WriteLine(report.page);
            foreach (SetupQueueItem item in report.dispatched)
            {
                PathfindParameters parameters = item.m_Parameters;
                // Only m_Methods was set by the host; max cost and flags are printed as the
                // dispatched item holds them.
                Console.WriteLine($"Dispatched: {item.m_Origin.m_Type} -> {item.m_Destination.m_Type}: {parameters.m_Methods}, max cost {parameters.m_MaxCost}, flags {parameters.m_PathfindFlags}");
            }
            Console.WriteLine("Random traffic: " + string.Join(", ", report.traffic.Select(t => $"{t.Key} {t.Value}")));
            Console.WriteLine("Households: " + string.Join(", ", report.households.Select(h => $"{h.Key} {h.Value}")));
            Console.WriteLine($"Cars bought: {report.carsBought}");
        }
    }
}
