// Stand-in for the Risk of Options mod: it keeps the options and icons it is given, as the settings page it draws.
using BepInEx.Configuration;
using RiskOfOptions.Options;
using System.Collections.Generic;
using UnityEngine;

namespace RiskOfOptions
{
    public static class ModSettingsManager
    {
        public static readonly List<CheckBoxOption> Options = new List<CheckBoxOption>();
        public static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>();

        public static void AddOption(CheckBoxOption option) => Options.Add(option);

        public static void SetModIcon(Sprite iconSprite, string modGuid, string modName) => Icons[modGuid] = iconSprite;
    }
}

namespace RiskOfOptions.Options
{
    // a checkbox on the page: ticking it sets ConfigEntry.Value
    public class CheckBoxOption
    {
        public CheckBoxOption(ConfigEntry<bool> configEntry)
        {
            ConfigEntry = configEntry;
        }

        public ConfigEntry<bool> ConfigEntry { get; }
    }
}
