/*
 * Makes random traffic requests at outside connections that carry a traffic spawner. On each
 * update, every such spawner may add a batch sized from its spawn rate, and car road spawners may
 * also add rush-hour cars and trucks drawn against time-of-day activity rates. The mod's
 * CustomSettings are read afresh on every update. Each request is a new entity with a
 * RandomTrafficRequest naming the spawner, its road and track types and a size class.
 */
using Game;
using Game.Buildings;
using Game.City;
using Game.Common;
using Game.Net;
using Game.Objects;
using Game.Prefabs;
using Game.Simulation;
using Game.Vehicles;
using Unity.Collections;
using Unity.Entities;
using Random = Unity.Mathematics.Random;

namespace PelriRex.NordaDex
{
    public class ObleNorCustomTrafficSpawnerAISystem : GameSystemBase
    {
        private SimulationSystem m_SimulationSystem;
        private TimeSystem m_TimeSystem;
        private EntityQuery m_SpawnerQuery;
        private EntityQuery m_PopulationQuery;

        /// <summary>
        /// The city's population, which scales the activity curves of rush hour and pathfinding.
        /// </summary>
        public int getPopulation => m_PopulationQuery.GetSingleton<Population>().m_Population;

        public override int GetUpdateInterval(SystemUpdatePhase phase)
        {
            // Every 16 frames in the LoadSimulation phase, every 256 in other phases such as
            // GameSimulation.
            return phase == SystemUpdatePhase.LoadSimulation ? 16 : 256;
        }

        public override int GetUpdateOffset(SystemUpdatePhase phase)
        {
            return phase == SystemUpdatePhase.LoadSimulation ? 2 : 32;
        }

        protected override void OnCreate()
        {
            m_SimulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
            m_TimeSystem = World.GetOrCreateSystemManaged<TimeSystem>();
            m_SpawnerQuery = GetEntityQuery(ComponentType.ReadOnly<OutsideConnection>(), ComponentType.ReadOnly<TrafficSpawner>(), ComponentType.ReadOnly<PrefabRef>());
            m_PopulationQuery = GetEntityQuery(ComponentType.ReadOnly<Population>());
        }

        protected override void OnUpdate()
        {
            CustomSettings customSettings = ObleNorTrafficCustomMod.Settings;
            Random random = RandomSeed.Next().GetRandom((int)m_SimulationSystem.frameIndex);
            float normalizedTime = m_TimeSystem.normalizedTime;

            NativeArray<Entity> spawners = m_SpawnerQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < spawners.Length; ++i)
            {
                Entity spawner = spawners[i];
                // Spawn rate and types are read from the prefab through PrefabRef, not from the
                // connection itself.
                TrafficSpawnerData spawnerData = EntityManager.GetComponentData<TrafficSpawnerData>(EntityManager.GetComponentData<PrefabRef>(spawner).m_Prefab);

                if (IsRandomTrafficOn(customSettings, spawnerData))
                {
                    // Around spawn rate x 4.27 requests, 0.5 to 1.5 times that, rounded at random.
                    int count = (int)(spawnerData.m_SpawnRate * 4.27f * random.NextFloat(0.5f, 1.5f) + random.NextFloat());
                    for (int j = 0; j < count; ++j)
                    {
                        CreateRequest(spawner, spawnerData, GetSizeClass(ref random, spawnerData));
                    }
                }

                // Rush hour comes only to road car spawners, whether random cars are on or off.
                if (customSettings.UseRushHour && (spawnerData.m_RoadType & RoadTypes.Car) != 0)
                {
                    // RushHourTrafficRate sets the number of draw pairs; each pair may add one
                    // Small and one Large request.
                    for (int j = 0; j < customSettings.RushHourTrafficRate; ++j)
                    {
                        // Draw in 0 to 10, so an activity rate of 10 or more always adds a car,
                        // and one of 0 or less never does.
                        if (random.NextFloat(10f) < ObleNorCustomPathfindSetupParameters.GetActivityCitizenRate(normalizedTime))
                        {
                            CreateRequest(spawner, spawnerData, SizeClass.Small);
                        }
                        if (random.NextFloat(10f) < ObleNorCustomPathfindSetupParameters.GetActivityCargoRate(normalizedTime))
                        {
                            CreateRequest(spawner, spawnerData, SizeClass.Large);
                        }
                    }
                }
            }
            spawners.Dispose();
        }

        private static bool IsRandomTrafficOn(CustomSettings customSettings, TrafficSpawnerData spawnerData)
        {
            // Checked in this order, so a spawner with the car bit follows the car setting
            // whatever other bits it has; one matching none is off.
            if ((spawnerData.m_RoadType & RoadTypes.Car) != 0)
            {
                return customSettings.RandomTrafficCar;
            }
            if ((spawnerData.m_TrackType & TrackTypes.Train) != 0)
            {
                return customSettings.RandomTrafficTrain;
            }
            if ((spawnerData.m_RoadType & RoadTypes.Airplane) != 0)
            {
                return customSettings.RandomTrafficAirplane;
            }
            return (spawnerData.m_RoadType & RoadTypes.Watercraft) != 0 && customSettings.RandomTrafficWatercraft;
        }

        /// <summary>
        /// A car spawner sends 20% trucks (Large), 5% buses (Medium) and 75% cars (Small); every
        /// other spawner sends Medium.
        /// </summary>
        private static SizeClass GetSizeClass(ref Random random, TrafficSpawnerData spawnerData)
        {
            if ((spawnerData.m_RoadType & RoadTypes.Car) == 0)
            {
                return SizeClass.Medium;
            }
            int roll = random.NextInt(100);
            // Example: a roll of 22 is not below 20 but is below 25, so Medium.
            return roll < 20 ? SizeClass.Large : roll < 25 ? SizeClass.Medium : SizeClass.Small;
        }

        /// <summary>
        /// One new entity per request, with road and track types copied from the spawner data.
        /// </summary>
        private void CreateRequest(Entity spawner, TrafficSpawnerData spawnerData, SizeClass sizeClass)
        {
            Entity request = EntityManager.CreateEntity();
            EntityManager.AddComponentData(request, new RandomTrafficRequest
            {
                m_Target = spawner,
                m_RoadType = spawnerData.m_RoadType,
                m_TrackType = spawnerData.m_TrackType,
                m_SizeClass = sizeClass
            });
        }
    }
}
