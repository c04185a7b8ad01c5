/*
 * Every 16 frames, turns residential household demand into new households at random outside
 * connections, doing nothing while none exist. Each new household gets a default Household, so its
 * money is zero, a CurrentBuilding at the connection it came through, and PropertySeeker, which
 * hands it to the find-property system.
 */
using Game;
using Game.Citizens;
using Game.Common;
using Game.Objects;
using Game.Simulation;
using Unity.Collections;
using Unity.Entities;
using Random = Unity.Mathematics.Random;

namespace PelriRex.NordaDex
{
    public class ObleNorCustomHouseholdSpawnSystem : GameSystemBase
    {
        private SimulationSystem m_SimulationSystem;
        private ResidentialDemandSystem m_ResidentialDemandSystem;
        private EntityQuery m_OutsideConnectionQuery;

        public override int GetUpdateInterval(SystemUpdatePhase phase)
        {
            return 16;
        }

        protected override void OnCreate()
        {
            m_SimulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
            m_ResidentialDemandSystem = World.GetOrCreateSystemManaged<ResidentialDemandSystem>();
            m_OutsideConnectionQuery = GetEntityQuery(ComponentType.ReadOnly<OutsideConnection>());
        }

        protected override void OnUpdate()
        {
            NativeArray<Entity> outsideConnections = m_OutsideConnectionQuery.ToEntityArray(Allocator.Temp);
            if (outsideConnections.Length == 0)
            {
                return;
            }
            Random random = RandomSeed.Next().GetRandom((int)m_SimulationSystem.frameIndex);
            // A local copy; the demand system's value isn't reduced by arrivals.
            int demand = m_ResidentialDemandSystem.householdDemand;

            // Each draw takes a random amount out of the remaining demand, and a household arrives
            // for each draw below it, so a demand of 0 brings nobody.
            for (int amount = random.NextInt(100); amount < demand; amount = random.NextInt(100))
            {
                // Example: demand 50 and draws 30, 10, 40: 30 < 50 leaves 19, 10 < 19 leaves 8, 40
                // is not below 8 and stops, so two households. Each pass lowers demand by at least
                // 1, so the loop ends.
                demand -= amount + 1;

                Entity household = EntityManager.CreateEntity();
                EntityManager.AddComponentData(household, new Household());
                EntityManager.AddComponentData(household, new CurrentBuilding { m_CurrentBuilding = outsideConnections[random.NextInt(outsideConnections.Length)] });
                EntityManager.AddComponent<PropertySeeker>(household);
            }
            outsideConnections.Dispose();
        }
    }
}
