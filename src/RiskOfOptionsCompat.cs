/*
 * Exposes the plugin's two boolean settings as checkboxes through Risk of Options. When an image
 * loads from the given path, it also becomes the mod's icon there.
 */
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.Options;
using System.IO;
using UnityEngine;

namespace UnlockHints
{
    // Only referenced (and so only loaded) after the plugin confirms Risk of Options is present.
    internal static class RiskOfOptionsCompat
    {
        internal static void Register(ConfigEntry<bool> hideSpoilers, ConfigEntry<bool> includeSkins, string iconPath)
        {
            ModSettingsManager.AddOption(new CheckBoxOption(hideSpoilers));
            ModSettingsManager.AddOption(new CheckBoxOption(includeSkins));

            Sprite icon = LoadIcon(iconPath);
            if (icon != null) ModSettingsManager.SetModIcon(icon, "local.unlockhints", "UnlockHints");
        }

        private static Sprite LoadIcon(string path)
        {
            if (!File.Exists(path)) return null;
            Texture2D texture = new Texture2D(2, 2);
            // LoadImage resizes the 2x2 texture to the file's size. If the file is missing or its
            // bytes won't decode, the result is null and Register skips the icon.
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(path))) return null;
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
