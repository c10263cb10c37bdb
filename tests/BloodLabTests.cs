/*
 * xUnit facts that drive the mod end to end. Each one builds a fresh Level, fires a projectile or
 * melee hit or launches droplets by hand, advances simulated frames with Level.Run, and then
 * asserts on the stains, droplets and wounds found near that level. Size caps and durations are
 * read from BloodLabPreferences instead of being written as numbers, so the checks follow whatever
 * values are configured. All facts share one started mod and its static state, and they run one at
 * a time.
 */
using System;
using System.Linq;
using BloodLab.Blood;
using BloodLab.Configuration;
using BloodLab.Droplet;
using BloodLab.Effects;
using BloodLab.Stain;
using BoneLib.BoneMenu;
using HarmonyLib;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.PuppetMasta;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace BloodLab.Tests
{
    public class BloodLabTests
    {
        /// <summary>
        /// Wounds are counted across the whole scene, not only near the current level, so a wound
        /// left over from an earlier level would break the Single and Empty checks.
        /// </summary>
        private static BleedWound[] Wounds => Object.FindObjectsOfType<BleedWound>();

        /// <summary>
        /// The x of the local scale is read as a stain's size, which is the value compared with the
        /// size caps.
        /// </summary>
        private static float Size(BloodStain stain) => stain.transform.localScale.x;

        [Fact]
        public void StartLogsEachStepAndAppliesThePatches()
        {
            // StartLog holds the console output written while OnInitializeMelon ran.
            Assert.Contains("[BloodLab] initialized", Level.StartLog);
            Assert.DoesNotContain("[BloodLab] error", Level.StartLog);
            Assert.True(Harmony.HasAnyPatches("com.bloodlab.mod"));
        }

        [Fact]
        public void ProjectileHitOnLivingNpcStainsTheFloor()
        {
            Level level = new Level();
            Level.Shoot(level.Body);
            Level.Run(3f);

            Assert.NotEmpty(level.Near<BloodStain>());
            // The floor box is centred at y -0.1 and is 0.2 tall, so its top is at y 0, and every
            // stain is expected 0.006 above it, to three decimals.
            Assert.All(level.Near<BloodStain>(), s => Assert.Equal(0.006f, s.WorldPosition.y, 3));
        }

        [Fact]
        public void MeleeHitStainsTheFloorAndOpensAWound()
        {
            Level level = new Level();
            // The hit goes through SubBehaviourHealth.TakeDamage with an attack whose origin is
            // 0.8 to the side of the torso, so no projectile is involved.
            new SubBehaviourHealth().TakeDamage(20, new Attack { collider = level.Body, origin = level.Body.transform.position + new Vector3(0.8f, 0f, 0f) });
            Level.Run(3f);

            Assert.NotEmpty(level.Near<BloodStain>());
            Assert.Single(Wounds);
        }

        [Fact]
        public void NoBloodFromAWallOrADeadNpc()
        {
            Level level = new Level();
            // A dead NPC and a wall with no AIBrain must both produce no stains and no wounds.
            level.Brain.isDead = true;
            Level.Shoot(Level.Box("Wall", level.Origin + new Vector3(2f, 1f, 0f), new Vector3(0.2f, 2f, 4f)));
            Level.Shoot(level.Body);
            Level.Run(2f);

            Assert.Empty(level.Near<BloodStain>());
            Assert.Empty(Wounds);
        }

        [Fact]
        public void WoundDripsForItsDurationAndEndsWhenTheBodyPartIsGone()
        {
            Level level = new Level();
            Level.Shoot(level.Body);
            // The check runs until half a second before the bleed duration, and then one second
            // more. The second half shows that destroying the NPC ends the wound within two
            // frames.
            Level.Run(BloodLabPreferences.BleedDurationSeconds.Value - 0.5f);
            Assert.Single(Wounds);
            Assert.NotEmpty(level.Near<BloodDroplet>());
            Level.Run(1f);
            Assert.Empty(Wounds);

            Level.Shoot(level.Body);
            Level.Run(0.5f);
            Assert.Single(Wounds);
            Object.Destroy(level.Brain.gameObject);
            Level.Run(0.02f);
            Assert.Empty(Wounds);
        }

        [Fact]
        public void DropsLandingCloseTogetherGrowOneStainUpToItsCap()
        {
            Level level = new Level();
            // There are two clusters of 30 drops each, spread no more than 0.04 apart. The first
            // uses -1, and its stain is expected to stop at StainMaxSize. The second, 2 further
            // along x, overrides the cap with BleedPoolMaxSize.
            for (int i = 0; i < 30; i++)
            {
                Drop(level.Origin + new Vector3(0.01f * (i % 5), 0.5f, 0f), -1f);
                Drop(level.Origin + new Vector3(2f, 0.5f, 0.01f * (i % 5)), BloodLabPreferences.BleedPoolMaxSize.Value);
            }
            Level.Run(6f);

            // Sorting by x puts the first cluster's stain at index 0.
            BloodStain[] stains = level.Near<BloodStain>().OrderBy(s => s.WorldPosition.x).ToArray();
            Assert.Equal(2, stains.Length);
            Assert.Equal(BloodLabPreferences.StainMaxSize.Value, Size(stains[0]), 3);
            Assert.Equal(BloodLabPreferences.BleedPoolMaxSize.Value, Size(stains[1]), 3);
        }

        /// <summary>
        /// Takes a pooled droplet, sets its pool size cap and launches it straight down from the
        /// given point.
        /// </summary>
        private static void Drop(Vector3 from, float poolMaxSize)
        {
            BloodDroplet droplet = BloodEffectManager.GetDropletFromPool();
            droplet.PoolMaxSizeOverride = poolMaxSize;
            droplet.Launch(from, Vector3.down, 1f, null);
        }

        [Fact]
        public void StainsExpireAfterSixtySecondsBackIntoThePool()
        {
            Level level = new Level();
            Drop(level.Origin + new Vector3(0f, 0.5f, 0f), -1f);
            Level.Run(1f);
            BloodStain stain = Assert.Single(level.Near<BloodStain>());
            // After 1 + 58 = 59 s the stain is still active, and at 61 s it is inactive. The next
            // drop then gets the same object back.
            Level.Run(58f);
            Assert.True(stain.gameObject.activeSelf);
            Level.Run(2f);
            Assert.False(stain.gameObject.activeSelf);

            Drop(level.Origin + new Vector3(0f, 0.5f, 0f), -1f);
            Level.Run(1f);
            Assert.Same(stain, Assert.Single(level.Near<BloodStain>()));
        }

        [Fact]
        public void DropletThatNeverLandsGoesBackToThePoolAfterItsLifetime()
        {
            Level level = new Level();
            BloodDroplet droplet = BloodEffectManager.GetDropletFromPool();
            // The droplet starts 20 to the side, past the edge of the 10 wide floor, and is
            // launched upward so it never lands.
            droplet.Launch(level.Origin + new Vector3(20f, 5f, 0f), Vector3.up, 1f, null);
            Level.Run(BloodLabPreferences.DropletLifetime.Value - 0.5f);
            Assert.True(droplet.gameObject.activeSelf);
            Level.Run(1f);
            Assert.False(droplet.gameObject.activeSelf);
        }

        [Fact]
        public void MenuElementsChangeTheirSettings()
        {
            Page page = (Page)Page.Root.Elements["BloodLab"];
            ValueElement<int> perImpact = (ValueElement<int>)page.Elements["Droplets Per Impact"];
            ValueElement<bool> bleeding = (ValueElement<bool>)page.Elements["Enable Bleeding"];
            Level level = new Level();

            // Results are captured first and asserted only after the settings are set back, so a
            // failing check cannot leave the menu at 3, false or 0.5 for later tests.
            perImpact.Value = 3;
            Level.Shoot(level.Body);
            // Run(0.02) covers two frames, after which exactly 3 droplets are expected.
            Level.Run(0.02f);
            int sprayed = level.Near<BloodDroplet>().Length;
            bleeding.Value = false;
            bool enabled = BloodLabPreferences.EnableBleeding.Value;
            // One frame with bleeding off must open no wound.
            Level.Run(0.01f);
            int wounds = Wounds.Length;
            perImpact.Value = 10;
            bleeding.Value = true;
            ((ValueElement<float>)page.Elements["Stain Max Size"]).Value = 0.5f;
            float stainMaxSize = BloodLabPreferences.StainMaxSize.Value;
            ((ValueElement<float>)page.Elements["Stain Max Size"]).Value = 0.3f;

            Assert.Equal(10, page.Elements.Count);
            Assert.Equal(3, sprayed);
            Assert.False(enabled);
            Assert.Equal(0, wounds);
            Assert.Equal(0.5f, stainMaxSize);
        }

        [Fact]
        public void TexturesAreSplatsAndWholeAgainAfterASceneLoad()
        {
            Texture2D texture = BloodTextureLibrary.GetRandom();
            // An opaque centre and a transparent corner mark a splat shape.
            Assert.Equal(1f, texture.GetPixel(texture.width / 2, texture.height / 2).a);
            Assert.Equal(0f, texture.GetPixel(0, 0).a);

            Object.Destroy(texture);
            // The scene load must rebuild the destroyed texture. Unity's overloaded != null treats
            // destroyed objects as null, so 50 draws must all be live textures.
            Level.Mod.OnSceneWasLoaded(1, "Next");
            Assert.All(Enumerable.Range(0, 50), _ => Assert.True(BloodTextureLibrary.GetRandom() != null));

            BloodDroplet droplet = BloodEffectManager.GetDropletFromPool();
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            droplet.GetComponent<MeshRenderer>().GetPropertyBlock(block);
            BloodEffectManager.ReleaseDroplet(droplet);
            Assert.True(block.GetTexture("_MainTex") != null);
        }

        [Fact]
        public void QueuedActionThatThrowsDoesNotStopTheOnesAfterIt()
        {
            bool ran = false;
            MainThreadDispatcher.Enqueue(() => throw new InvalidOperationException("test"));
            MainThreadDispatcher.Enqueue(() => ran = true);
            // OnUpdate drains the queue, and the action after the throwing one must still run.
            Level.Mod.OnUpdate();
            Assert.True(ran);
        }
    }
}
