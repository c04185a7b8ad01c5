// Stand-in for the game's data (Game.Pathfind, Game.Net, Game.Economy, Game.Common, Game.City,
// Game.Objects, Game.Prefabs, Game.Buildings, Game.Citizens, Game.Vehicles, and the random traffic
// request of Game.Simulation): the path requests, enums and entity components the mod reads and writes.
using System;
using Game.Net;
using Game.Vehicles;
using Unity.Entities;

namespace Game.Pathfind
{
    [Flags]
    public enum PathMethod { Pedestrian = 1, Road = 2, Parking = 4, PublicTransportDay = 8, Taxi = 16, PublicTransportNight = 32 }

    [Flags]
    public enum PathfindFlags { IgnoreExtraStartAccessRequirements = 1 }

    public enum SetupTargetType { None, CurrentLocation, ResourceSeller, Leisure, Attraction, SchoolSeekerTo, JobSeekerTo, Sightseeing, Safety, TaxiRequest, Taxi }

    public enum SetupTargetFlags { Industrial, Commercial }

    public struct PathfindParameters
    {
        public PathMethod m_Methods;
        public float m_MaxCost;
        public PathfindFlags m_PathfindFlags;
    }

    public struct SetupQueueTarget
    {
        public SetupTargetType m_Type;
        public RoadTypes m_RoadTypes;
        public float m_RandomCost;
    }

    public struct SetupQueueItem
    {
        public Entity m_Owner;
        public PathfindParameters m_Parameters;
        public SetupQueueTarget m_Origin;
        public SetupQueueTarget m_Destination;
    }

    public struct PathfindAction
    {
    }
}

namespace Game.Net
{
    [Flags]
    public enum RoadTypes { None = 0, Car = 1, Airplane = 2, Watercraft = 4 }

    [Flags]
    public enum TrackTypes { None = 0, Train = 1 }
}

namespace Game.Economy
{
    public enum Resource
    {
        NoResource, Grain, ConvenienceFood, Food, Vegetables, Meals, Wood, Timber, Paper, Furniture, Vehicles, UnsortedMail, Oil,
        Petrochemicals, Ore, Plastics, Metals, Electronics, Coal, Stone, Livestock, Cotton, Steel, Minerals, Concrete, Machinery,
        Chemicals, Pharmaceuticals, Beverages, Textiles, Garbage
    }
}

namespace Game.Common
{
    /// <summary>
    /// Each Next gives a new seed; GetRandom mixes an index into it.
    /// </summary>
    public struct RandomSeed
    {
        private static readonly System.Random s_Seeds = new System.Random();

        private uint m_Seed;

        public static RandomSeed Next() => new RandomSeed { m_Seed = (uint)s_Seeds.Next() };

        public Unity.Mathematics.Random GetRandom(int index) => new Unity.Mathematics.Random(m_Seed ^ (uint)index * 0x9E3779B9u);
    }

    public struct Owner : IComponentData
    {
        public Entity m_Owner;
    }
}

namespace Game.City
{
    public struct Population : IComponentData
    {
        public int m_Population;
    }
}

namespace Game.Objects
{
    public struct OutsideConnection : IComponentData
    {
    }
}

namespace Game.Prefabs
{
    public struct PrefabRef : IComponentData
    {
        public Entity m_Prefab;
    }

    public struct TrafficSpawnerData : IComponentData
    {
        public float m_SpawnRate;
        public RoadTypes m_RoadType;
        public TrackTypes m_TrackType;
    }
}

namespace Game.Buildings
{
    public struct TrafficSpawner : IComponentData
    {
    }

    public struct ResidentialProperty : IComponentData
    {
        public int m_Units;
    }

    public struct Park : IComponentData
    {
        public int m_Capacity;
    }

    public struct Abandoned : IComponentData
    {
        public int m_Capacity;
    }

    public struct PropertyRenter : IComponentData
    {
        public Entity m_Property;
    }
}

namespace Game.Citizens
{
    public struct Household : IComponentData
    {
        public int m_Money;
    }

    public struct CurrentBuilding : IComponentData
    {
        public Entity m_CurrentBuilding;
    }

    public struct PropertySeeker : IComponentData
    {
    }

    public struct HomelessHousehold : IComponentData
    {
        public Entity m_TempHome;
    }

    public struct MovingAway : IComponentData
    {
    }
}

namespace Game.Vehicles
{
    public enum SizeClass { Small, Medium, Large }

    public struct PersonalCar : IComponentData
    {
    }
}

namespace Game.Simulation
{
    public struct RandomTrafficRequest : IComponentData
    {
        public Entity m_Target;
        public RoadTypes m_RoadType;
        public TrackTypes m_TrackType;
        public SizeClass m_SizeClass;
    }
}
