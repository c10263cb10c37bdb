/*
 * Surface helpers: one builds a rotation facing into a surface with a random spin about the
 * normal, and the other pushes a point out along a normal.
 */
using UnityEngine;

namespace BloodLab.Utilities
{
    public static class SurfaceUtils
    {
        public static Quaternion AlignToNormal(Vector3 normal)
        {
            if (normal.sqrMagnitude < 0.0001f)
                normal = Vector3.up;

            normal.Normalize();
            // Near-vertical normals use world forward as the up hint, because LookRotation needs
            // an up vector that is not parallel to its forward.
            Vector3 forward = Mathf.Abs(Vector3.Dot(normal, Vector3.up)) > 0.95f ? Vector3.forward : Vector3.up;
            Quaternion baseRotation = Quaternion.LookRotation(-normal, forward);

            float randomZSpin = UnityEngine.Random.Range(0f, 360f);
            return baseRotation * Quaternion.Euler(0f, 0f, randomZSpin);
        }

        public static Vector3 SafeOffset(Vector3 point, Vector3 normal, float distance = 0.01f)
        {
            return point + normal.normalized * distance;
        }
    }
}
