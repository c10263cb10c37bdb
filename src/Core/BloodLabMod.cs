/*
 * Mod entry point. On load it registers the three custom MonoBehaviours with the Il2Cpp runtime.
 * It then initializes preferences, the texture library, the effect manager and the menu in that
 * order, and finally applies every Harmony patch in the assembly. Each frame it drains the
 * main-thread queue that the patches fill, and each scene load reloads the blood textures. An
 * exception during startup is logged and skips every step after it, so later systems can be left
 * uninitialized.
 */
using MelonLoader;
using HarmonyLib;

[assembly: MelonInfo(typeof(BloodLab.Core.BloodLabMod), "BloodLab", "1.0.0", "Unknown")]
[assembly: MelonGame("Stress Level Zero", "BONELAB")]

namespace BloodLab.Core
{
    public class BloodLabMod : MelonMod
    {
        private Harmony _harmony;

        public override void OnInitializeMelon()
        {
            try
            {
                MelonLogger.Msg("[BloodLab] starting initialization...");

                // Each type is registered only if it is not already known, which avoids a
                // duplicate registration. The types must be known to Il2Cpp before any component
                // of them is created.
                if (!Il2CppInterop.Runtime.Injection.ClassInjector.IsTypeRegisteredInIl2Cpp<Stain.BloodStain>())
                {
                    Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<Stain.BloodStain>();
                }

                if (!Il2CppInterop.Runtime.Injection.ClassInjector.IsTypeRegisteredInIl2Cpp<Droplet.BloodDroplet>())
                {
                    Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<Droplet.BloodDroplet>();
                }

                if (!Il2CppInterop.Runtime.Injection.ClassInjector.IsTypeRegisteredInIl2Cpp<Droplet.BleedWound>())
                {
                    Il2CppInterop.Runtime.Injection.ClassInjector.RegisterTypeInIl2Cpp<Droplet.BleedWound>();
                }
                MelonLogger.Msg("[BloodLab] classes registered");

                Configuration.BloodLabPreferences.Initialize();
                MelonLogger.Msg("[BloodLab] preferences initialized");

                Blood.BloodTextureLibrary.Initialize();
                MelonLogger.Msg("[BloodLab] texture library initialized");

                Blood.BloodEffectManager.Initialize();
                MelonLogger.Msg("[BloodLab] effect manager initialized");

                Configuration.BloodLabBoneMenu.Setup();
                MelonLogger.Msg("[BloodLab] bone menu initialized");

                // Patching comes last so that no hook can call into the preferences or the effect
                // manager before they are set up.
                _harmony = new Harmony("com.bloodlab.mod");
                _harmony.PatchAll();
                MelonLogger.Msg("[BloodLab] patches applied");

                MelonLogger.Msg("[BloodLab] initialized");
            }
            catch (System.Exception e)
            {
                MelonLogger.Error("[BloodLab] error initializing: " + e);
            }
        }

        public override void OnUpdate()
        {
            Effects.MainThreadDispatcher.ProcessQueue();
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            try { Blood.BloodTextureLibrary.Reload(); }
            catch (System.Exception e) { MelonLogger.Error("[BloodLab] couldnt reload textures: " + e); }
        }
    }
}
