// Stand-in for BONELAB's Il2CppSLZ.Marrow (the game's NPCs, projectiles and combat): the members the mod hooks and reads.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Events;

namespace Il2CppSLZ.Marrow.AI
{
    public class AIBrain : MonoBehaviour
    {
        public bool isDead;
    }
}

namespace Il2CppSLZ.Marrow
{
    public class Projectile : MonoBehaviour
    {
        public UnityEvent<Collider, Vector3, Vector3> onCollision = new UnityEvent<Collider, Vector3, Vector3>();

        private void Awake() { }
    }
}

namespace Il2CppSLZ.Marrow.Combat
{
    public class Attack
    {
        public Collider collider;
        public Vector3 origin;
    }
}

namespace Il2CppSLZ.Marrow.PuppetMasta
{
    public class SubBehaviourHealth
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void TakeDamage(int m, Combat.Attack attack) { }
    }
}
