// Stand-in for the game's frame (Game, Game.Modding, Game.Settings, Game.SceneFlow): the update
// system and its order, the mod interface, settings and their options page, and the game manager.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Colossal.IO.AssetDatabase;
using Colossal.Localization;
using Game.Modding;
using Game.SceneFlow;
using Game.Settings;
using Game.Simulation;
using Unity.Entities;

namespace Game
{
    public enum SystemUpdatePhase { LoadSimulation, GameSimulation }

    public abstract class GameSystemBase : SystemBase
    {
        public virtual int GetUpdateInterval(SystemUpdatePhase phase) => 1;

        public virtual int GetUpdateOffset(SystemUpdatePhase phase) => 0;
    }

    /// <summary>
    /// Runs each system registered for a phase on the frames its update interval and offset give.
    /// </summary>
    public class UpdateSystem : GameSystemBase
    {
        private readonly List<(SystemUpdatePhase phase, GameSystemBase system)> m_Systems = new();

        public void UpdateAt<T>(SystemUpdatePhase phase) where T : GameSystemBase, new()
        {
            m_Systems.Add((phase, World.GetOrCreateSystemManaged<T>()));
        }

        public void Update(SystemUpdatePhase phase)
        {
            SimulationSystem simulationSystem = World.GetOrCreateSystemManaged<SimulationSystem>();
            foreach (var (_, system) in m_Systems.Where(s => s.phase == phase))
            {
                int interval = system.GetUpdateInterval(phase);
                if (simulationSystem.frameIndex % interval == system.GetUpdateOffset(phase) % interval)
                {
                    system.Update();
                }
            }
        }

        protected override void OnUpdate()
        {
        }
    }

    public static class SystemOrder
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize(UpdateSystem updateSystem)
        {
            updateSystem.UpdateAt<SimulationSystem>(SystemUpdatePhase.GameSimulation);
            updateSystem.UpdateAt<HouseholdBehaviorSystem>(SystemUpdatePhase.GameSimulation);
            updateSystem.UpdateAt<HouseholdSpawnSystem>(SystemUpdatePhase.GameSimulation);
            updateSystem.UpdateAt<HouseholdFindPropertySystem>(SystemUpdatePhase.GameSimulation);
            updateSystem.UpdateAt<TrafficSpawnerAISystem>(SystemUpdatePhase.GameSimulation);
            updateSystem.UpdateAt<PathfindSetupSystem>(SystemUpdatePhase.GameSimulation);
        }
    }
}

namespace Game.Modding
{
    public interface IMod
    {
    }

    /// <summary>
    /// A mod's settings and their options page.
    /// </summary>
    public abstract class ModSetting
    {
        private readonly string m_Id;

        protected ModSetting(IMod mod)
        {
            m_Id = mod.GetType().FullName;
        }

        public string GetSettingsLocaleID() => $"Options.SECTION[{m_Id}]";

        public string GetOptionGroupLocaleID(string groupName) => $"Options.GROUP[{m_Id}.{groupName}]";

        public string GetOptionLabelLocaleID(string optionName) => $"Options.OPTION[{m_Id}.{optionName}]";

        public string GetOptionDescLocaleID(string optionName) => $"Options.OPTION_DESCRIPTION[{m_Id}.{optionName}]";

        public string GetOptionWarningLocaleID(string optionName) => $"Options.WARNING[{m_Id}.{optionName}]";

        public string GetEnumValueLocaleID(Enum value) => $"Options.{value.GetType().Name.ToUpperInvariant()}[{value}]";

        public abstract void SetDefaults();

        public virtual void Apply()
        {
            AssetDatabase.global.SaveSettingsNow();
        }

        public void RegisterInOptionsUI()
        {
            GameManager.instance.optionsPages.Add(this);
        }

        /// <summary>
        /// Sets an option as the options page does; a button takes "true" when pressed.
        /// </summary>
        public void SetOption(string optionName, string value)
        {
            PropertyInfo option = GetType().GetProperty(optionName);
            option.SetValue(this, option.PropertyType.IsEnum ? Enum.Parse(option.PropertyType, value) : Convert.ChangeType(value, option.PropertyType, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The options page in a locale: its title, then its groups in SettingsUIGroupOrder order
        /// (the others after them), each visible option with its value.
        /// </summary>
        public string GetOptionsPage(string localeId)
        {
            LocalizationManager localization = GameManager.instance.localizationManager;
            string[] order = GetType().GetCustomAttribute<SettingsUIGroupOrderAttribute>()?.groups ?? Array.Empty<string>();
            StringBuilder page = new StringBuilder(localization.Translate(localeId, GetSettingsLocaleID()) + Environment.NewLine);
            var groups = GetType().GetProperties()
                .Where(p => p.GetCustomAttribute<SettingsUIHiddenAttribute>() == null)
                .GroupBy(p => p.GetCustomAttribute<SettingsUISectionAttribute>()?.section)
                .OrderBy(g => Array.IndexOf(order, g.Key) is int index && index >= 0 ? index : order.Length);
            foreach (var group in groups)
            {
                page.AppendLine($"[{localization.Translate(localeId, GetOptionGroupLocaleID(group.Key))}]");
                foreach (PropertyInfo option in group)
                {
                    object value = !option.CanRead ? "(button)" : option.GetValue(this) is Enum level ? localization.Translate(localeId, GetEnumValueLocaleID(level)) : option.GetValue(this);
                    page.AppendLine($"  {localization.Translate(localeId, GetOptionLabelLocaleID(option.Name))}: {value}");
                }
            }
            return page.ToString();
        }
    }
}

namespace Game.Settings
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsUIGroupOrderAttribute : Attribute
    {
        public SettingsUIGroupOrderAttribute(params string[] groups)
        {
            this.groups = groups;
        }

        public string[] groups { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class SettingsUIShowGroupNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsUISectionAttribute : Attribute
    {
        public SettingsUISectionAttribute(string section)
        {
            this.section = section;
        }

        public string section { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsUIButtonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsUIConfirmationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsUIHiddenAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingsUISliderAttribute : Attribute
    {
        public float min;
        public float max;
        public float step;
        public string unit;
    }
}

namespace Game.SceneFlow
{
    public class GameManager
    {
        public static GameManager instance { get; } = new GameManager();

        public LocalizationManager localizationManager { get; } = new LocalizationManager();

        public List<ModSetting> optionsPages { get; } = new List<ModSetting>();
    }
}
