/*
 * A pooled ground decal: a textured quad set just off a surface and aligned to its normal. It
 * scales up toward a target size and releases itself to the effect manager once a period passes
 * without growth. PlaceOnGround starts it at zero scale, Grow raises the target and restarts the
 * timer, and Update moves the visual size toward the target before releasing on expiry. The mesh
 * and shader setup follow the same shared, cached scheme as BloodDroplet.
 */
using UnityEngine;

namespace BloodLab.Stain
{
    [MelonLoader.RegisterTypeInIl2Cpp]
    public class BloodStain : MonoBehaviour
    {
        private static Mesh _sharedQuadMesh;
        private static Shader _cachedShader;
        private static bool _shaderResolved;

        private MeshRenderer _renderer;
        private MaterialPropertyBlock _propertyBlock;
        private float _timer;
        private float _lifetime;
        private float _targetSize;
        private float _visualSize;

        public BloodStain(System.IntPtr ptr) : base(ptr) { }

        public Vector3 WorldPosition => transform.position;

        private void Awake()
        {
            EnsureSharedMesh();

            MeshFilter meshFilter = GetComponent<MeshFilter>();
            if (meshFilter == null) meshFilter = gameObject.AddComponent<MeshFilter>();
            meshFilter.sharedMesh = _sharedQuadMesh;

            _renderer = GetComponent<MeshRenderer>();
            if (_renderer == null) _renderer = gameObject.AddComponent<MeshRenderer>();

            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _renderer.receiveShadows = false;

            Shader shader = ResolveWorkingShader();
            if (shader != null)
            {
                _renderer.sharedMaterial = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
            }

            _propertyBlock = new MaterialPropertyBlock();
        }

        public void PlaceOnGround(Vector3 worldPosition, Vector3 groundNormal, Texture2D texture, float startSize)
        {
            transform.SetParent(Blood.BloodEffectManager.RootTransform, true);
            // Lifting the quad 0.006 along the normal keeps it just above the surface instead of
            // coplanar with it.
            transform.position = BloodLab.Utilities.SurfaceUtils.SafeOffset(worldPosition, groundNormal, 0.006f);
            transform.rotation = BloodLab.Utilities.SurfaceUtils.AlignToNormal(groundNormal);

            _visualSize = 0f;
            _targetSize = startSize;
            // Starting at zero scale makes the stain spread from nothing as Update moves the
            // visual size toward startSize.
            transform.localScale = Vector3.zero;

            // Unlike the droplet, this sets no colour, so the texture keeps whatever colour the
            // material provides.
            if (texture != null && _renderer != null && _renderer.sharedMaterial != null)
            {
                _propertyBlock.Clear();
                _renderer.GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetTexture("_MainTex", texture);

                _renderer.SetPropertyBlock(_propertyBlock);
            }

            _timer = 0f;
            // The lifetime is fixed at 60 seconds and counts from the most recent placement or
            // growth.
            _lifetime = 60f;
        }

        public void Grow(float amount, float maxSize)
        {
            // This call never shrinks the target and never pushes it past maxSize. For example,
            // target 0.3 with amount 0.2 and max 0.4 gives 0.4, while a target already above
            // maxSize stays where it is.
            float newSize = Mathf.Min(_targetSize + amount, maxSize);
            _targetSize = Mathf.Max(_targetSize, newSize);
            // Every call resets the timer, so a stain that keeps being fed stays alive.
            _timer = 0f;
        }

        private void Update()
        {
            if (this == null) return;

            try
            {
                if (!Mathf.Approximately(_visualSize, _targetSize))
                {
                    // The step is the preference value times 0.1 per second. For example, a speed
                    // of 2 moves the size 0.2 per second, so growing from 0 to 0.4 takes 2
                    // seconds. Only X and Y are scaled, because the quad is flat in Z.
                    _visualSize = Mathf.MoveTowards(_visualSize, _targetSize, Configuration.BloodLabPreferences.StainGrowthSpeed.Value * Time.deltaTime * 0.1f);
                    transform.localScale = new Vector3(_visualSize, _visualSize, 1f);
                }

                _timer += Time.deltaTime;
                if (_timer >= _lifetime)
                {
                    Blood.BloodEffectManager.ReleaseStain(this);
                }
            }
            catch { }
        }

        private static Shader ResolveWorkingShader()
        {
            if (_shaderResolved) return _cachedShader;
            _shaderResolved = true;

            string[] candidates =
            {
                "Sprites/Default", "Unlit/Transparent", "Unlit/Texture", "UI/Default"
            };

            foreach (string name in candidates)
            {
                Shader s = Shader.Find(name);
                if (s != null) { _cachedShader = s; return _cachedShader; }
            }

            Renderer anyRenderer = FindObjectOfType<Renderer>();
            if (anyRenderer != null && anyRenderer.sharedMaterial != null && anyRenderer.sharedMaterial.shader != null)
            {
                _cachedShader = anyRenderer.sharedMaterial.shader;
                return _cachedShader;
            }

            _shaderResolved = false;
            return null;
        }

        private static void EnsureSharedMesh()
        {
            if (_sharedQuadMesh != null) return;

            _sharedQuadMesh = new Mesh { name = "BloodLab_StainQuadMesh", hideFlags = HideFlags.HideAndDontSave };
            _sharedQuadMesh.vertices = new Vector3[]
            {
                new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f),
                new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f)
            };
            _sharedQuadMesh.uv = new Vector2[]
            {
                new Vector2(0, 0), new Vector2(1, 0),
                new Vector2(1, 1), new Vector2(0, 1)
            };
            _sharedQuadMesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
            _sharedQuadMesh.RecalculateNormals();
            _sharedQuadMesh.RecalculateBounds();
        }
    }
}
