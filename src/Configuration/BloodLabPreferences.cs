/*
 * Holds BloodLab's settings as MelonLoader preference entries in one category, each created with
 * the default it takes when nothing was saved. The fields are null until Initialize runs, so it
 * must come before the menu or the effect code touch them; readers fetch Value on each use.
 */
using MelonLoader;

namespace BloodLab.Configuration
{
    public static class BloodLabPreferences
    {
        public static MelonPreferences_Entry<bool> EnableBleeding;
        public static MelonPreferences_Entry<float> BleedDurationSeconds;
        public static MelonPreferences_Entry<float> BleedIntervalSeconds;
        public static MelonPreferences_Entry<int> BleedDropletsPerTick;
        public static MelonPreferences_Entry<float> BleedPoolMaxSize;
        public static MelonPreferences_Entry<float> DropletVisualScale;
        public static MelonPreferences_Entry<float> DropletLifetime;
        public static MelonPreferences_Entry<float> StainGrowthSpeed;
        public static MelonPreferences_Entry<float> StainMaxSize;
        public static MelonPreferences_Entry<int> DropletsPerImpact;

        public static void Initialize()
        {
            MelonPreferences_Category category = MelonPreferences.CreateCategory("BloodLab");
            EnableBleeding = category.CreateEntry("EnableBleeding", true);
            BleedDurationSeconds = category.CreateEntry("BleedDurationSeconds", 6f);
            BleedIntervalSeconds = category.CreateEntry("BleedIntervalSeconds", 0.3f);
            BleedDropletsPerTick = category.CreateEntry("BleedDropletsPerTick", 2);
            BleedPoolMaxSize = category.CreateEntry("BleedPoolMaxSize", 0.45f);
            DropletVisualScale = category.CreateEntry("DropletVisualScale", 0.04f);
            DropletLifetime = category.CreateEntry("DropletLifetime", 5f);
            StainGrowthSpeed = category.CreateEntry("StainGrowthSpeed", 1f);
            // The stain size cap used whenever a landing brings no positive override.
            StainMaxSize = category.CreateEntry("StainMaxSize", 0.3f);
            // Scaled by impact intensity and rounded, with a floor of one droplet.
            DropletsPerImpact = category.CreateEntry("DropletsPerImpact", 10);
        }
    }
}
