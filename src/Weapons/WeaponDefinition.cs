/*
 * Holds the data for one catalog weapon: its identity and text, asset file names, run and shop
 * limits, damage and fire timing, hit behaviour, and the positions, scale and colors the factory
 * applies when it turns a donor gun into this weapon. Every string starts empty instead of null,
 * except ActionSfxFile, which may be null. The factory turns a null ActionSfxFile into an empty
 * string when it copies it to the visual effects.
 */
using BlackridgeArmory.Assets;
using UnityEngine;

namespace BlackridgeArmory.Weapons;

internal sealed class WeaponDefinition
{
    public string Id { get; set; } = string.Empty;
    public string ConfigSectionName { get; set; } = string.Empty;
    /// <summary>
    /// Used as the name of both the cloned GameObject and the Item asset. The display-name patch
    /// looks weapons up by this value.
    /// </summary>
    public string PrefabName { get; set; } = string.Empty;
    public string DisplayName { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;

    public FireMode FireMode { get; set; }

    public string BodyMeshFile { get; set; } = string.Empty;
    public string ActionMeshFile { get; set; } = string.Empty;
    public string CasingMeshFile { get; set; } = string.Empty;
    public string ShootSfxFile { get; set; } = string.Empty;
    public string? ActionSfxFile { get; set; }
    public ActionAnimationType ActionAnimation { get; set; }

    public SemiFunc.itemVolume ShopVolume { get; set; }
    public SemiFunc.emojiIcon EmojiFallback { get; set; }

    /// <summary>
    /// The factory does not read this value directly; it passes the whole definition to
    /// ArmoryConfig.GetEffectivePriceMultiplier and uses the result.
    /// </summary>
    public float PriceMultiplier { get; set; }
    public int MaxInRun { get; set; }
    public int MaxAmountInShop { get; set; }

    public int EnemyDamage { get; set; }
    public int PlayerDamage { get; set; }
    /// <summary>
    /// Becomes ItemGun.numberOfBullets. The shot count per charge reaches the gun through
    /// ArmoryConfig.GetEffectiveShots.
    /// </summary>
    public int PelletsPerShot { get; set; }
    public int ShotsPerCharge { get; set; }

    public float ShootCooldown { get; set; }
    public float BurstShotInterval { get; set; }

    public float Spread { get; set; }
    public float Range { get; set; }
    public float RecoilForce { get; set; }
    public float CameraShake { get; set; }
    public float SoundAlertRadius { get; set; }
    public float EnemyStunTime { get; set; }
    public EnemyType EnemyStunType { get; set; }

    public HurtCollider.BreakImpact EnemyImpact { get; set; }
    public float EnemyHitForce { get; set; }
    public float EnemyHitTorque { get; set; }
    public HurtCollider.BreakImpact PhysImpact { get; set; }
    public float PhysHitForce { get; set; }

    /// <summary>
    /// Scales the visual root, so MuzzleLocalPos, EjectionLocalPos, BatteryLocalPos and the
    /// collider are given in unscaled mesh units. VisualPivotOffset is multiplied by this scale
    /// before it is applied.
    /// </summary>
    public float VisualScale { get; set; }
    public float Mass { get; set; }
    public Vector3 MuzzleLocalPos { get; set; }
    public Vector3 EjectionLocalPos { get; set; }
    public Vector3 BatteryLocalPos { get; set; }
    public Vector3 VisualPivotOffset { get; set; }
    public float ActionRecoilDistance { get; set; }

    public Color TracerColor { get; set; }
    public Color MuzzleLightColor { get; set; }
    public float MuzzleLightIntensity { get; set; }
    public float CasingScale { get; set; }
}
