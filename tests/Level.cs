/*
 * Test fixture that starts the mod once and gives each test its own floor and NPC. The static
 * constructor loads the BloodLab assembly, creates the MelonMod type named by its MelonInfo
 * attribute and runs OnInitializeMelon with console output captured into StartLog. Each new Level
 * destroys the previous floor and NPC and then builds new ones 100 further along x. Run advances
 * time in 1/60 s frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using MelonLoader;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BloodLab.Tests
{
    // The mod started once, as MelonLoader starts it; each test's floor and NPC, far from the last ones.
    public class Level
    {
        public static readonly MelonMod Mod;
        public static readonly string StartLog;
        private static Level _last;
        private static int _count;

        public readonly Vector3 Origin;
        public readonly BoxCollider Floor;
        public readonly AIBrain Brain;
        public readonly BoxCollider Body;

        static Level()
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            Console.SetOut(log);
            Mod = (MelonMod)Activator.CreateInstance(Assembly.Load("BloodLab").GetCustomAttribute<MelonInfoAttribute>().SystemType);
            Mod.OnInitializeMelon();
            // The real console is restored whether or not anything was written.
            Console.SetOut(console);
            StartLog = log.ToString();
        }

        public Level()
        {
            if (_last != null)
            {
                Object.Destroy(_last.Floor.gameObject);
                Object.Destroy(_last.Brain.gameObject);
                // Two frames let the destroys take effect before the new objects exist.
                Run(0.02f);
            }
            _last = this;
            // Origins fall at x 100, 200 and so on, well outside Near's 50 window of each other.
            Origin = new Vector3(100f * ++_count, 0f, 0f);
            Floor = Box("Floor", Origin + new Vector3(0f, -0.1f, 0f), new Vector3(10f, 0.2f, 10f));
            Brain = new GameObject("Npc").AddComponent<AIBrain>();
            Body = Box("Torso", Origin + new Vector3(0f, 1.2f, 0f), new Vector3(0.4f, 0.6f, 0.3f));
            // The NPC object stays at the world origin, so keeping the local position leaves the
            // torso where it was placed.
            Body.transform.SetParent(Brain.transform, false);
        }

        public static BoxCollider Box(string name, Vector3 position, Vector3 size)
        {
            BoxCollider box = new GameObject(name).AddComponent<BoxCollider>();
            box.transform.position = position;
            box.size = size;
            return box;
        }

        public static void Run(float seconds)
        {
            // Each frame calls the mod's OnUpdate before Time advances. Run(0.02) runs two
            // iterations, at t 0 and t 0.0167.
            for (float t = 0f; t < seconds; t += 1f / 60f)
            {
                Mod.OnUpdate();
                Time.RunFrame(1f / 60f);
            }
        }

        public static void Shoot(Collider target)
        {
            // Aims at the face of the collider on the -z side and invokes onCollision directly,
            // with no physics step.
            Vector3 point = target.ClosestPoint(target.transform.position - Vector3.forward);
            new GameObject("Bullet").AddComponent<Projectile>().onCollision.Invoke(target, point, -Vector3.forward);
        }

        // This level's live objects of a kind.
        public T[] Near<T>() where T : Component
        {
            return Object.FindObjectsOfType<T>().Where(c => Math.Abs(c.transform.position.x - Origin.x) < 50f).ToArray();
        }
    }
}
