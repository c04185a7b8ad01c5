/*
 * Every 16 frames, matches seeking households to homes, first fit in query order, and places those
 * left over in shelters or sends them away. Occupancy is rebuilt from scratch each update: every
 * PropertyRenter counts against its home and every HomelessHousehold against its shelter. Each
 * placement during the loop updates the same tally, so later seekers see it. A household housed
 * from a shelter frees its shelter place; a sheltered household keeps PropertySeeker and is tried
 * again next update, while one marked MovingAway drops out of the seeker query.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Buildings;
using Game.Citizens;
using Unity.Collections;
using Unity.Entities;

namespace PelriRex.NordaDex
{
    public class ObleNorCustomHouseholdFindPropertySystem : GameSystemBase
    {
        private EntityQuery m_SeekerQuery;
        private EntityQuery m_RenterQuery;
        private EntityQuery m_HomelessQuery;
        private EntityQuery m_ResidentialQuery;
        private EntityQuery m_ParkQuery;
        private EntityQuery m_AbandonedQuery;

        public override int GetUpdateInterval(SystemUpdatePhase phase)
        {
            return 16;
        }

        protected override void OnCreate()
        {
            // MovingAway is excluded so households sent away are never placed.
            m_SeekerQuery = GetEntityQuery(ComponentType.ReadOnly<Household>(), ComponentType.ReadOnly<PropertySeeker>(), ComponentType.Exclude<MovingAway>());
            m_RenterQuery = GetEntityQuery(ComponentType.ReadOnly<PropertyRenter>());
            m_HomelessQuery = GetEntityQuery(ComponentType.ReadOnly<HomelessHousehold>());
            m_ResidentialQuery = GetEntityQuery(ComponentType.ReadOnly<ResidentialProperty>());
            m_ParkQuery = GetEntityQuery(ComponentType.ReadOnly<Park>());
            m_AbandonedQuery = GetEntityQuery(ComponentType.ReadOnly<Abandoned>());
        }

        protected override void OnUpdate()
        {
            // Households taken in by each home or shelter.
            Dictionary<Entity, int> taken = new Dictionary<Entity, int>();
            NativeArray<Entity> renters = m_RenterQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < renters.Length; ++i)
            {
                Take(taken, EntityManager.GetComponentData<PropertyRenter>(renters[i]).m_Property, 1);
            }
            NativeArray<Entity> homeless = m_HomelessQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < homeless.Length; ++i)
            {
                Take(taken, EntityManager.GetComponentData<HomelessHousehold>(homeless[i]).m_TempHome, 1);
            }

            NativeArray<Entity> homes = m_ResidentialQuery.ToEntityArray(Allocator.Temp);
            NativeArray<Entity> parks = m_ParkQuery.ToEntityArray(Allocator.Temp);
            NativeArray<Entity> abandoned = m_AbandonedQuery.ToEntityArray(Allocator.Temp);
            NativeArray<Entity> seekers = m_SeekerQuery.ToEntityArray(Allocator.Temp);
            for (int i = 0; i < seekers.Length; ++i)
            {
                Entity household = seekers[i];
                bool isHomeless = EntityManager.HasComponent<HomelessHousehold>(household);
                // Looked up again for each seeker, because earlier seekers in this loop may have
                // filled homes.
                Entity home = FindRoom(homes, taken, building => EntityManager.GetComponentData<ResidentialProperty>(building).m_Units);

                // When no unit is free, a household already sheltered falls through both branches
                // and keeps its shelter and its search.
                if (home != Entity.Null)
                {
                    if (isHomeless)
                    {
                        // Releases the shelter place before taking the home, so a later seeker can
                        // use it.
                        Take(taken, EntityManager.GetComponentData<HomelessHousehold>(household).m_TempHome, -1);
                        EntityManager.RemoveComponent<HomelessHousehold>(household);
                    }
                    Take(taken, home, 1);
                    EntityManager.AddComponentData(household, new PropertyRenter { m_Property = home });
                    // Removing PropertySeeker ends the search; the behaviour system adds it back
                    // only when the household lacks PropertyRenter or is homeless.
                    EntityManager.RemoveComponent<PropertySeeker>(household);
                }
                else if (!isHomeless)
                {
                    // With no free unit, homeless people may shelter in a park or an abandoned
                    // building and go on seeking; otherwise, or with no room left, they move away.
                    Entity shelter = Entity.Null;
                    // Without AllowHomeless the shelter stays null and the household moves away at
                    // once.
                    if (ObleNorTrafficCustomMod.Settings.AllowHomeless)
                    {
                        shelter = FindRoom(parks, taken, building => EntityManager.GetComponentData<Park>(building).m_Capacity);
                        if (shelter == Entity.Null)
                        {
                            // Abandoned buildings are tried only when every park is full.
                            shelter = FindRoom(abandoned, taken, building => EntityManager.GetComponentData<Abandoned>(building).m_Capacity);
                        }
                    }

                    if (shelter != Entity.Null)
                    {
                        Take(taken, shelter, 1);
                        // PropertySeeker stays on, so the next update looks for a home again.
                        EntityManager.AddComponentData(household, new HomelessHousehold { m_TempHome = shelter });
                    }
                    else
                    {
                        EntityManager.AddComponent<MovingAway>(household);
                        EntityManager.RemoveComponent<PropertySeeker>(household);
                    }
                }
            }
            renters.Dispose();
            homeless.Dispose();
            homes.Dispose();
            parks.Dispose();
            abandoned.Dispose();
            seekers.Dispose();
        }

        /// <summary>
        /// Adds count, which is -1 to release a place, to the building's tally, starting from 0 for
        /// a building not yet seen.
        /// </summary>
        private static void Take(Dictionary<Entity, int> taken, Entity building, int count)
        {
            taken[building] = taken.GetValueOrDefault(building) + count;
        }

        /// <summary>
        /// Returns the first building, in array order, whose tally is below its capacity, or
        /// Entity.Null if none is, as with an empty array; a capacity of 0 never matches. Example:
        /// a home of 2 units with 1 taken matches, with 2 taken it does not.
        /// </summary>
        private static Entity FindRoom(NativeArray<Entity> buildings, Dictionary<Entity, int> taken, Func<Entity, int> capacity)
        {
            for (int i = 0; i < buildings.Length; ++i)
            {
                if (taken.GetValueOrDefault(buildings[i]) < capacity(buildings[i]))
                {
                    return buildings[i];
                }
            }
            return Entity.Null;
        }
    }
}
