/*
 * Adjusts queued pathfinding requests before they are solved, scaling each request's cost budget
 * and allowed travel methods by its destination type, the time of day, the city population and the
 * user's travel preferences. Create must run first, because it caches the traffic-spawner and time
 * systems that the rate functions read through static fields. PathfindSetupParameters then walks
 * every active queue, rewrites each item's parameters and puts it back. Random draws come from one
 * shared generator, which PathfindSetupParameters reseeds before GetParameters and the rate gates
 * use it. Cargo and citizen gates compare a draw in [0,10) against a curve that depends on time
 * and population.
 */
using Game;
using Game.Common;
using Game.Economy;
using Game.Objects;
using Game.Pathfind;
using Game.Simulation;
using System;
using System.Collections.Generic;
using Game.Prefabs;
using System.Runtime.CompilerServices;

using Game.Vehicles;
using Game.Net;
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;

using System.Reflection.Emit;
using Game.Buildings;
using Game.Citizens;
using Random = Unity.Mathematics.Random;

namespace PelriRex.NordaDex
{
    public class ObleNorCustomPathfindSetupParameters
    {
        private static ObleNorCustomTrafficSpawnerAISystem m_ObleNorCustomTrafficSpawnerAISystem;
        private static TimeSystem m_TimeSystem;

        /// <summary>
        /// Base cost unit; the branches use multiples of it: 10x = 170000, 5x = 85000, 3x = 51000,
        /// 2x = 34000 and 0.1x = 1700.
        /// </summary>
        private static float ObleNorMaxCost = 17000f;

        public static float GetActivityCitizenRate(float normalizedTime)
        {
            // With u = 0.9 * (t - 0.583) this is -(u² - 0.25)^5 * 10^4 + 6.5. It peaks near t =
            // 0.583 at about 16.27, and it falls to about 6.5 at t = 0 and about 6.65 at t = 1.
            float activityCitizenRate = (float)((-1.0f) * Math.Pow(0.9f * (normalizedTime - 0.583f) - 0.5f, 5) * Math.Pow(0.9f * (normalizedTime - 0.583f) + 0.5f, 5) * Math.Pow(10.0f, 4)) + 6.5f;

            // Dereferences the spawner system cached by Create, so this throws if Create has not
            // run yet.
            return activityCitizenRate * GetPopulationRate(m_ObleNorCustomTrafficSpawnerAISystem.getPopulation);
        }

        public static float GetActivityCargoRate(float normalizedTime)
        {
            // Values before 0.3 are moved past 1 so that the early hours of the day follow on from
            // the evening. For example, t = 0.1 becomes 1.1 before clamping.
            if (normalizedTime < 0.3f) normalizedTime += 1.0f;

            normalizedTime = math.min(1.15f, math.max(0.45f, normalizedTime));

            // With v = 1.25 * (t - 0.8125), this is a product of fourth powers plus 0.3. It equals
            // 0.3 at t = 0.8125, is about 2.93 near t = 0.64 and is about 0.7 at the clamp edge
            // 1.15.
            float activityCargoRate = (float)(Math.Pow(1.25f * (normalizedTime - 0.8125f) + 0.44f, 4) * Math.Pow(1.25f * (normalizedTime - 0.8125f), 4) * Math.Pow(1.25f * (normalizedTime - 0.8125f) - 0.48f, 4) * Math.Pow(10.0f, 6) * 2.0f) + 0.3f;

            return activityCargoRate * GetPopulationRate(m_ObleNorCustomTrafficSpawnerAISystem.getPopulation);
        }

        public static float GetPopulationRate(int population)
        {
            // Caps the input so the log argument never falls below 2, which keeps the result at or
            // above about 0.473.
            population = math.min(200000, population);

            // Natural log. Population 0 gives ln(22)/4 + 0.3 ≈ 1.07, and 100000 gives ln(12)/4 +
            // 0.3 ≈ 0.92. At or above 200000 it gives ln(2)/4 + 0.3 ≈ 0.47, so higher populations
            // scale activity down.
            float populationRate = math.log(-(population - 200000.0f) * 0.0001f + 2.0f) / 4.0f + 0.3f;

            return populationRate;
        }

        /// <summary>
        /// Caches the spawner and time systems from the instance's world into static fields that
        /// every rate method depends on, and returns true.
        /// </summary>
        public static bool Create(PathfindSetupSystem __instance)
        {
            m_ObleNorCustomTrafficSpawnerAISystem = __instance.World.GetOrCreateSystemManaged<ObleNorCustomTrafficSpawnerAISystem>();
            m_TimeSystem = __instance.World.GetOrCreateSystemManaged<TimeSystem>();

            return true;
        }

        /// <summary>
        /// Holds a native queue of setup items along with its result frame and an owning system
        /// typed as object. PathfindSetupParameters reads the queue through this shape.
        /// </summary>
        public struct SetupQueue
        {
            public NativeQueue<SetupQueueItem> m_Queue;

            public uint m_ResultFrame;

            public object m_System;
        }

        private struct ActionListItem
        {
            /// <summary>
            /// Copies all four arguments into the fields without validation.
            /// </summary>
            public ActionListItem(PathfindAction action, Entity owner, uint resultFrame, object system)
            {
                m_Action = action;
                m_Owner = owner;
                m_ResultFrame = resultFrame;
                m_System = system;
            }

            public PathfindAction m_Action;

            public Entity m_Owner;

            public uint m_ResultFrame;

            public object m_System;
        }

        /// <summary>
        /// Holds integer preference weights. GetCustomSettingValue fills only m_PreferTaxi and
        /// m_PreferTransport.
        /// </summary>
        private struct CustomSettingValue
        {
            public int m_PreferTaxi;
            public int m_PreferTransport;
            public int m_PreferCar;
            public int m_NoCarPreferTaxi;
            public int m_NoCarPreferTransport;
        }

        /// <summary>
        /// Rewrites items in place inside each active queue and returns true whether or not
        /// anything was queued.
        /// </summary>
        public static bool PathfindSetupParameters(PathfindSetupSystem __instance, List<SetupQueue> ___m_ActiveQueues, SimulationSystem ___m_SimulationSystem) 
        {
            if (___m_ActiveQueues.Count != 0)
            {
                // Reseeds the shared generator once per call, and only when there is queued work,
                // mixing a fresh seed with the current simulation frame.
                m_Random = RandomSeed.Next().GetRandom((int)___m_SimulationSystem.frameIndex);

                for (int queueIndex = 0; queueIndex < ___m_ActiveQueues.Count; ++queueIndex)
                {
                    SetupQueue activeQueue = ___m_ActiveQueues[queueIndex];
                    {
                        // Count stays constant because each pass dequeues one item and enqueues
                        // one. Peeking the front, rewriting it and pushing it to the back visits
                        // every item exactly once and leaves the queue in its original order.
                        for (int i = 0; i < activeQueue.m_Queue.Count; ++i)
                        { 
                            // Peek yields a copy, so edits to parameters take effect only through
                            // the rebuilt item enqueued below.
                            SetupQueueItem queuedItem = activeQueue.m_Queue.Peek();
                            PathfindParameters parameters = queuedItem.m_Parameters;
                            SetupQueueTarget destination = queuedItem.m_Destination;
                            SetupQueueTarget origin = queuedItem.m_Origin;
                            SetupTargetType destinationType = destination.m_Type;
                            SetupTargetType originType = queuedItem.m_Origin.m_Type;
                            // Settings are read again for each item, so a change made mid-frame
                            // applies to the items that follow.
                            CustomSettings customSettings = ObleNorTrafficCustomMod.Settings;

                            if (destinationType == SetupTargetType.ResourceSeller)
                            {
                                if ((destination.m_RoadTypes & RoadTypes.Car) == RoadTypes.None)
                                {
                                    // Destinations without car road types are restricted to
                                    // walking, and their budget is gated by the citizen activity
                                    // curve.
                                    parameters.m_Methods = PathMethod.Pedestrian;
                                    // NextFloat(10f) is uniform in [0,10), so any rate of 10 or
                                    // more always passes. For example, at t = 0.583 with 200000
                                    // people the rate is about 16.27 * 0.473 ≈ 7.7, so about 77%
                                    // of requests get the large budget and the rest get a budget
                                    // of 1.
                                    if (m_Random.NextFloat(10f) < GetActivityCitizenRate(m_TimeSystem.normalizedTime))
                                    {
                                        parameters.m_MaxCost = ObleNorMaxCost * 10f;
                                    }
                                    else
                                    {
                                        parameters.m_MaxCost = 1f;
                                    }
                                }
                                else if (m_Random.NextFloat(10f) < GetActivityCargoRate(m_TimeSystem.normalizedTime))
                                {
                                    // Car-reachable sellers keep their queued methods; only the
                                    // budget is gated by the cargo curve. At t = 0.8125 with
                                    // population 0 the rate is 0.3 * 1.07 ≈ 0.32, so about 3%
                                    // pass.
                                    parameters.m_MaxCost = ObleNorMaxCost * 10f;
                                }
                                else
                                {
                                    parameters.m_MaxCost = 1f;
                                }
                            }
                            else if (destinationType == SetupTargetType.Leisure)
                            {
                                // Assigns the flags outright, replacing any flags the request
                                // already carried instead of combining with them.
                                parameters.m_PathfindFlags = PathfindFlags.IgnoreExtraStartAccessRequirements;
                                parameters.m_MaxCost = ObleNorMaxCost * 10f;
                                parameters.m_Methods = PathMethod.Pedestrian;
                            }
                            else if (destinationType == SetupTargetType.Attraction)
                            {
                                parameters.m_PathfindFlags = PathfindFlags.IgnoreExtraStartAccessRequirements;
                                parameters.m_MaxCost = ObleNorMaxCost * 2f;
                                parameters.m_Methods = PathMethod.Pedestrian;
                            }
                            else if (destinationType == SetupTargetType.SchoolSeekerTo)
                            {
                                parameters.m_PathfindFlags = PathfindFlags.IgnoreExtraStartAccessRequirements;
                                parameters.m_MaxCost = ObleNorMaxCost * 5f;
                                parameters.m_Methods = PathMethod.Pedestrian;
                            }
                            else if (destinationType == SetupTargetType.JobSeekerTo || destinationType == SetupTargetType.Sightseeing)
                            {
                                parameters.m_PathfindFlags = PathfindFlags.IgnoreExtraStartAccessRequirements;
                                parameters.m_MaxCost = ObleNorMaxCost * 10f;
                                parameters.m_Methods = PathMethod.Pedestrian;
                            }
                            else if (destinationType != SetupTargetType.Safety)
                            {
                                // Safety destinations, and any type not matched here other than
                                // None and Taxi, keep their queued parameters unchanged.
                                if (destinationType == SetupTargetType.None)
                                {
                                    if (originType == SetupTargetType.CurrentLocation)
                                    {
                                        // Requests that start at the current location get the
                                        // large budget. The random-cost step below can still
                                        // overwrite it.
                                        parameters.m_MaxCost = ObleNorMaxCost * 10f;
                                    }
                                    else if (originType == SetupTargetType.TaxiRequest && !customSettings.UseVanillaStylePathFind && customSettings.PreferTaxi == CustomSettings.PreferTraffic.None)
                                    {
                                        // Taxi-request origins get a budget of 1 when the taxi
                                        // preference is None and vanilla-style pathfinding is off.
                                        parameters.m_MaxCost = 1f;
                                    }

                                    // Only origins whose random cost is exactly 30 reach this
                                    // step, and it replaces whatever budget was set just above.
                                    if (origin.m_RandomCost == 30f && !customSettings.UseVanillaStylePathFind)
                                    {
                                        // A Parking flag is taken to mean the requester has a car.
                                        // Car owners are allowed road, parking and daytime transit
                                        // with a 5x budget.
                                        if (HasCar(parameters.m_Methods))
                                        {
                                            parameters.m_MaxCost = 5f * ObleNorMaxCost;
                                            parameters.m_Methods = (PathMethod.Pedestrian | PathMethod.Road | PathMethod.Parking | PathMethod.PublicTransportDay);
                                        }
                                        else
                                        {
                                            // Requesters without a car get a weighted random
                                            // choice between taxi and public transport from
                                            // GetParameters.
                                            parameters = GetParameters(customSettings, parameters);
                                        }
                                    }
                                }
                                else if (destinationType == SetupTargetType.Taxi && !customSettings.UseVanillaStylePathFind && customSettings.PreferTaxi == CustomSettings.PreferTraffic.None)
                                {
                                    // Taxi destinations get a budget of 1 when the taxi preference
                                    // is None and vanilla-style pathfinding is off.
                                    parameters.m_MaxCost = 1f;
                                }
                            }

                            SetupQueueItem setupQueueItem = new SetupQueueItem()
                            {
                                m_Destination = destination,
                                m_Origin = origin,
                                m_Owner = queuedItem.m_Owner,
                                m_Parameters = parameters
                            };
                            // Removes the peeked original so the rewritten item can take its place
                            // at the back of the queue.
                            activeQueue.m_Queue.Dequeue();
                            activeQueue.m_Queue.Enqueue(setupQueueItem);
                        }
                    }
                }
            }

            return true;
        }

        private static bool HasCar(PathMethod methods)
        {
            // Tests only the Parking bit. Road or other methods alone do not count as having a
            // car.
            if ((methods & PathMethod.Parking) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by all callers and reseeded in PathfindSetupParameters. GetParameters draws from
        /// it, so it depends on that reseed having run.
        /// </summary>
        private static Random m_Random;

        private static PathfindParameters GetParameters(CustomSettings customSettings, PathfindParameters pathfindParameters)
        {
            CustomSettingValue customSettingValue = GetCustomSettingValue(customSettings);

            // The taxi weight ranges from 0 to 5 and the transport weight from 0 to 50, so
            // totalWeight ranges from 0 to 55.
            int totalWeight = customSettingValue.m_PreferTaxi + customSettingValue.m_PreferTransport;
            if (totalWeight < 1)
            {
                pathfindParameters.m_Methods = PathMethod.Pedestrian;
                // When both preferences map to zero, the requester is limited to walking with a
                // 1700 budget.
                pathfindParameters.m_MaxCost = 0.1f * ObleNorMaxCost;

                return pathfindParameters;
            }
            else if (m_Random.NextInt(totalWeight) + 1 - customSettingValue.m_PreferTaxi < 1)
            {
                // NextInt(total) gives r in [0,total), and the test r + 1 - taxi < 1 means r <
                // taxi, so taxi wins with probability taxi/total. For example, Medium for both
                // settings gives 3 and 30, so r of 0 to 2 out of 33 values picks taxi, about 9%.
                pathfindParameters.m_Methods = PathMethod.Pedestrian | PathMethod.Taxi;
                pathfindParameters.m_MaxCost = 5f * ObleNorMaxCost;

                return pathfindParameters;
            }
            else
            {
                // Otherwise the requester may use day and night public transport with a 51000
                // budget.
                pathfindParameters.m_Methods = PathMethod.Pedestrian | PathMethod.PublicTransportDay | PathMethod.PublicTransportNight;
                pathfindParameters.m_MaxCost = 3f * ObleNorMaxCost;

                return pathfindParameters;
            }
        }

        private static CustomSettingValue GetCustomSettingValue(CustomSettings customSettings)
        {
            // Maps the preference levels VeryLow to VeryHigh onto 1 to 5, and any other value,
            // such as None, onto 0.
            int preferTaxi;
            if (customSettings.PreferTaxi == CustomSettings.PreferTraffic.VeryLow)
            {
                preferTaxi = 1;
            }
            else if (customSettings.PreferTaxi == CustomSettings.PreferTraffic.Low)
            {
                preferTaxi = 2;
            }
            else if (customSettings.PreferTaxi == CustomSettings.PreferTraffic.Medium)
            {
                preferTaxi = 3;
            }
            else if (customSettings.PreferTaxi == CustomSettings.PreferTraffic.High)
            {
                preferTaxi = 4;
            }
            else if (customSettings.PreferTaxi == CustomSettings.PreferTraffic.VeryHigh)
            {
                preferTaxi = 5;
            }
            else
            {
                preferTaxi = 0;
            }

            int preferTransport;
            if (customSettings.PreferTransport == CustomSettings.PreferTraffic.VeryLow)
            {
                preferTransport = 1;
            }
            else if (customSettings.PreferTransport == CustomSettings.PreferTraffic.Low)
            {
                preferTransport = 2;
            }
            else if (customSettings.PreferTransport == CustomSettings.PreferTraffic.Medium)
            {
                preferTransport = 3;
            }
            else if (customSettings.PreferTransport == CustomSettings.PreferTraffic.High)
            {
                preferTransport = 4;
            }
            else if (customSettings.PreferTransport == CustomSettings.PreferTraffic.VeryHigh)
            {
                preferTransport = 5;
            }
            else
            {
                preferTransport = 0;
            }
            // Scaling by ten makes transport outweigh taxi tenfold at equal settings. VeryHigh
            // transport gives 50 against a maximum of 5 for taxi.
            preferTransport *= 10;

            CustomSettingValue customSettingValue = new CustomSettingValue();
            customSettingValue.m_PreferTaxi = preferTaxi;
            customSettingValue.m_PreferTransport = preferTransport;

            return customSettingValue;
        }

        private static Resource GetRandomResource(ref Random random)
        {

            // NextInt(30) returns values 0 to 29, and each value maps to one resource.
            switch (random.NextInt(30))
            {
                case 0:
                    return Resource.Grain; // 1L << 1;
                case 1:
                    return Resource.ConvenienceFood; // 1L << 2;
                case 2:
                    return Resource.Food; // 1L << 3;
                case 3:
                    return Resource.Vegetables; // 1L << 4;
                case 4:
                    return Resource.Meals; // 1L << 5;
                case 5:
                    return Resource.Wood; // 1L << 6;
                case 6:
                    return Resource.Timber; // 1L << 7;
                case 7:
                    return Resource.Paper; // 1L << 8;
                case 8:
                    return Resource.Furniture; // 1L << 9;
                case 9:
                    return Resource.Vehicles; // 1L << 10;
                case 10:
                    return Resource.UnsortedMail; // 1L << 12;
                case 11:
                    return Resource.Oil; // 1L << 15;
                case 12:
                    return Resource.Petrochemicals; // 1L << 16;
                case 13:
                    return Resource.Ore; // 1L << 17;
                case 14:
                    return Resource.Plastics; // 1L << 18;
                case 15:
                    return Resource.Metals; // 1L << 19;
                case 16:
                    return Resource.Electronics; // 1L << 20;
                case 17:
                    return Resource.Coal; // 1L << 22;
                case 18:
                    return Resource.Stone; // 1L << 23;
                case 19:
                    return Resource.Livestock; // 1L << 24;
                case 20:
                    return Resource.Cotton; // 1L << 25;
                case 21:
                    return Resource.Steel; // 1L << 26;
                case 22:
                    return Resource.Minerals; // 1L << 27;
                case 23:
                    return Resource.Concrete; // 1L << 28;
                case 24:
                    return Resource.Machinery; // 1L << 29;
                case 25:
                    return Resource.Chemicals; // 1L << 30;
                case 26:
                    return Resource.Pharmaceuticals; // 1L << 31;
                case 27:
                    return Resource.Beverages; // 1L << 32;
                case 28:
                    return Resource.Textiles; // 1L << 33;
                case 29:
                    return Resource.Garbage; // 1L << 39;
                default:
                    return Resource.NoResource;
            };
        }

        private static SetupTargetFlags GetRandomFlags(ref Random random)
        {
            // Takes the generator by ref so each draw advances the caller's random state.
            switch (random.NextInt(1))
            {
                case 0:
                    return SetupTargetFlags.Industrial;
                case 1:
                    return SetupTargetFlags.Commercial;
                default:
                    return SetupTargetFlags.Industrial;
            }
        }
    }
}
