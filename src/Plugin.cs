/*
 * Plugin entry point: Awake publishes this instance and its logger as statics, loads settings
 * through ArmoryConfig, then applies four Harmony patch classes under one Harmony id. OnDestroy
 * removes those patches again.
 */
using BepInEx;
using BepInEx.Logging;
using BlackridgeArmory.Config;
using BlackridgeArmory.Patches;
using HarmonyLib;

namespace BlackridgeArmory
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("REPOLib")]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.veldatix.blackridgearmory";
        public const string PluginName = "Blackridge Armory";
        public const string PluginVersion = "1.0.1";

        internal static Plugin Instance { get; private set; } = null!;
        internal static ManualLogSource Log { get; private set; } = null!;

        private Harmony? _harmony;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            ArmoryConfig.Initialize(Config);
            // The Harmony instance is keyed by PluginGuid, so UnpatchSelf in OnDestroy removes
            // only patches made under this id and leaves other mods' patches alone.
            _harmony = new Harmony(PluginGuid);

            _harmony.PatchAll(typeof(StatsManagerPatches));
            _harmony.PatchAll(typeof(ItemGunPatches));
            _harmony.PatchAll(typeof(ItemAttributesPatches));
            _harmony.PatchAll(typeof(ShopManagerPatches));

            Log.LogInfo($"{PluginName} v{PluginVersion} initialized (Preset: {ArmoryConfig.Preset.Value}).");
        }

        private void OnDestroy()
        {
            // The null-conditional covers the case where Awake threw before the Harmony instance
            // was created; there is then nothing to undo.
            _harmony?.UnpatchSelf();
        }
    }
}
