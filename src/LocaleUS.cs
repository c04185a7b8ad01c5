/*
 * Supplies English display text for a settings menu as an IDictionarySource. The constructor keeps
 * a CustomSettings instance. ReadEntries asks that instance to turn option, group and enum names
 * into locale IDs, and pairs each ID with the text the player sees: a title, group headers,
 * labels, descriptions, a reset warning and names for the traffic preference levels. The settings
 * object is only read here and never changed.
 */
using Colossal;
using System.Collections.Generic;

namespace PelriRex.NordaDex
{
    /// <summary>
    /// LocaleUS class is responsible for managing localization of labels and descriptions.
    /// </summary>
    public class LocaleUS : IDictionarySource
    {
        /// <summary>
        /// Every locale ID below comes from this object. The text strings are fixed, and only the
        /// keys depend on it.
        /// </summary>
        private readonly CustomSettings m_Setting;

        /// <summary>
        /// No null check is made, so a null argument fails later, when ReadEntries calls its ID
        /// methods.
        /// </summary>
        public LocaleUS(CustomSettings setting)
        {
            m_Setting = setting;
        }

        /// <summary>
        /// Builds and returns a new dictionary on every call, so a change in how the settings form
        /// IDs shows up the next time entries are read. Label, description and warning entries take
        /// the option name as a plain string, so a renamed option needs its name changed here as
        /// well, or its text will not line up with it.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ReadEntries(IList<IDictionaryEntryError> errors, Dictionary<string, int> indexCounts)
        {
            // The collection initializer calls Add for each pair, so two lines that yield the same
            // ID throw ArgumentException while the entries are read. A key and its shown text may
            // differ: the group named USE VANILLA STYLE PATHFIND is displayed as CITIZEN TRAFFIC
            // PREFERENCE SELECT MOD. Each PreferTraffic value listed at the end needs its own line
            // to get a display name.
            return new Dictionary<string, string>
            {
                { m_Setting.GetSettingsLocaleID(), "ObleNor Traffic Custom" },

                { m_Setting.GetOptionGroupLocaleID("OBLENOR CUSTOM MOD"), "ObleNor Traffic Custom" },

                { m_Setting.GetOptionLabelLocaleID("resetSettings"), "RESET SETTINGS" },
                { m_Setting.GetOptionDescLocaleID("resetSettings"), "Reset 'ObleNor Traffic Custom Mod' settings." },
                { m_Setting.GetOptionWarningLocaleID("resetSettings"), "Are you sure to RESET SETTINGS?" },

                { m_Setting.GetOptionGroupLocaleID("RUSH HOUR CUSTOM MOD"), "RUSH HOUR CUSTOM MOD" },
                { m_Setting.GetOptionLabelLocaleID("UseRushHour"), "Use Rush Hour" },
                { m_Setting.GetOptionDescLocaleID("UseRushHour"), "Creates Rush Hours for Cars and Trucks between Outside-Cities. This option can make game more difficult. (Rush hour varies in severity depending on the size of the city)" },
                { m_Setting.GetOptionLabelLocaleID("RushHourTrafficRate"), "Rush Hour Traffic Strength" },
                { m_Setting.GetOptionDescLocaleID("RushHourTrafficRate"), "Control Strength of Rush Hour. (Default:3,  Min:1 Max:5)" },

                { m_Setting.GetOptionGroupLocaleID("RANDOM TRAFFIC CUSTOM MOD"), "RANDOM TRAFFIC CUSTOM MOD" },
                { m_Setting.GetOptionLabelLocaleID("RandomTrafficCar"), "Randomly Dummy Traffic - Car (On/Off)" },
                { m_Setting.GetOptionDescLocaleID("RandomTrafficCar"), "Turn On/Off randomly generated dummy Car Vehicles." },
                { m_Setting.GetOptionLabelLocaleID("RandomTrafficTrain"), "Randomly Dummy Traffic - Train (On/Off)" },
                { m_Setting.GetOptionDescLocaleID("RandomTrafficTrain"), "Turn On/Off randomly generated dummy Train Vehicles." },
                { m_Setting.GetOptionLabelLocaleID("RandomTrafficAirplane"), "Randomly Dummy Traffic - Airplane (On/Off)" },
                { m_Setting.GetOptionDescLocaleID("RandomTrafficAirplane"), "Turn On/Off randomly generated dummy Airplane Vehicles." },
                { m_Setting.GetOptionLabelLocaleID("RandomTrafficWatercraft"), "Randomly Dummy Traffic - Watercraft (On/Off)" },
                { m_Setting.GetOptionDescLocaleID("RandomTrafficWatercraft"), "Turn On/Off randomly generated dummy Watercraft Vehicles." },

                { m_Setting.GetOptionGroupLocaleID("USE VANILLA STYLE PATHFIND"), "CITIZEN TRAFFIC PREFERENCE SELECT MOD" },
                { m_Setting.GetOptionLabelLocaleID("UseVanillaStylePathFind"), "Use Vanilla Style (Original)"},
                { m_Setting.GetOptionDescLocaleID("UseVanillaStylePathFind"), "Use the transportation preference in the original version, not custom."},

                { m_Setting.GetOptionGroupLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "Not applicable in vanilla version"},
                { m_Setting.GetOptionDescLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "Control Citizens' preferences for transportation.(If all set up to 'None', citizens only walk. )"},

                { m_Setting.GetOptionLabelLocaleID("PreferTaxi"), "Taxi Preference" },
                { m_Setting.GetOptionDescLocaleID("PreferTaxi"), "Control Taxi preferences.(If set up to 'None', citizens don't use Taxi.)" },

                { m_Setting.GetOptionLabelLocaleID("PreferTransport"), "PublicTransport Preference" },
                { m_Setting.GetOptionDescLocaleID("PreferTransport"), "Control PublicTransport preferences." },

                { m_Setting.GetOptionGroupLocaleID("EXPERIMENTAL MOD"), "EXPERIMENTAL MOD" },
                { m_Setting.GetOptionLabelLocaleID("PreferBuyingCar"), "Buying PersonalCar Preference" },
                { m_Setting.GetOptionDescLocaleID("PreferBuyingCar"), "Control Buying Personal Car preferences.(The higher preference, the more likely to buy a Personal Car.)" },

                { m_Setting.GetOptionLabelLocaleID("AllowHomeless"), "Allow Homeless to live in Tents" },
                { m_Setting.GetOptionDescLocaleID("AllowHomeless"), "It allows homeless people to live in parks or abandoned houses." },

                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.None), "None" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryLow), "Very Low" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Low), "Low" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Medium), "Medium" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.High), "High" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryHigh), "Very High" },
            };
        }

        /// <summary>
        /// Each ReadEntries call builds its dictionary anew, and only the settings reference is
        /// kept, so nothing cached needs clearing when the source is unloaded.
        /// </summary>
        public void Unload()
        {

        }
    }
}
