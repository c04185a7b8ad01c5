// Stand-in for the game's simulation systems (Game.Simulation). The systems that the mod replaces
// are empty shells that keep the names its patches use; their bodies never run.
using System.Collections.Generic;
using Game.Pathfind;
using Unity.Collections;
using Unity.Entities;

namespace Game.Simulation
{
    public class SimulationSystem : GameSystemBase
    {
        public uint frameIndex { get; set; }

        protected override void OnUpdate()
        {
            frameIndex++;
        }
    }

    public class TimeSystem : GameSystemBase
    {
        public const int kTicksPerDay = 262144;

        private SimulationSystem m_SimulationSystem;

        /// <summary>
        /// The time of day, 0 to 1, from the frame index.
        /// </summary>
        public float normalizedTime => m_SimulationSystem.frameIndex % kTicksPerDay / (float)kTicksPerDay;

        protected override void OnCreate()
        {
            m_SimulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
        }

        protected override void OnUpdate()
        {
        }
    }

    public class ResidentialDemandSystem : GameSystemBase
    {
        public int householdDemand { get; set; }

        protected override void OnUpdate()
        {
        }
    }

    /// <summary>
    /// Takes the requests that systems queue and hands them on to the pathfinder, here the plain
    /// list of dispatched requests.
    /// </summary>
    public class PathfindSetupSystem : GameSystemBase
    {
        private struct SetupQueue
        {
            public NativeQueue<SetupQueueItem> m_Queue;

            public uint m_ResultFrame;

            public object m_System;
        }

        private List<SetupQueue> m_ActiveQueues;

        private SimulationSystem m_SimulationSystem;

        public List<SetupQueueItem> dispatched { get; } = new List<SetupQueueItem>();

        public NativeQueue<SetupQueueItem> GetQueue(object system)
        {
            SetupQueue queue = new SetupQueue { m_Queue = new NativeQueue<SetupQueueItem>(Allocator.Persistent), m_ResultFrame = m_SimulationSystem.frameIndex, m_System = system };
            m_ActiveQueues.Add(queue);
            return queue.m_Queue;
        }

        protected override void OnCreate()
        {
            m_ActiveQueues = new List<SetupQueue>();
            m_SimulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
        }

        protected override void OnUpdate()
        {
            foreach (SetupQueue queue in m_ActiveQueues)
            {
                while (queue.m_Queue.TryDequeue(out SetupQueueItem item))
                {
                    dispatched.Add(item);
                }
            }
            m_ActiveQueues.Clear();
        }
    }

    public class TrafficSpawnerAISystem : GameSystemBase
    {
        public override int GetUpdateInterval(SystemUpdatePhase phase) => base.GetUpdateInterval(phase);

        public override int GetUpdateOffset(SystemUpdatePhase phase) => base.GetUpdateOffset(phase);

        protected override void OnCreate()
        {
        }

        protected override void OnUpdate()
        {
        }
    }

    public class HouseholdSpawnSystem : GameSystemBase
    {
        public override int GetUpdateInterval(SystemUpdatePhase phase) => base.GetUpdateInterval(phase);

        protected override void OnCreateForCompiler()
        {
        }

        protected override void OnCreate()
        {
        }

        protected override void OnUpdate()
        {
        }
    }

    public class HouseholdFindPropertySystem : GameSystemBase
    {
        public override int GetUpdateInterval(SystemUpdatePhase phase) => base.GetUpdateInterval(phase);

        protected override void OnCreateForCompiler()
        {
        }

        protected override void OnCreate()
        {
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnDestroy()
        {
        }
    }

    public class HouseholdBehaviorSystem : GameSystemBase
    {
        public override int GetUpdateInterval(SystemUpdatePhase phase) => base.GetUpdateInterval(phase);

        protected override void OnCreate()
        {
        }

        protected override void OnUpdate()
        {
        }

        protected override void OnDestroy()
        {
        }
    }
}
