/*
 * Holds a fixed set of five weapon definitions and a lookup from prefab name to definition. All is
 * built in declaration order and exposed as a read-only list. A private dictionary derived from it
 * during static initialization serves TryGetByPrefabName. Each entry pairs identity and asset file
 * names with shop limits, damage and handling numbers, and local-space offsets for the muzzle,
 * ejection port, battery and visual pivot.
 */
using System.Collections.Generic;
using BlackridgeArmory.Assets;
using UnityEngine;

namespace BlackridgeArmory.Weapons
{
    /// <summary>
    /// All members are static and there is no setup call; the lookup is ready from the first access
    /// of any member.
    /// </summary>
    internal static class WeaponCatalog
    {
        /// <summary>
        /// The five entries are in a fixed order that also runs in rising PriceMultiplier (0.95,
        /// 1.55, 1.70, 2.15, 2.55). Each fire mode appears once, paired with an animation:
        /// SemiAuto, FullAuto and ThreeRoundBurst use ReciprocatingSlide, PumpAction uses
        /// PumpForend, and BoltAction uses BoltCycle. Every entry sets MaxAmountInShop to 1, while
        /// MaxInRun is 3 for the first three and 2 for the last two. Only the SPAS-12 uses
        /// casing_shotgun.brmesh and fires more than one pellet (8).
        /// </summary>
        public static readonly IReadOnlyList<WeaponDefinition> All = new List<WeaponDefinition>
        {
            new()
            {
                // BurstShotInterval is 0 for every mode except ThreeRoundBurst (0.075 on the
                // M4A1). ShootCooldown runs from 0.115 s on the AK-47, the same value as
                // TacticalFireController's default AutoFireInterval, to 1.35 s on the AWM; if each
                // shot waits out the cooldown, that is about 8.7 versus 0.74 shots per second.
                // ActionSfxFile is null where no action sound is set, and TacticalVisualEffects
                // checks its own field of that name with string.IsNullOrEmpty, so null and empty
                // are treated alike there. EmojiFallback values are cast from raw integers to
                // SemiFunc.emojiIcon.
                Id = "deagle",
                ConfigSectionName = "DesertEagle50",
                PrefabName = "Item Gun Blackridge DesertEagle50",
                DisplayName = "Desert Eagle .50",
                Description = "Heavy .50 AE stainless hand cannon. Compact, affordable, and hits hard enough to stagger charging creatures.",
                BodyMeshFile = "deagle_body.brmesh",
                ActionMeshFile = "deagle_action.brmesh",
                CasingMeshFile = "casing_rifle.brmesh",
                ShootSfxFile = "sfx_deagle_shot.wav",
                ActionSfxFile = null,
                FireMode = FireMode.SemiAuto,
                ActionAnimation = ActionAnimationType.ReciprocatingSlide,
                ShopVolume = SemiFunc.itemVolume.small,
                EmojiFallback = (SemiFunc.emojiIcon)23,
                PriceMultiplier = 0.95f,
                MaxInRun = 3,
                MaxAmountInShop = 1,
                EnemyDamage = 115,
                PlayerDamage = 85,
                PelletsPerShot = 1,
                ShotsPerCharge = 10,
                ShootCooldown = 0.28f,
                BurstShotInterval = 0f,
                Spread = 0.55f,
                Range = 42f,
                RecoilForce = 6.2f,
                CameraShake = 1.25f,
                SoundAlertRadius = 24f,
                EnemyStunTime = 2.0f,
                EnemyStunType = EnemyType.Medium,
                EnemyImpact = HurtCollider.BreakImpact.Medium,
                EnemyHitForce = 18f,
                EnemyHitTorque = 6f,
                PhysImpact = HurtCollider.BreakImpact.Medium,
                PhysHitForce = 12f,
                VisualScale = 1.22f,
                Mass = 1.6f,
                MuzzleLocalPos = new Vector3(0f, 0.042f, 0.200f),
                EjectionLocalPos = new Vector3(0.02f, 0.046f, 0.015f),
                BatteryLocalPos = new Vector3(0f, 0.088f, -0.025f),
                VisualPivotOffset = new Vector3(0f, -0.012f, -0.035f),
                ActionRecoilDistance = 0.052f,
                TracerColor = new Color(1f, 0.82f, 0.35f, 1f),
                MuzzleLightColor = new Color(1f, 0.72f, 0.28f, 1f),
                MuzzleLightIntensity = 3.2f,
                CasingScale = 0.95f
            },
            new()
            {
                Id = "ak47",
                ConfigSectionName = "AK47",
                PrefabName = "Item Gun Blackridge AK47",
                DisplayName = "AK-47",
                Description = "Full-auto 7.62mm assault rifle with lacquered wood furniture. Hold trigger for sustained automatic fire.",
                BodyMeshFile = "ak47_body.brmesh",
                ActionMeshFile = "ak47_action.brmesh",
                CasingMeshFile = "casing_rifle.brmesh",
                ShootSfxFile = "sfx_ak47_shot.wav",
                ActionSfxFile = null,
                FireMode = FireMode.FullAuto,
                ActionAnimation = ActionAnimationType.ReciprocatingSlide,
                ShopVolume = SemiFunc.itemVolume.medium,
                EmojiFallback = (SemiFunc.emojiIcon)23,
                PriceMultiplier = 1.55f,
                MaxInRun = 3,
                MaxAmountInShop = 1,
                EnemyDamage = 55,
                PlayerDamage = 45,
                PelletsPerShot = 1,
                ShotsPerCharge = 28,
                ShootCooldown = 0.115f,
                BurstShotInterval = 0f,
                Spread = 1.15f,
                Range = 58f,
                RecoilForce = 4.2f,
                CameraShake = 0.90f,
                SoundAlertRadius = 28f,
                EnemyStunTime = 0.95f,
                EnemyStunType = EnemyType.Light,
                EnemyImpact = HurtCollider.BreakImpact.Medium,
                EnemyHitForce = 12f,
                EnemyHitTorque = 4f,
                PhysImpact = HurtCollider.BreakImpact.Light,
                PhysHitForce = 9f,
                VisualScale = 1.12f,
                Mass = 2.4f,
                MuzzleLocalPos = new Vector3(0f, 0.030f, 0.452f),
                EjectionLocalPos = new Vector3(0.024f, 0.035f, 0.055f),
                BatteryLocalPos = new Vector3(0f, 0.088f, -0.025f),
                VisualPivotOffset = new Vector3(0f, -0.012f, -0.05f),
                ActionRecoilDistance = 0.068f,
                TracerColor = new Color(1f, 0.68f, 0.24f, 1f),
                MuzzleLightColor = new Color(1f, 0.58f, 0.18f, 1f),
                MuzzleLightIntensity = 3.0f,
                CasingScale = 1.15f
            },
            new()
            {
                Id = "m4a1",
                ConfigSectionName = "M4A1",
                PrefabName = "Item Gun Blackridge M4A1",
                DisplayName = "M4A1 Carbine",
                Description = "Precision 3-round burst tactical carbine fitted with holographic red-dot sight and vertical foregrip.",
                BodyMeshFile = "m4a1_body.brmesh",
                ActionMeshFile = "m4a1_action.brmesh",
                CasingMeshFile = "casing_rifle.brmesh",
                ShootSfxFile = "sfx_m4a1_shot.wav",
                ActionSfxFile = null,
                FireMode = FireMode.ThreeRoundBurst,
                ActionAnimation = ActionAnimationType.ReciprocatingSlide,
                ShopVolume = SemiFunc.itemVolume.medium,
                EmojiFallback = (SemiFunc.emojiIcon)23,
                PriceMultiplier = 1.70f,
                MaxInRun = 3,
                MaxAmountInShop = 1,
                EnemyDamage = 60,
                PlayerDamage = 48,
                PelletsPerShot = 1,
                ShotsPerCharge = 24,
                ShootCooldown = 0.360f,
                BurstShotInterval = 0.075f,
                Spread = 0.40f,
                Range = 68f,
                RecoilForce = 3.4f,
                CameraShake = 0.78f,
                SoundAlertRadius = 24f,
                EnemyStunTime = 1.35f,
                EnemyStunType = EnemyType.Medium,
                EnemyImpact = HurtCollider.BreakImpact.Medium,
                EnemyHitForce = 11f,
                EnemyHitTorque = 3.5f,
                PhysImpact = HurtCollider.BreakImpact.Light,
                PhysHitForce = 8.5f,
                VisualScale = 1.12f,
                Mass = 2.2f,
                MuzzleLocalPos = new Vector3(0f, 0.032f, 0.430f),
                EjectionLocalPos = new Vector3(0.024f, 0.035f, 0.064f),
                BatteryLocalPos = new Vector3(0f, 0.125f, -0.025f),
                VisualPivotOffset = new Vector3(0f, -0.014f, -0.045f),
                ActionRecoilDistance = 0.048f,
                TracerColor = new Color(1f, 0.90f, 0.62f, 1f),
                MuzzleLightColor = new Color(1f, 0.85f, 0.55f, 1f),
                MuzzleLightIntensity = 2.8f,
                CasingScale = 1.05f
            },
            new()
            {
                Id = "spas12",
                ConfigSectionName = "SPAS12",
                PrefabName = "Item Gun Blackridge SPAS12",
                DisplayName = "SPAS-12",
                Description = "Heavy 12-gauge combat shotgun firing 8 tight buckshot pellets with brutal close-quarters knockback.",
                BodyMeshFile = "spas12_body.brmesh",
                ActionMeshFile = "spas12_action.brmesh",
                CasingMeshFile = "casing_shotgun.brmesh",
                ShootSfxFile = "sfx_spas12_shot.wav",
                ActionSfxFile = "sfx_spas12_pump.wav",
                FireMode = FireMode.PumpAction,
                ActionAnimation = ActionAnimationType.PumpForend,
                ShopVolume = SemiFunc.itemVolume.medium,
                EmojiFallback = (SemiFunc.emojiIcon)24,
                PriceMultiplier = 2.15f,
                MaxInRun = 2,
                MaxAmountInShop = 1,
                EnemyDamage = 42,
                PlayerDamage = 26,
                PelletsPerShot = 8,
                ShotsPerCharge = 7,
                ShootCooldown = 0.64f,
                BurstShotInterval = 0f,
                Spread = 5.2f,
                Range = 24f,
                RecoilForce = 10.5f,
                CameraShake = 1.85f,
                SoundAlertRadius = 34f,
                EnemyStunTime = 3.2f,
                EnemyStunType = EnemyType.Heavy,
                EnemyImpact = HurtCollider.BreakImpact.Heavy,
                EnemyHitForce = 28f,
                EnemyHitTorque = 10f,
                PhysImpact = HurtCollider.BreakImpact.Heavy,
                PhysHitForce = 20f,
                VisualScale = 1.10f,
                Mass = 2.8f,
                MuzzleLocalPos = new Vector3(0f, 0.037f, 0.590f),
                EjectionLocalPos = new Vector3(0.025f, 0.030f, 0.078f),
                BatteryLocalPos = new Vector3(0f, 0.115f, 0.020f),
                VisualPivotOffset = new Vector3(0f, -0.015f, -0.11f),
                ActionRecoilDistance = 0.085f,
                TracerColor = new Color(1f, 0.45f, 0.14f, 1f),
                MuzzleLightColor = new Color(1f, 0.48f, 0.12f, 1f),
                MuzzleLightIntensity = 4.2f,
                CasingScale = 1.15f
            },
            new()
            {
                Id = "awm",
                ConfigSectionName = "AWM338",
                PrefabName = "Item Gun Blackridge AWM338",
                DisplayName = "AWM .338",
                Description = "Bolt-action anti-materiel sniper rifle. Massive armor-piercing rounds capable of dropping heavy creatures at long range.",
                BodyMeshFile = "awm_body.brmesh",
                ActionMeshFile = "awm_action.brmesh",
                CasingMeshFile = "casing_rifle.brmesh",
                ShootSfxFile = "sfx_awm_shot.wav",
                ActionSfxFile = "sfx_awm_bolt.wav",
                FireMode = FireMode.BoltAction,
                ActionAnimation = ActionAnimationType.BoltCycle,
                ShopVolume = SemiFunc.itemVolume.large,
                EmojiFallback = (SemiFunc.emojiIcon)24,
                PriceMultiplier = 2.55f,
                MaxInRun = 2,
                MaxAmountInShop = 1,
                EnemyDamage = 420,
                PlayerDamage = 150,
                PelletsPerShot = 1,
                ShotsPerCharge = 5,
                ShootCooldown = 1.35f,
                BurstShotInterval = 0f,
                Spread = 0.08f,
                Range = 115f,
                RecoilForce = 12.0f,
                CameraShake = 2.10f,
                SoundAlertRadius = 42f,
                EnemyStunTime = 3.6f,
                EnemyStunType = EnemyType.VeryHeavy,
                EnemyImpact = HurtCollider.BreakImpact.Heavy,
                EnemyHitForce = 38f,
                EnemyHitTorque = 14f,
                PhysImpact = HurtCollider.BreakImpact.Heavy,
                PhysHitForce = 28f,
                VisualScale = 1.08f,
                Mass = 3.2f,
                MuzzleLocalPos = new Vector3(0f, 0.034f, 0.576f),
                EjectionLocalPos = new Vector3(0.025f, 0.038f, 0.050f),
                BatteryLocalPos = new Vector3(0f, 0.082f, -0.155f),
                VisualPivotOffset = new Vector3(0f, -0.018f, -0.085f),
                ActionRecoilDistance = 0.085f,
                TracerColor = new Color(0.55f, 0.94f, 1f, 1f),
                MuzzleLightColor = new Color(0.95f, 0.88f, 0.65f, 1f),
                MuzzleLightIntensity = 4.6f,
                CasingScale = 1.45f
            }
        };

        /// <summary>
        /// This field must stay below All. Static field initializers run in textual order, so
        /// BuildLookup here sees All already filled. If it were placed above All, the foreach would
        /// meet a null list and throw, failing the type initializer on first use of WeaponCatalog.
        /// </summary>
        private static readonly Dictionary<string, WeaponDefinition> ByPrefabName = BuildLookup();

        /// <summary>
        /// Runs once, on first use of the class; the resulting dictionary is private and only read
        /// afterwards.
        /// </summary>
        private static Dictionary<string, WeaponDefinition> BuildLookup()
        {
            // Uses the default string comparer, so lookups are ordinal and case-sensitive: "item
            // gun blackridge ak47" would not match the AK-47 entry.
            var lookup = new Dictionary<string, WeaponDefinition>();
            foreach (var weapon in All)
            {
                // Indexer assignment rather than Add: if two entries shared a PrefabName, the
                // later one would silently replace the earlier. All five PrefabNames here are
                // distinct.
                lookup[weapon.PrefabName] = weapon;
            }

            return lookup;
        }

        /// <summary>
        /// Returns true and the matching definition on an exact prefab-name match. On a miss it
        /// returns false and sets definition to its default value, so callers must check the result
        /// before using it.
        /// </summary>
        public static bool TryGetByPrefabName(string prefabName, out WeaponDefinition definition)
        {
            // The ! only silences the nullable warning for the miss case. A null prefabName makes
            // Dictionary.TryGetValue throw ArgumentNullException.
            return ByPrefabName.TryGetValue(prefabName, out definition!);
        }
    }
}
