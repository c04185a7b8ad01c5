/*
 * Every 64 frames, marks each household that isn't moving away and has no home, or only a shelter,
 * as a property seeker, then may buy it a car. Cars are counted per owner from PersonalCar and
 * Owner before the loop. A purchase takes 5000 from the household's money and creates a new
 * PersonalCar owned by it, which the next update counts. Seekers are then handled by the
 * find-property system.
 */
using System.Collections.Generic;
using Game;
using Game.Buildings;
using Game.Citizens;
using Game.Common;
using Game.Simulation;
using Game.Vehicles;
using Unity.Collections;
using Unity.Entities;
using Random = Unity.Mathematics.Random;

namespace PelriRex.NordaDex
{
    public class ObleNorCustomHouseholdBehaviorSystem : GameSystemBase
    {
        /// <summary>
        /// Deducted per car; with the 10000 threshold below, a household at 12000 is left with 7000
        /// and can't buy again until its money passes 10000.
        /// </summary>
        private static int ObleNorCarPrice = 5000;

        private SimulationSystem m_SimulationSystem;
        private EntityQuery m_HouseholdQuery;
        private EntityQuery m_PersonalCarQuery;

        public override int GetUpdateInterval(SystemUpdatePhase phase)
        {
            return 64;
        }

        protected override void OnCreate()
        {
            m_SimulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
            m_HouseholdQuery = GetEntityQuery(ComponentType.ReadOnly<Household>(), ComponentType.Exclude<MovingAway>());
            m_PersonalCarQuery = GetEntityQuery(ComponentType.ReadOnly<PersonalCar>(), ComponentType.ReadOnly<Owner>());
        }

        protected override void OnUpdate()
        {
            CustomSettings customSettings = ObleNorTrafficCustomMod.Settings;
            Random random = RandomSeed.Next().GetRandom((int)m_SimulationSystem.frameIndex);

            // Cars per owner entity; a household with none has no entry and reads as 0.
            Dictionary<Entity, int> cars = new Dictionary<Entity, int>();
            NativeArray<Entity> personalCars = m_PersonalCarQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < personalCars.Length; ++i)
            {
                Entity owner = EntityManager.GetComponentData<Owner>(personalCars[i]).m_Owner;
                cars[owner] = cars.GetValueOrDefault(owner) + 1;
            }

            NativeArray<Entity> households = m_HouseholdQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < households.Length; ++i)
            {
                Entity entity = households[i];
                // Homeless households are made seekers too, so they keep looking for a real home.
                if ((!EntityManager.HasComponent<PropertyRenter>(entity) || EntityManager.HasComponent<HomelessHousehold>(entity)) && !EntityManager.HasComponent<PropertySeeker>(entity))
                {
                    EntityManager.AddComponent<PropertySeeker>(entity);
                }

                // The chance is level/9 for a household with no car (Medium: one in three), and
                // falls with each car it has; None never buys.
                Household household = EntityManager.GetComponentData<Household>(entity);
                int carCount = cars.GetValueOrDefault(entity);
                // Example at a PreferBuyingCar value of 3 with one car: NextInt(18) < 3, a 3 in 18
                // chance; once a household has three cars, buying stops.
                if (household.m_Money > 10000 && carCount < 3 && random.NextInt(9 * (carCount + 1)) < (int)customSettings.PreferBuyingCar)
                {
                    household.m_Money -= ObleNorCarPrice;
                    EntityManager.SetComponentData(entity, household);

                    Entity car = EntityManager.CreateEntity();
                    EntityManager.AddComponent<PersonalCar>(car);
                    EntityManager.AddComponentData(car, new Owner { m_Owner = entity });
                }
            }
            personalCars.Dispose();
            households.Dispose();
        }
    }
}
