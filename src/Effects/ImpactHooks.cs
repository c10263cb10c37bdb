/*
 * Harmony hooks that turn projectile collisions and health damage into ImpactData records and pass
 * them to the effect manager through a queue that is drained on the main thread. Projectile hits
 * are caught by adding a listener to each projectile's collision event when the projectile wakes.
 * Damage hits patch TakeDamage and rebuild a hit point from the attack origin and collider.
 * MainThreadDispatcher is the lock-guarded queue in between, emptied each frame from the mod's
 * OnUpdate.
 */
using HarmonyLib;
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace BloodLab.Effects
{
    public static class ImpactHooks
    {
        /// <summary>
        /// First casts a ray from the origin toward the collider's bounds centre, reaching 1 unit
        /// past it, and uses the hit only if the first collider struck is this one. Otherwise it
        /// takes the collider's closest point to the origin, with a normal pointing from the origin
        /// to that point, or the collider's up axis when the two coincide.
        /// </summary>
        private static void ResolveMeleeHitPoint(Vector3 origin, Collider col, out Vector3 point, out Vector3 normal)
        {
            Vector3 center = col.bounds.center;
            Vector3 dir = (center - origin);

            if (dir.sqrMagnitude > 0.0001f &&
                Physics.Raycast(origin, dir.normalized, out RaycastHit hit, dir.magnitude + 1.0f) &&
                hit.collider == col)
            {
                point = hit.point;
                normal = hit.normal;
                return;
            }

            point = col.ClosestPoint(origin);
            normal = (point - origin).sqrMagnitude > 0.0001f ? (point - origin).normalized : col.transform.up;
        }

        private static bool IsLivingTarget(Collider hitCollider)
        {
            AIBrain brain = hitCollider.GetComponentInParent<AIBrain>();
            return brain != null && !brain.isDead;
        }

        [HarmonyPatch(typeof(Il2CppSLZ.Marrow.Projectile), "Awake")]
        public static class ProjectileAwakePatch
        {
            public static void Postfix(Il2CppSLZ.Marrow.Projectile __instance)
            {
                try
                {
                    if (__instance == null || __instance.onCollision == null) return;

                    // The lambda is cast to a System.Action with the event's three parameters so
                    // that it matches the listener signature. One listener is added each time a
                    // projectile runs Awake.
                    __instance.onCollision.AddListener((System.Action<Collider, Vector3, Vector3>)((hitCollider, worldPoint, normal) =>
                    {
                        try
                        {
                            if (hitCollider == null) return;

                            // Uses the projectile's forward as the travel direction, or the
                            // reversed surface normal if the projectile object is already
                            // destroyed.
                            Vector3 dir = __instance != null ? __instance.transform.forward : -normal;

                            ImpactData data = new ImpactData
                            {
                                Position = worldPoint,
                                Normal = normal,
                                Direction = dir,
                                HitCollider = hitCollider,
                                HitObject = hitCollider.gameObject,
                                IsLivingEntity = IsLivingTarget(hitCollider),
                                Intensity = 1f,
                                Source = ImpactSource.Projectile
                            };

                            MainThreadDispatcher.Enqueue(() => BloodLab.Blood.BloodEffectManager.HandleImpact(data));
                        }
                        catch (System.Exception ex)
                        {
                            MelonLoader.MelonLogger.Error("[BloodLab] cant process projectile impact: " + ex);
                        }
                    }));
                }
                catch (System.Exception e)
                {
                    MelonLoader.MelonLogger.Error("[BloodLab] failed to hook Projectile.Awake: " + e);
                }
            }
        }

        [HarmonyPatch(typeof(Il2CppSLZ.Marrow.PuppetMasta.SubBehaviourHealth), "TakeDamage")]
        public static class TakeDamagePatch
        {
            public static void Postfix(Il2CppSLZ.Marrow.PuppetMasta.SubBehaviourHealth __instance, int m, Il2CppSLZ.Marrow.Combat.Attack attack)
            {
                try
                {
                    Collider col = attack.collider;
                    if (col == null) return;

                    Vector3 worldPoint;
                    Vector3 normal;
                    ResolveMeleeHitPoint(attack.origin, col, out worldPoint, out normal);
                    // The direction runs from the attack origin to the hit point. If the two
                    // coincide, it falls back to the reversed normal.
                    Vector3 dir = (worldPoint - attack.origin).sqrMagnitude > 0.0001f ? (worldPoint - attack.origin).normalized : -normal;

                    ImpactData data = new ImpactData
                    {
                        Position = worldPoint,
                        Normal = normal,
                        Direction = dir,
                        HitCollider = col,
                        HitObject = col.gameObject,
                        IsLivingEntity = true,
                        Intensity = Mathf.Clamp01(m / 25f),
                        Source = ImpactSource.Melee
                    };

                    MainThreadDispatcher.Enqueue(() => BloodLab.Blood.BloodEffectManager.HandleImpact(data));
                }
                catch (System.Exception e)
                {
                    MelonLoader.MelonLogger.Error("[BloodLab] melee damage failed to process: " + e);
                }
            }
        }
    }

    public static class MainThreadDispatcher
    {
        private static readonly System.Collections.Generic.Queue<System.Action> _queue = new System.Collections.Generic.Queue<System.Action>();
        private static readonly object _lock = new object();

        public static void Enqueue(System.Action action)
        {
            if (action == null) return;
            lock (_lock) { _queue.Enqueue(action); }
        }

        public static void ProcessQueue()
        {
            while (true)
            {
                System.Action action;
                lock (_lock)
                {
                    // The lock is held only while one action is taken, and the action runs outside
                    // it. An action can therefore enqueue more work, which this same loop runs
                    // before it returns.
                    if (_queue.Count == 0) break;
                    action = _queue.Dequeue();
                }

                try { action(); }
                catch (System.Exception e) { MelonLoader.MelonLogger.Error("[BloodLab] queued action failed: " + e); }
            }
        }
    }
}
