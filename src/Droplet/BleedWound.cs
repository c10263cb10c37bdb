/*
 * Keeps emitting blood droplets from a point fixed to a moving transform, for a limited time.
 * Begin stores the hit in the tracked transform's local space. Update advances two timers, and on
 * each bleed interval EmitTick maps the point back to world space and launches pooled droplets.
 * The object destroys itself when bleeding is disabled, when the tracked transform is gone, or
 * once the duration plus the start delay has passed.
 */
using UnityEngine;

namespace BloodLab.Droplet
{
    [MelonLoader.RegisterTypeInIl2Cpp]
    public class BleedWound : MonoBehaviour
    {
        private Transform _trackedTransform;
        private Vector3 _localOffset;
        private Transform _ignoreRoot;

        private float _elapsed;
        private float _tickTimer;
        private float _intensity;
        private float _startDelay;
        private float _forcedPoolMaxSize;

        public BleedWound(System.IntPtr ptr) : base(ptr) { }

        public void Begin(Transform trackedTransform, Vector3 initialWorldPosition, Transform ignoreRoot, float intensity, float startDelay = 0f, float forcedPoolMaxSize = -1f)
        {
            _trackedTransform = trackedTransform;
            _ignoreRoot = ignoreRoot;
            _intensity = intensity;
            _elapsed = 0f;
            _startDelay = Mathf.Max(0f, startDelay);
            _forcedPoolMaxSize = forcedPoolMaxSize;
            // The tick timer starts at the delay, and a tick fires once it reaches the interval.
            // With a delay of 0 the first tick waits one full interval, while a delay of 0.5 with
            // an interval of 0.3 emits on the first frame. The delay also lengthens the total
            // bleed time checked in Update.
            _tickTimer = _startDelay;

            if (_trackedTransform != null) _localOffset = _trackedTransform.InverseTransformPoint(initialWorldPosition);
        }

        private void Update()
        {
            if (this == null) return;
            if (!Configuration.BloodLabPreferences.EnableBleeding.Value || _trackedTransform == null)
            {
                Destroy(gameObject);
                return;
            }

            _elapsed += Time.deltaTime;
            _tickTimer += Time.deltaTime;

            if (_elapsed >= (Configuration.BloodLabPreferences.BleedDurationSeconds.Value + _startDelay))
            {
                Destroy(gameObject);
                return;
            }

            if (_tickTimer >= Configuration.BloodLabPreferences.BleedIntervalSeconds.Value)
            {
                _tickTimer = 0f;
                EmitTick();
            }
        }

        private void EmitTick()
        {
            Vector3 worldSpawn = _trackedTransform.TransformPoint(_localOffset);
            float poolCap = _forcedPoolMaxSize > 0f ? _forcedPoolMaxSize : Configuration.BloodLabPreferences.BleedPoolMaxSize.Value;

            // Multiplies the per-tick preference by the intensity clamped to 0.5–2, then keeps the
            // result between 1 and 10. For example, 4 per tick gives 8 at intensity 3 and 2 at
            // intensity 0.1.
            int droplets = Mathf.Clamp(Mathf.RoundToInt(Configuration.BloodLabPreferences.BleedDropletsPerTick.Value * Mathf.Clamp(_intensity, 0.5f, 2f)), 1, 10);

            for (int i = 0; i < droplets; i++)
            {
                BloodDroplet d = Blood.BloodEffectManager.GetDropletFromPool();
                d.PoolMaxSizeOverride = poolCap;
                Vector3 dir = (Vector3.down * 1.1f + UnityEngine.Random.insideUnitSphere * 0.7f).normalized;
                float speed = UnityEngine.Random.Range(0.4f, 1.3f);
                d.Launch(worldSpawn, dir, speed, _ignoreRoot);
            }
        }
    }
}
