/*
 * A pooled, camera-facing textured quad that flies under physics and reports a landing point when
 * it reaches a surface. Launch parents it under the effect manager's root, turns it toward the
 * main camera and sets its velocity. Update then either expires it after its lifetime or
 * ray-checks the segment moved since the last frame, while OnTriggerEnter catches contacts. Both
 * paths skip characters and moving rigidbodies and go through Land, which reports once per launch
 * and returns the droplet to the pool.
 */
using Il2CppSLZ.Marrow.AI;
using UnityEngine;

namespace BloodLab.Droplet
{
    [MelonLoader.RegisterTypeInIl2Cpp]
    public class BloodDroplet : MonoBehaviour
    {
        private static Mesh _sharedQuadMesh;
        private static Shader _cachedShader;
        private static bool _shaderResolved;

        private Rigidbody _rb;
        private SphereCollider _collider;
        private MeshRenderer _renderer;
        private MaterialPropertyBlock _propertyBlock;

        private float _timer;
        private float _lifetime;
        private bool _hasLanded;
        private Vector3 _lastPosition;

        /// <summary>
        /// Passed to HandleDropletLanded when the droplet lands. BleedWound sets it per droplet
        /// from its forced or configured pool cap, and -1 is the default.
        /// </summary>
        public float PoolMaxSizeOverride = -1f;

        public BloodDroplet(System.IntPtr ptr) : base(ptr) { }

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

            Shader bestShader = ResolveWorkingShader();
            if (bestShader != null)
            {
                // Each droplet gets its own material instance. HideAndDontSave keeps that instance
                // hidden and unaffected by scene changes. If no shader is found, the renderer
                // keeps whatever material it already has.
                _renderer.sharedMaterial = new Material(bestShader) { hideFlags = HideFlags.HideAndDontSave };
            }

            _propertyBlock = new MaterialPropertyBlock();

            _collider = GetComponent<SphereCollider>();
            if (_collider == null) _collider = gameObject.AddComponent<SphereCollider>();
            // A small trigger sphere raises OnTriggerEnter without pushing anything, so landing is
            // decided in code rather than by collision response.
            _collider.radius = 0.03f;
            _collider.isTrigger = true;

            _rb = GetComponent<Rigidbody>();
            if (_rb == null) _rb = gameObject.AddComponent<Rigidbody>();
            _rb.useGravity = true;
            _rb.mass = 0.001f;
            _rb.drag = 0.3f;
        }

        public void SetTexture(Texture2D texture)
        {
            // The texture is applied through a property block, so droplets can show different
            // textures without creating new materials. Nothing is applied when no shader was
            // found.
            if (texture != null && _renderer != null && _renderer.sharedMaterial != null)
            {
                _propertyBlock.Clear();
                _renderer.GetPropertyBlock(_propertyBlock);

                _propertyBlock.SetTexture("_MainTex", texture);
                _propertyBlock.SetColor("_Color", Color.white);

                _renderer.SetPropertyBlock(_propertyBlock);
            }
        }

        public void Launch(Vector3 position, Vector3 direction, float speed, Transform ignoreRoot)
        {
            // worldPositionStays keeps the world placement while reparenting. _lastPosition is
            // then matched to the new position so that the first path check sees no travel from
            // the droplet's previous use.
            transform.SetParent(Blood.BloodEffectManager.RootTransform, true);
            transform.position = position;
            _lastPosition = position;

            if (Camera.main != null)
            {
                Vector3 lookDir = (Camera.main.transform.position - transform.position).normalized;
                transform.rotation = Quaternion.LookRotation(lookDir);
            }

            transform.localScale = Vector3.one * Configuration.BloodLabPreferences.DropletVisualScale.Value;
            _collider.enabled = true;
            _rb.velocity = direction.normalized * speed;

            _timer = 0f;
            _hasLanded = false;
            _lifetime = Configuration.BloodLabPreferences.DropletLifetime.Value;
        }

        private void Update()
        {
            if (this == null || _hasLanded) return;

            _timer += Time.deltaTime;
            if (_timer >= _lifetime)
            {
                Blood.BloodEffectManager.ReleaseDroplet(this);
                return;
            }

            CheckPathForLanding();
            _lastPosition = transform.position;
        }

        private void CheckPathForLanding()
        {
            Vector3 currentPos = transform.position;
            Vector3 travel = currentPos - _lastPosition;
            // The extra 0.03 equals the collider radius, so the ray also reaches a surface that
            // the sphere's leading edge is touching.
            float dist = travel.magnitude + 0.03f;

            if (dist < 0.001f) return;

            // With almost no travel the ray points down, so a nearly still droplet can still find
            // the floor beneath it.
            Vector3 dir = travel.sqrMagnitude > 0.0001f ? travel.normalized : Vector3.down;

            if (Physics.Raycast(_lastPosition, dir, out RaycastHit hit, dist))
            {
                // A character hit ends the check for this frame without landing, and the droplet
                // keeps flying.
                if (IsCharacterCollider(hit.collider)) return;
                Land(hit.point, hit.normal);
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (this == null || _hasLanded || other == null) return;
            if (IsCharacterCollider(other)) return;

            Vector3 closest = other.ClosestPoint(transform.position);
            // The normal points from the collider's surface toward the droplet. If the droplet's
            // centre sits on the surface, the normal falls back to world up.
            Vector3 normal = (transform.position - closest).sqrMagnitude > 0.0001f ? (transform.position - closest).normalized : Vector3.up;
            Land(closest, normal);
        }

        private void Land(Vector3 point, Vector3 normal)
        {
            if (_hasLanded) return;
            _hasLanded = true;

            Blood.BloodEffectManager.HandleDropletLanded(point, normal, PoolMaxSizeOverride);
            Blood.BloodEffectManager.ReleaseDroplet(this);
        }

        private static bool IsCharacterCollider(Collider col)
        {
            // A collider counts as a character if it is under an AIBrain, is on the EnemyColliders
            // layer (when that layer exists), or belongs to a non-kinematic rigidbody. As a
            // result, droplets land only on static or kinematic geometry.
            if (col.GetComponentInParent<AIBrain>() != null) return true;

            int enemyLayer = LayerMask.NameToLayer("EnemyColliders");
            if (enemyLayer >= 0 && col.gameObject.layer == enemyLayer) return true;

            Rigidbody targetRb = col.attachedRigidbody;
            if (targetRb != null && !targetRb.isKinematic) return true;

            return false;
        }

        private static Shader ResolveWorkingShader()
        {
            // A shader that is found stays cached for the whole process. If nothing is found, the
            // flag is cleared so the next droplet tries again.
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

            _sharedQuadMesh = new Mesh { name = "BloodLab_DropletQuadMesh", hideFlags = HideFlags.HideAndDontSave };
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
            // Builds a unit quad centred on the origin, with UVs covering the whole texture, so
            // the transform's scale alone sets the on-screen size.
            _sharedQuadMesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
            _sharedQuadMesh.RecalculateNormals();
            _sharedQuadMesh.RecalculateBounds();
        }
    }
}
