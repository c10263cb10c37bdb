// The host's part: loads BloodLab as MelonLoader does, builds a small level on the stand-in engine and plays the game's hits.
using System.Reflection;
using BloodLab.Droplet;
using BloodLab.Stain;
using Il2CppSLZ.Marrow;
using Il2CppSLZ.Marrow.AI;
using Il2CppSLZ.Marrow.Combat;
using Il2CppSLZ.Marrow.PuppetMasta;
using MelonLoader;
using UnityEngine;

// Locates the mod's entry class from the assembly-level MelonInfo attribute and creates it with
// its parameterless constructor; only the attribute's SystemType is read.
MelonInfoAttribute info = Assembly.Load("BloodLab").GetCustomAttribute<MelonInfoAttribute>();
MelonMod mod = (MelonMod)System.Activator.CreateInstance(info.SystemType);
mod.OnInitializeMelon();
mod.OnSceneWasLoaded(0, "Example");

GameObject floor = new GameObject("Floor");
floor.transform.position = new Vector3(0f, -0.1f, 0f);
floor.AddComponent<BoxCollider>().size = new Vector3(10f, 0.2f, 10f);

GameObject npc = new GameObject("Npc");
npc.AddComponent<AIBrain>();
GameObject torso = new GameObject("Torso");
torso.transform.SetParent(npc.transform, false);
torso.transform.position = new Vector3(0f, 1.2f, 0f);
BoxCollider body = torso.AddComponent<BoxCollider>();
body.size = new Vector3(0.4f, 0.6f, 0.3f);

Projectile bullet = new GameObject("Bullet").AddComponent<Projectile>();
bullet.onCollision.Invoke(body, new Vector3(0f, 1.3f, -0.15f), new Vector3(0f, 0f, -1f));
// A second hit through the damage path, with the attack's origin 0.8 units to the torso's side.
new SubBehaviourHealth().TakeDamage(20, new Attack { collider = body, origin = new Vector3(0.8f, 1.1f, 0f) });

// 180 frames of 1/60 s simulate three seconds, and the mod updates before each engine frame.
for (int frame = 0; frame < 180; frame++)
{
    mod.OnUpdate();
    Time.RunFrame(1f / 60f);
}

foreach (BloodStain stain in Object.FindObjectsOfType<BloodStain>())
{
    System.Console.WriteLine($"stain at {stain.WorldPosition}, size {stain.transform.localScale.x:F2}");
}
System.Console.WriteLine($"bleed wounds alive: {Object.FindObjectsOfType<BleedWound>().Length}");
