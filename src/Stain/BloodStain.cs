using UnityEngine;

namespace BloodLab.Stain
{
    [MelonLoader.RegisterTypeInIl2Cpp]
    public class BloodStain : MonoBehaviour
    {
        private static UnityEngine.Mesh _sharedQuadMesh;
        private static UnityEngine.Shader _cachedShader;
        private static bool _shaderResolved;

        private UnityEngine.MeshRenderer _renderer;
        private UnityEngine.MaterialPropertyBlock _propertyBlock;
        private float _timer;
        private float _lifetime;
        private float _targetSize;
        private float _visualSize;

        public BloodStain(System.IntPtr ptr) : base(ptr) { }

        public UnityEngine.Vector3 WorldPosition => transform.position;

        private void Awake()
        {
            EnsureSharedMesh();

            UnityEngine.MeshFilter meshFilter = GetComponent<UnityEngine.MeshFilter>();
            if (meshFilter == null) meshFilter = gameObject.AddComponent<UnityEngine.MeshFilter>();
            meshFilter.sharedMesh = _sharedQuadMesh;

            _renderer = GetComponent<UnityEngine.MeshRenderer>();
            if (_renderer == null) _renderer = gameObject.AddComponent<UnityEngine.MeshRenderer>();

            _renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _renderer.receiveShadows = false;

            UnityEngine.Shader shader = ResolveWorkingShader();
            if (shader != null)
            {
                _renderer.sharedMaterial = new UnityEngine.Material(shader) { hideFlags = UnityEngine.HideFlags.HideAndDontSave };
            }

            _propertyBlock = new UnityEngine.MaterialPropertyBlock();
        }

        public void PlaceOnGround(UnityEngine.Vector3 worldPosition, UnityEngine.Vector3 groundNormal, UnityEngine.Texture2D texture, float startSize)
        {
            transform.SetParent(Blood.BloodEffectManager.RootTransform, true);
            transform.position = BloodLab.Utilities.SurfaceUtils.SafeOffset(worldPosition, groundNormal, 0.006f);
            transform.rotation = BloodLab.Utilities.SurfaceUtils.AlignToNormal(groundNormal);

            _visualSize = 0f;
            _targetSize = startSize;
            transform.localScale = UnityEngine.Vector3.zero;

            if (texture != null && _renderer != null && _renderer.sharedMaterial != null)
            {
                _propertyBlock.Clear();
                _renderer.GetPropertyBlock(_propertyBlock);
                _propertyBlock.SetTexture("_MainTex", texture);

                _renderer.SetPropertyBlock(_propertyBlock);
            }

            _timer = 0f;
            _lifetime = 60f;
        }

        public void Grow(float amount, float maxSize)
        {
            float newSize = Mathf.Min(_targetSize + amount, maxSize);
            _targetSize = Mathf.Max(_targetSize, newSize);
            _timer = 0f;
        }

        private void Update()
        {
            if (this == null) return;

            try
            {
                if (!Mathf.Approximately(_visualSize, _targetSize))
                {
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

        private static UnityEngine.Shader ResolveWorkingShader()
        {
            if (_shaderResolved) return _cachedShader;
            _shaderResolved = true;

            string[] candidates =
            {
                "Sprites/Default", "Unlit/Transparent", "Unlit/Texture", "UI/Default"
            };

            foreach (string name in candidates)
            {
                UnityEngine.Shader s = UnityEngine.Shader.Find(name);
                if (s != null) { _cachedShader = s; return _cachedShader; }
            }

            UnityEngine.Renderer anySprite = FindObjectOfType<UnityEngine.Renderer>();
            if (anySprite != null && anySprite.sharedMaterial != null && anySprite.sharedMaterial.shader != null)
            {
                _cachedShader = anySprite.sharedMaterial.shader;
                return _cachedShader;
            }

            _shaderResolved = false;
            return null;
        }

        private static void EnsureSharedMesh()
        {
            if (_sharedQuadMesh != null) return;

            _sharedQuadMesh = new UnityEngine.Mesh { name = "BloodLab_StainQuadMesh", hideFlags = UnityEngine.HideFlags.HideAndDontSave };
            _sharedQuadMesh.vertices = new UnityEngine.Vector3[]
            {
                new UnityEngine.Vector3(-0.5f, -0.5f, 0f), new UnityEngine.Vector3(0.5f, -0.5f, 0f),
                new UnityEngine.Vector3(0.5f, 0.5f, 0f), new UnityEngine.Vector3(-0.5f, 0.5f, 0f)
            };
            _sharedQuadMesh.uv = new UnityEngine.Vector2[]
            {
                new UnityEngine.Vector2(0, 0), new UnityEngine.Vector2(1, 0),
                new UnityEngine.Vector2(1, 1), new UnityEngine.Vector2(0, 1)
            };
            _sharedQuadMesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
            _sharedQuadMesh.RecalculateNormals();
            _sharedQuadMesh.RecalculateBounds();
        }
    }
}
