/*
 * Turns hits on living targets into flying droplets plus, if bleeding is enabled, a bleed wound.
 * It turns landed droplets into stains that either merge into a nearby stain or start a new one.
 * Droplets and stains are recycled through stacks, and a stain can absorb drops only from its
 * placement until ReleaseStain. Initialize must run before RootTransform is read.
 */
using System.Collections.Generic;
using BloodLab.Configuration;
using BloodLab.Droplet;
using BloodLab.Effects;
using BloodLab.Stain;
using UnityEngine;

namespace BloodLab.Blood
{
    public static class BloodEffectManager
    {
        private const float DropletSpread = 0.5f;
        private const float DropletMinSpeed = 1.5f;
        private const float DropletMaxSpeed = 4f;
        private const float StainMergeDistance = 0.15f;
        private const float StainStartSize = 0.08f;
        private const float StainGrowStep = 0.02f;

        private static readonly Stack<BloodDroplet> _dropletPool = new Stack<BloodDroplet>();
        private static readonly Stack<BloodStain> _stainPool = new Stack<BloodStain>();
        private static readonly List<BloodStain> _liveStains = new List<BloodStain>();
        private static GameObject _root;

        public static Transform RootTransform => _root.transform;

        public static void Initialize()
        {
            _root = new GameObject("BloodLab_Root");
            Object.DontDestroyOnLoad(_root);
        }

        public static void HandleImpact(ImpactData data)
        {
            if (data.HitCollider == null || !data.IsLivingEntity) return;

            Transform ignoreRoot = data.HitCollider.transform.root;
            // With 10 droplets per impact and intensity 0.5 this gives 5; intensity 0.04 rounds
            // 0.4 to 0, which Max lifts to 1, so an accepted impact always emits at least one
            // droplet.
            int count = Mathf.Max(1, Mathf.RoundToInt(BloodLabPreferences.DropletsPerImpact.Value * data.Intensity));
            for (int i = 0; i < count; i++)
            {
                // A random offset up to 0.5 long tilts each droplet by at most 30 degrees; the sum
                // is not renormalized, so its length ranges from 0.5 to 1.5.
                Vector3 dir = data.Direction.normalized + Random.insideUnitSphere * DropletSpread;
                GetDropletFromPool().Launch(data.Position, dir, Random.Range(DropletMinSpeed, DropletMaxSpeed), ignoreRoot);
            }

            if (BloodLabPreferences.EnableBleeding.Value)
            {
                BleedWound wound = new GameObject("BloodLab_BleedWound").AddComponent<BleedWound>();
                wound.Begin(data.HitCollider.transform, data.Position, ignoreRoot, data.Intensity);
            }
        }

        public static BloodDroplet GetDropletFromPool()
        {
            BloodDroplet droplet = _dropletPool.Count > 0 ? _dropletPool.Pop() : new GameObject("BloodLab_Droplet").AddComponent<BloodDroplet>();
            droplet.gameObject.SetActive(true);
            droplet.SetTexture(BloodTextureLibrary.GetRandom());
            // Reset on every reuse so a size cap set for a previous launch does not carry over.
            droplet.PoolMaxSizeOverride = -1f;
            return droplet;
        }

        public static void ReleaseDroplet(BloodDroplet droplet)
        {
            droplet.gameObject.SetActive(false);
            _dropletPool.Push(droplet);
        }

        // A drop landing near a live stain grows it (up to the cap); else it places a new stain.
        public static void HandleDropletLanded(Vector3 point, Vector3 normal, float poolMaxOverride)
        {
            // A positive override wins; zero or less falls back to the StainMaxSize preference.
            float cap = poolMaxOverride > 0f ? poolMaxOverride : BloodLabPreferences.StainMaxSize.Value;

            BloodStain nearest = null;
            // Starting at the merge radius squared (0.0225) admits only stains closer than 0.15,
            // and the loop narrows it so the closest one wins.
            float nearestSqr = StainMergeDistance * StainMergeDistance;
            foreach (BloodStain live in _liveStains)
            {
                float sqr = (live.WorldPosition - point).sqrMagnitude;
                if (sqr < nearestSqr)
                {
                    nearest = live;
                    nearestSqr = sqr;
                }
            }

            if (nearest != null)
            {
                nearest.Grow(StainGrowStep, cap);
                return;
            }

            BloodStain stain = _stainPool.Count > 0 ? _stainPool.Pop() : new GameObject("BloodLab_Stain").AddComponent<BloodStain>();
            stain.gameObject.SetActive(true);
            // New stains start at 0.08 but never above the cap, so a cap of 0.05 starts them at
            // 0.05.
            stain.PlaceOnGround(point, normal, BloodTextureLibrary.GetRandom(), Mathf.Min(StainStartSize, cap));
            _liveStains.Add(stain);
        }

        public static void ReleaseStain(BloodStain stain)
        {
            // Leaving the live list first keeps a pooled, inactive stain from absorbing later
            // drops.
            _liveStains.Remove(stain);
            stain.gameObject.SetActive(false);
            _stainPool.Push(stain);
        }
    }
}
