/*
 * Builds four random splat textures and hands out one at random per request. Reload fills only
 * empty slots or those whose texture was destroyed, since Unity objects compare equal to null once
 * destroyed, so repeated calls keep existing textures. GetRandom returns null until Initialize has
 * run.
 */
using UnityEngine;

namespace BloodLab.Blood
{
    public static class BloodTextureLibrary
    {
        private const int TextureSize = 64;
        private static readonly Texture2D[] _textures = new Texture2D[4];

        public static void Initialize()
        {
            Reload();
        }

        // Rebuilds the textures that are missing or were destroyed; the others stay.
        public static void Reload()
        {
            for (int i = 0; i < _textures.Length; i++)
            {
                if (_textures[i] == null) _textures[i] = CreateSplat();
            }
        }

        public static Texture2D GetRandom()
        {
            return _textures[Random.Range(0, _textures.Length)];
        }

        // A dark red splat: opaque in the middle, fading to transparent at a wobbly edge.
        private static Texture2D CreateSplat()
        {
            Texture2D texture = new Texture2D(TextureSize, TextureSize) { name = "BloodLab_Splat", hideFlags = HideFlags.HideAndDontSave };
            // Int Range excludes its maximum, so a splat gets 3 to 7 lobes.
            float lobes = Random.Range(3, 8);
            float phase = Random.Range(0f, 6.28f);
            float wobble = Random.Range(0.08f, 0.2f);
            float half = TextureSize / 2f;

            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float dx = (x + 0.5f - half) / half;
                    float dy = (y + 0.5f - half) / half;
                    float edge = 0.7f * (1f + wobble * System.MathF.Sin(System.MathF.Atan2(dy, dx) * lobes + phase));
                    // Alpha is 1 within 60% of the edge radius and fades linearly to 0 at it: with
                    // edge 0.7, distance 0.56 gives 0.14 / 0.28 = 0.5.
                    float alpha = Mathf.Clamp01((edge - System.MathF.Sqrt(dx * dx + dy * dy)) / (edge * 0.4f));
                    texture.SetPixel(x, y, new Color(0.35f, 0.02f, 0.02f, alpha));
                }
            }

            texture.Apply();
            return texture;
        }
    }
}
