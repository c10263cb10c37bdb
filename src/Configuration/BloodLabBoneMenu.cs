/*
 * Builds a BoneMenu page that shows each BloodLab setting at its current value, and each control's
 * callback writes the player's change back into the same preference entry. Setup must run after
 * BloodLabPreferences.Initialize, because it reads every entry's Value.
 */
using BoneLib.BoneMenu;
using MelonLoader;
using UnityEngine;

namespace BloodLab.Configuration
{
    public static class BloodLabBoneMenu
    {
        public static void Setup()
        {
            Page page = Page.Root.CreatePage("BloodLab", Color.red);

            // Wired inline because the helpers below take only float and int entries.
            page.CreateBool("Enable Bleeding", Color.white, BloodLabPreferences.EnableBleeding.Value, value => BloodLabPreferences.EnableBleeding.Value = value);
            AddFloat(page, "Bleed Duration", BloodLabPreferences.BleedDurationSeconds, 1f, 1f, 30f);
            AddFloat(page, "Bleed Interval", BloodLabPreferences.BleedIntervalSeconds, 0.05f, 0.05f, 2f);
            AddInt(page, "Bleed Droplets Per Tick", BloodLabPreferences.BleedDropletsPerTick, 1, 1, 10);
            AddFloat(page, "Bleed Pool Max Size", BloodLabPreferences.BleedPoolMaxSize, 0.05f, 0.05f, 2f);
            AddFloat(page, "Droplet Visual Scale", BloodLabPreferences.DropletVisualScale, 0.01f, 0.01f, 0.2f);
            AddFloat(page, "Droplet Lifetime", BloodLabPreferences.DropletLifetime, 0.5f, 0.5f, 20f);
            AddFloat(page, "Stain Growth Speed", BloodLabPreferences.StainGrowthSpeed, 0.1f, 0.1f, 5f);
            AddFloat(page, "Stain Max Size", BloodLabPreferences.StainMaxSize, 0.05f, 0.05f, 2f);
            // Multiplied by hit intensity on each impact.
            AddInt(page, "Droplets Per Impact", BloodLabPreferences.DropletsPerImpact, 1, 1, 50);
        }

        private static void AddFloat(Page page, string name, MelonPreferences_Entry<float> entry, float increment, float min, float max)
        {
            // The captured entry is the object the effect code reads on each use, so a change
            // takes effect from the next read without a restart.
            page.CreateFloat(name, Color.white, entry.Value, increment, min, max, value => entry.Value = value);
        }

        private static void AddInt(Page page, string name, MelonPreferences_Entry<int> entry, int increment, int min, int max)
        {
            page.CreateInt(name, Color.white, entry.Value, increment, min, max, value => entry.Value = value);
        }
    }
}
