/*
 * Defines the mod's options, their defaults and their layout on the game's options screen,
 * together with dictionary sources that supply the shown text in Simplified Chinese and Korean.
 * CustomSettings derives from ModSetting: its attributes place each property in a named section,
 * in the order SettingsUIGroupOrder gives, and its constructor applies SetDefaults so every new
 * instance starts with default values. Apply passes control back to the mod through
 * RefreshSystems. The locale classes build their key-value tables from the settings instance's ID
 * helpers, keyed by nameof of each property, so renaming a property moves its translation key
 * along with it.
 */
using Colossal;
using Colossal.IO.AssetDatabase;
using Colossal.Localization;
using Game.Modding;
using Game.Prefabs;
using Game.SceneFlow;
using Game.Settings;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;

namespace PelriRex.NordaDex
{
    /// <summary>
    /// The section names are matched as plain strings against the SettingsUISection attributes and
    /// the locale group keys, so a spelling change has to be made in all three places.
    /// </summary>
    [FileLocation("RANDOM TRAFFIC CUSTOM MOD")]
    [SettingsUIGroupOrder("OBLENOR CUSTOM MOD", "RUSH HOUR CUSTOM MOD", "RANDOM TRAFFIC CUSTOM MOD", "USE VANILLA STYLE PATHFIND", "TRAFFIC PREFERENCE CUSTOM MOD", "EXPERIMENTAL MOD")]
    [SettingsUIShowGroupName]
    public class CustomSettings : ModSetting
    {
        public const string GAMEPLAY_GROUP = "MODS_GROUP";

        /// <summary>
        /// This reference lets Apply reach the mod's RefreshSystems.
        /// </summary>
        private readonly ObleNorTrafficCustomMod m_CustomMod;

        /// <summary>
        /// This is a write-only button property: the UI sets it once the user accepts the
        /// confirmation prompt, and the setter ignores the value it receives.
        /// </summary>
        [SettingsUISection("OBLENOR CUSTOM MOD")]
        [SettingsUIButton]
        [SettingsUIConfirmation]
        public bool resetSettings
        {
            set
            {
                // Every option that SetDefaults lists is restored; DefaultBlock is not among them
                // and keeps its value.
                SetDefaults();
            }
        }

        [SettingsUISection("RUSH HOUR CUSTOM MOD")]
        public bool UseRushHour { get; set; }

        /// <summary>
        /// A slider from 1 to 5 with step 1 offers the five whole values 1, 2, 3, 4 and 5, and
        /// SetDefaults picks 3, the middle one.
        /// </summary>
        [SettingsUISection("RUSH HOUR CUSTOM MOD")]
        [SettingsUISlider(min = 1, max = 5, step = 1, unit = "integer")]
        public int RushHourTrafficRate { get; set; }

        /// <summary>
        /// These are four independent toggles, one per vehicle kind; by default cars and trains are
        /// off and airplanes and watercraft are on.
        /// </summary>
        [SettingsUISection("RANDOM TRAFFIC CUSTOM MOD")]
        public bool RandomTrafficCar { get; set; }

        [SettingsUISection("RANDOM TRAFFIC CUSTOM MOD")]
        public bool RandomTrafficTrain { get; set; }

        [SettingsUISection("RANDOM TRAFFIC CUSTOM MOD")]
        public bool RandomTrafficAirplane { get; set; }

        [SettingsUISection("RANDOM TRAFFIC CUSTOM MOD")]
        public bool RandomTrafficWatercraft { get; set; }

        /// <summary>
        /// The Chinese and Korean group titles for TRAFFIC PREFERENCE CUSTOM MOD tell the user that
        /// the section does not apply in the vanilla version this switch selects.
        /// </summary>
        [SettingsUISection("USE VANILLA STYLE PATHFIND")]
        public bool UseVanillaStylePathFind { get; set; }

        /// <summary>
        /// Each of the six PreferTraffic names appears as a choice in the UI, with its text taken
        /// from the GetEnumValueLocaleID entries in the locale tables.
        /// </summary>
        [SettingsUISection("TRAFFIC PREFERENCE CUSTOM MOD")]
        public PreferTraffic PreferTaxi { get; set; }

        [SettingsUISection("TRAFFIC PREFERENCE CUSTOM MOD")]
        public PreferTraffic PreferTransport { get; set; }

        /// <summary>
        /// This uses the same PreferTraffic scale as the two preferences above but sits in the
        /// EXPERIMENTAL MOD section, with Medium as its default.
        /// </summary>
        [SettingsUISection("EXPERIMENTAL MOD")]
        public PreferTraffic PreferBuyingCar { get; set; }

        [SettingsUISection("EXPERIMENTAL MOD")]
        public bool AllowHomeless { get; set; }

        /// <summary>
        /// The flag is hidden from the options screen and left out of SetDefaults, so a freshly
        /// built instance holds false; only the template instance in the mod's OnLoad sets it to
        /// true.
        /// </summary>
        [SettingsUIHidden]
        public bool DefaultBlock { get; set; }


        /// <summary>
        /// base(customMod) ties the settings to the mod, and SetDefaults runs last so a new
        /// instance can serve directly as a default template.
        /// </summary>
        public CustomSettings(ObleNorTrafficCustomMod customMod) : base(customMod)
        {
            m_CustomMod = customMod;
            SetDefaults();
        }

        /// <summary>
        /// Both the constructor and the reset button call this.
        /// </summary>
        public override void SetDefaults()
        {
            this.UseRushHour = true;
            this.RushHourTrafficRate = 3;

            this.RandomTrafficCar = false;
            this.RandomTrafficTrain = false;
            this.RandomTrafficAirplane = true;
            this.RandomTrafficWatercraft = true;

            // With None at 0 in the underlying int, VeryLow is 1, Medium is 3 and High is 4.
            this.PreferTaxi = PreferTraffic.VeryLow;
            this.PreferTransport = PreferTraffic.High;

            this.UseVanillaStylePathFind = false;

            this.PreferBuyingCar = PreferTraffic.Medium;
            this.AllowHomeless = false;
        }

        /// <summary>
        /// The base apply runs first so the new values are in place before the mod refreshes its
        /// systems.
        /// </summary>
        public override void Apply()
        {
            base.Apply();
            m_CustomMod.RefreshSystems();
        }

        /// <summary>
        /// Preserve marks the enum for Unity to keep when it strips code; the values run from None
        /// = 0 up to VeryHigh = 5.
        /// </summary>
        [Preserve]
        public enum PreferTraffic { None, VeryLow, Low, Medium, High, VeryHigh };
    }

    /// <summary>
    /// Supplies the Simplified Chinese text and is registered under zh-HANS in the mod's OnLoad.
    /// </summary>
    public class LocaleHans : IDictionarySource
    {
        /// <summary>
        /// This reference is used only to build the locale ID for each entry.
        /// </summary>
        private readonly CustomSettings m_Setting;

        public LocaleHans(CustomSettings setting)
        {
            m_Setting = setting;
        }

        /// <summary>
        /// A fresh dictionary is built on every call, and errors and indexCounts are not used. The
        /// collection initializer calls Add, so two entries with the same key would throw
        /// ArgumentException while the table is being built.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ReadEntries(IList<IDictionaryEntryError> errors, Dictionary<string, int> indexCounts)
        {
            // The group key TRAFFIC PREFERENCE CUSTOM MOD gets both a title through
            // GetOptionGroupLocaleID and a description through GetOptionDescLocaleID, the only
            // group here that has a description.
            return new Dictionary<string, string>
            {
                { m_Setting.GetSettingsLocaleID(), "ObleNor Traffic Custom" },

                { m_Setting.GetOptionGroupLocaleID("OBLENOR CUSTOM MOD"), "ObleNor Traffic Custom" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.resetSettings)), "重置设置" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.resetSettings)), "重置“ObleNor Traffic Custom Mod”设置" },
                { m_Setting.GetOptionWarningLocaleID(nameof(CustomSettings.resetSettings)), "您确定要重置设置吗？" },

                { m_Setting.GetOptionGroupLocaleID("RUSH HOUR CUSTOM MOD"), "自定义高峰时段模块" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.UseRushHour)), "启用高峰时段" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.UseRushHour)), "为城市外的汽车和卡车创造高峰时间。 此选项会使游戏变得更加真实、困难。  (高峰时间的严重程度取决于城市的大小)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RushHourTrafficRate)), "高峰时段交通强度" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RushHourTrafficRate)), "控制高峰时段的强度。 (默认值：3，最小值：1 最大值：5)" },

                { m_Setting.GetOptionGroupLocaleID("RANDOM TRAFFIC CUSTOM MOD"), "自定义随机交通模块" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficCar)), "随机虚拟交通 - 汽车 (开启/关闭)" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficCar)), "打开/关闭随机生成的虚拟汽车。" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficTrain)), "随机虚拟交通 - 火车 (开启/关闭)" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficTrain)), "打开/关闭随机生成的虚拟火车。" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficAirplane)), "随机虚拟交通 - 飞机 (开启/关闭)" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficAirplane)), "打开/关闭随机生成的虚拟飞机。" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficWatercraft)), "随机虚拟交通 - 船舶 (开启/关闭)" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficWatercraft)), "打开/关闭随机生成的虚拟船只。" },

                { m_Setting.GetOptionGroupLocaleID("USE VANILLA STYLE PATHFIND"), "公民交通偏好选择模块" },
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.UseVanillaStylePathFind)), "使用Vanilla风格(原创)" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.UseVanillaStylePathFind)), "在原始版本中使用运输偏好，而不是自定义。" },

                { m_Setting.GetOptionGroupLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "Vanilla版本不适用" },
                { m_Setting.GetOptionDescLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "控制公民对交通的偏好。(如果全部设置为“无”，市民只能步行。)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferTaxi)), "出租车偏好" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferTaxi)), " 控制出租车偏好(如果设置为“无”，公民将不再使用出租车。)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferTransport)), "公共交通偏好" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferTransport)), "控制公共交通偏好。" },

                { m_Setting.GetOptionGroupLocaleID("EXPERIMENTAL MOD"), "实验模式" },
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferBuyingCar)), "私家车购买偏好" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferBuyingCar)), "控制购买私家车的偏好。(偏好越高，购买私家车的可能性就越大。)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.AllowHomeless)), "允许无家可归者住在帐篷里" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.AllowHomeless)), "允许无家可归者住在公园或废弃的房子里。" },

                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.None), "无" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryLow), "极低级" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Low), "低级" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Medium), "中级" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.High), "高级" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryHigh), "极高级" },
            };
        }

        /// <summary>
        /// There is nothing to release, because each table is built on demand in ReadEntries.
        /// </summary>
        public void Unload()
        {
        }
    }

    /// <summary>
    /// This is the Korean counterpart, registered under ko-KR, and it holds the same keys as
    /// LocaleHans, so a new option needs an entry in both tables.
    /// </summary>
    public class LocaleKR : IDictionarySource
    {
        private readonly CustomSettings m_Setting;

        public LocaleKR(CustomSettings setting)
        {
            m_Setting = setting;
        }

        /// <summary>
        /// Works like LocaleHans.ReadEntries: a new dictionary on each call, unused arguments, and
        /// an ArgumentException on Add if a key is duplicated.
        /// </summary>
        public IEnumerable<KeyValuePair<string, string>> ReadEntries(IList<IDictionaryEntryError> errors, Dictionary<string, int> indexCounts)
        {
            // Here the OBLENOR CUSTOM MOD group title shows the Korean name followed by the
            // English name in parentheses.
            return new Dictionary<string, string>
            {
                { m_Setting.GetSettingsLocaleID(), "시티붕이 교통량 커스텀" },
                
                { m_Setting.GetOptionGroupLocaleID("OBLENOR CUSTOM MOD"), "시티붕이 교통량 커스텀 ( ObleNor Traffic Custom )" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.resetSettings)), "설정초기화" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.resetSettings)), "시티붕이 교통량 커스텀의 설정을 초기화 합니다." },
                { m_Setting.GetOptionWarningLocaleID(nameof(CustomSettings.resetSettings)), "설정을 초기화합니까?" },

                { m_Setting.GetOptionGroupLocaleID("RUSH HOUR CUSTOM MOD"), "러시아워 커스텀 모드" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.UseRushHour)), "러시아워 사용" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.UseRushHour)), "외부도시간의 차량과 화물차의 러시아워를 발생시킵니다. 이 옵션은 게임의 난이도를 어렵게 만들 수 있습니다. (러시아워는 도시규모에 따라 정도가 달라집니다) " },
                
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RushHourTrafficRate)), "러시아워 강도" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RushHourTrafficRate)), "러시아워의 강도를 조절합니다. (기본:3,  최소:1 최대:5)" },

                { m_Setting.GetOptionGroupLocaleID("RANDOM TRAFFIC CUSTOM MOD"), "무작위 트래픽 커스텀 모드" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficCar)), "무작위 차량 생성"},
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficCar)), "무작위로 생성되는 차량을 키고 끌 수 있습니다." },
                
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficTrain)), "무작위 열차 생성"},
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficTrain)), "무작위로 생성되는 열차를 키고 끌 수 있습니다." },
                
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficAirplane)), "무작위 비행기 생성"},
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficAirplane)), "무작위로 생성되는 비행기를 키고 끌 수 있습니다." },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.RandomTrafficWatercraft)), "무작위 배 생성"},
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.RandomTrafficWatercraft)), "무작위로 생성되는 배를 키고 끌 수 있습니다." },
                
                { m_Setting.GetOptionGroupLocaleID("USE VANILLA STYLE PATHFIND"), "시민 교통수단 선호도 선택 모드" },
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.UseVanillaStylePathFind)), "바닐라버전 사용" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.UseVanillaStylePathFind)), "교통수단 선호도를 커스텀이 아닌 바닐라버전으로 사용합니다." },

                { m_Setting.GetOptionGroupLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "바닐라버전에서는 적용되지 않습니다" },
                { m_Setting.GetOptionDescLocaleID("TRAFFIC PREFERENCE CUSTOM MOD"), "시민들이 선호하는 교통수단의 정도를 조절할 수 있습니다.(모두다 '없음'으로 설정시 도보로만 다니게 됩니다)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferTaxi)), "택시 선호도" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferTaxi)), "택시의 선호도를 조절할 수 있습니다.('없음'으로 설정시 택시를 이용하지 않습니다)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferTransport)), "대중교통 선호도" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferTransport)), "대중교통의 선호도를 조절할 수 있습니다." },

                { m_Setting.GetOptionGroupLocaleID("EXPERIMENTAL MOD"), "실험적 모드" },
                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.PreferBuyingCar)), "자가용 구매 선호도" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.PreferBuyingCar)), "자가용의 구매 선호도를 조절할 수 있습니다.(선호도가 높을수록 자가용을 구입할 확률이 높아집니다.)" },

                { m_Setting.GetOptionLabelLocaleID(nameof(CustomSettings.AllowHomeless)), "노숙자들의 텐트거주 허용" },
                { m_Setting.GetOptionDescLocaleID(nameof(CustomSettings.AllowHomeless)), "노숙자들이 공원이나 버려진집에 사는 것을 허용합니다." },





                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.None), "없음" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryLow), "매우낮음" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Low), "낮음" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.Medium), "보통" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.High), "높음" },
                { m_Setting.GetEnumValueLocaleID(CustomSettings.PreferTraffic.VeryHigh), "매우높음" },
            };
        }

        /// <summary>
        /// This is empty, just like LocaleHans.Unload.
        /// </summary>
        public void Unload()
        {
        }
    }
}
