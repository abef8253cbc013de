/*
 * Binds the plug-in's settings: global switches for the stabilizer and effects, a balance preset,
 * and for each weapon a set of entries keyed by weapon id whose defaults come from that weapon's
 * definition. Initialize must run before anything else here, because the properties are null until
 * then and GetWeapon reads a dictionary that only Initialize fills. The effective-value helpers
 * scale a definition's shots, recoil and price by the preset, read on every call, so a changed
 * preset applies on the next call.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BlackridgeArmory.Weapons;

namespace BlackridgeArmory.Config;

internal enum BalancePreset
{
    Balanced,
    Arcade,
    Hardcore
}

/// <summary>
/// The per-weapon entries, bound in the section named by the weapon's ConfigSectionName.
/// </summary>
internal sealed class WeaponConfigEntries
{
    public ConfigEntry<bool> Enabled { get; }
    public ConfigEntry<int> Damage { get; }
    public ConfigEntry<float> FireCooldown { get; }
    public ConfigEntry<float> Spread { get; }
    public ConfigEntry<int> MaxInShop { get; }

    /// <summary>
    /// Keys are the property names, such as Damage, and the defaults are the definition's own
    /// values, so a file without these lines gives the weapon as defined.
    /// </summary>
    public WeaponConfigEntries(ConfigFile config, WeaponDefinition definition)
    {
        var section = definition.ConfigSectionName;
        Enabled = config.Bind(section, nameof(Enabled), true, $"Whether the {definition.DisplayName} is built and sold.");
        Damage = config.Bind(section, nameof(Damage), definition.EnemyDamage, "Enemy damage per bullet or pellet.");
        FireCooldown = config.Bind(section, nameof(FireCooldown), definition.ShootCooldown, "Seconds between shots; also the full-auto repeat interval.");
        Spread = config.Bind(section, nameof(Spread), definition.Spread, "Random spread of each shot.");
        MaxInShop = config.Bind(section, nameof(MaxInShop), definition.MaxAmountInShop, "How many the shop offers; 0 or less keeps it out of the shop.");
    }
}

/// <summary>
/// Every setting of the plug-in, bound through BepInEx's config file.
/// </summary>
internal static class ArmoryConfig
{
    private static readonly Dictionary<string, WeaponConfigEntries> Weapons = new();

    public static ConfigEntry<BalancePreset> Preset { get; private set; } = null!;
    public static ConfigEntry<bool> EnableStrengthSwayStabilizer { get; private set; } = null!;
    public static ConfigEntry<float> StabilizerDamping { get; private set; } = null!;
    public static ConfigEntry<bool> ApplyStabilizerToVanillaGuns { get; private set; } = null!;
    public static ConfigEntry<bool> EnableAnimatedActions { get; private set; } = null!;
    public static ConfigEntry<bool> EnableShellEjection { get; private set; } = null!;
    public static ConfigEntry<float> WeaponAudioVolume { get; private set; } = null!;

    public static void Initialize(ConfigFile config)
    {
        Preset = config.Bind("General", nameof(Preset), BalancePreset.Balanced, "Balance preset: Balanced, Arcade (more shots, less recoil, cheaper) or Hardcore (fewer shots, more recoil, dearer).");
        EnableStrengthSwayStabilizer = config.Bind("Stabilizer", nameof(EnableStrengthSwayStabilizer), true, "Damp the spin of a held gun.");
        StabilizerDamping = config.Bind("Stabilizer", nameof(StabilizerDamping), 0.5f, "How strongly the spin is damped, 0 to 1.");
        ApplyStabilizerToVanillaGuns = config.Bind("Stabilizer", nameof(ApplyStabilizerToVanillaGuns), false, "Also stabilize the game's own guns.");
        EnableAnimatedActions = config.Bind("Effects", nameof(EnableAnimatedActions), true, "Move the slide, pump or bolt after each shot.");
        EnableShellEjection = config.Bind("Effects", nameof(EnableShellEjection), true, "Eject shell casings.");
        WeaponAudioVolume = config.Bind("Effects", nameof(WeaponAudioVolume), 1.0f, "Volume of the weapons' sounds.");

        // Cleared first so that a second Initialize rebinds every weapon against the new file
        // rather than keeping the old entries.
        Weapons.Clear();
        foreach (var definition in WeaponCatalog.All)
        {
            Weapons[definition.Id] = new WeaponConfigEntries(config, definition);
        }
    }

    /// <summary>
    /// Throws KeyNotFoundException for an id that was not in WeaponCatalog.All when Initialize ran.
    /// </summary>
    public static WeaponConfigEntries GetWeapon(string id) => Weapons[id];

    /// <summary>
    /// Rounds half away from zero and never goes below one: 3 shots under Arcade is 4.5, which
    /// gives 5; 1 shot under Hardcore is 0.75, which gives 1.
    /// </summary>
    public static int GetEffectiveShots(WeaponDefinition definition) =>
        Math.Max(1, (int)Math.Round(definition.ShotsPerCharge * Scale(1f, 1.5f, 0.75f), MidpointRounding.AwayFromZero));

    /// <summary>
    /// Arcade takes recoil to 60 % and Hardcore to 125 %: a recoil of 10 becomes 6 or 12.5.
    /// </summary>
    public static float GetEffectiveRecoil(WeaponDefinition definition) => definition.RecoilForce * Scale(1f, 0.6f, 1.25f);

    public static float GetEffectivePriceMultiplier(WeaponDefinition definition) => definition.PriceMultiplier * Scale(1f, 0.75f, 1.3f);

    /// <summary>
    /// A preset value that no enum member names counts as Balanced.
    /// </summary>
    private static float Scale(float balanced, float arcade, float hardcore) => Preset.Value switch
    {
        BalancePreset.Arcade => arcade,
        BalancePreset.Hardcore => hardcore,
        _ => balanced
    };
}
