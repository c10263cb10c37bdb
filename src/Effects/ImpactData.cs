/*
 * Carries one hit's data to BloodEffectManager.HandleImpact, which drops the hit unless
 * HitCollider is set and IsLivingEntity is true.
 */
using UnityEngine;

namespace BloodLab.Effects
{
    public enum ImpactSource
    {
        Projectile,
        Melee
    }

    public class ImpactData
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector3 Direction;
        public Collider HitCollider;
        public GameObject HitObject;
        public bool IsLivingEntity;
        public float Intensity;
        public ImpactSource Source;
    }
}
