/*
 * Checks that the plug-in loads, patches and unpatches, and that its configuration shapes the
 * weapons. It covers three paths: a reload of the plug-in in the shared host, a separate run of
 * the example program with its own config file, and preset scaling read straight from
 * ArmoryConfig. Tests in the "game" collection share the host and the static config. Because of
 * that, any value a test changes is put back in a finally block.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using BlackridgeArmory.Config;
using BlackridgeArmory.Example;
using BlackridgeArmory.Weapons;
using HarmonyLib;
using Xunit;

namespace BlackridgeArmory.Tests;

/// <summary>
/// xUnit runs tests of one collection one after another, which the shared host, config and captured
/// output need.
/// </summary>
[Collection("game")]
public sealed class LoadingTests
{
    /// <summary>
    /// These methods must each carry a Harmony postfix owned by the plug-in while it is loaded.
    /// </summary>
    private static readonly MethodBase[] PatchedMethods =
    {
        AccessTools.Method(typeof(StatsManager), nameof(StatsManager.Start)),
        AccessTools.Method(typeof(ItemGun), nameof(ItemGun.Start)),
        AccessTools.Method(typeof(ItemGun), nameof(ItemGun.Shoot)),
        AccessTools.Method(typeof(ItemGun), nameof(ItemGun.MuzzleFlash)),
        AccessTools.Method(typeof(ItemAttributes), nameof(ItemAttributes.GetItemNameLocalized)),
        AccessTools.Method(typeof(ShopManager), nameof(ShopManager.GetAllItemsFromStatsManager))
    };

    /// <summary>
    /// A method passes only if GetPatchInfo finds patches on it and one of their postfixes has the
    /// plug-in's GUID as owner.
    /// </summary>
    private static bool AllPatched() =>
        PatchedMethods.All(method => Harmony.GetPatchInfo(method)?.Postfixes.Any(patch => patch.owner == Plugin.PluginGuid) == true);

    [Fact]
    public void PluginBindsConfigPatchesAndUnpatchesOnDestroy()
    {
        Assert.True(AllPatched());

        // Destroying the manager object must remove every patch, leaving no owner on any listed
        // method.
        UnityEngine.Object.Destroy(Host.Manager);
        Assert.All(PatchedMethods, method => Assert.Empty(Harmony.GetPatchInfo(method).Owners));

        // Earlier output is dropped so the assertion below sees only what the reload logs.
        GameFixture.TakeOutput();
        Host.LoadPlugin();
        Assert.Contains("[Info: Blackridge Armory] Blackridge Armory v1.0.1 initialized (Preset: Balanced).", GameFixture.TakeOutput());
        Assert.True(AllPatched());
        // The reload writes the config file under the working directory, with per-weapon sections
        // and default values.
        var file = File.ReadAllText("BepInEx/config/com.veldatix.blackridgearmory.cfg");
        Assert.Contains("[AWM338]", file);
        Assert.Contains("WeaponAudioVolume = 1", file);
    }

    /// <summary>The example as a user starts it, in a folder whose config file sets Hardcore,
    /// the AK-47's damage, a disabled AWM and a damage that does not parse.</summary>
    [Fact]
    public void ConfigFileShapesTheGuns()
    {
        // A fresh temporary folder is the process's working directory, so the relative config path
        // resolves to the file written here and no other run's file.
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx/config"));
        File.WriteAllText(Path.Combine(folder, "BepInEx/config/com.veldatix.blackridgearmory.cfg"),
            "[General]\nPreset = Hardcore\n[AK47]\nDamage = 77\n[AWM338]\nEnabled = false\n[DesertEagle50]\nDamage = abc\n");
        var start = new ProcessStartInfo("dotnet", $"\"{Path.GetFullPath("BlackridgeArmory.Example.dll")}\"")
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var example = Process.Start(start)!;
        example.StandardInput.Write("spawn AK-47\nfire 0.05\nspawn Desert Eagle .50\nfire 0.05\n");
        // Closing input ends the command list, so the example exits and ReadToEnd returns.
        example.StandardInput.Close();
        var output = example.StandardOutput.ReadToEnd();
        example.WaitForExit();

        // Hardcore: 28 × 0.75 = 21 shots a charge, so one shot drains 100 / 21.
        Assert.Contains("AK47(Clone) fired 1 x 77, battery 95.24", output);
        // The unparsable Desert Eagle damage is reported, yet the gun still fires, with 115.
        Assert.Contains("DesertEagle50(Clone) fired 1 x 115,", output);
        Assert.Contains("DesertEagle50.Damage: 'abc' does not parse", output);
        // The disabled AWM is skipped when weapons load and is never listed.
        Assert.Contains("Skipping disabled weapon: AWM .338", output);
        Assert.DoesNotContain("AWM .338:", output);
    }

    [Fact]
    public void PresetsScaleShotsRecoilAndPrice()
    {
        var ak = WeaponCatalog.All.Single(weapon => weapon.Id == "ak47");
        var spas = WeaponCatalog.All.Single(weapon => weapon.Id == "spas12");
        try
        {
            ArmoryConfig.Preset.Value = BalancePreset.Balanced;
            // Balanced is the base: 28 shots, recoil 4.2, price multiplier 1.55.
            Assert.Equal((28, 4.2f, 1.55f), (ArmoryConfig.GetEffectiveShots(ak), ArmoryConfig.GetEffectiveRecoil(ak), ArmoryConfig.GetEffectivePriceMultiplier(ak)));
            ArmoryConfig.Preset.Value = BalancePreset.Arcade;
            // Arcade scales the base: 28 × 1.5 = 42 shots, 4.2 × 0.6 = 2.52 recoil and 1.55 × 0.75
            // = 1.1625 price.
            Assert.Equal(42, ArmoryConfig.GetEffectiveShots(ak));
            Assert.Equal(11, ArmoryConfig.GetEffectiveShots(spas));
            Assert.Equal(2.52f, ArmoryConfig.GetEffectiveRecoil(ak), 4);
            Assert.Equal(1.1625f, ArmoryConfig.GetEffectivePriceMultiplier(ak), 4);
            ArmoryConfig.Preset.Value = BalancePreset.Hardcore;
            // Hardcore gives 28 × 0.75 = 21 shots, 4.2 × 1.25 = 5.25 recoil and 1.55 × 1.3 = 2.015
            // price.
            Assert.Equal(21, ArmoryConfig.GetEffectiveShots(ak));
            // A weapon with zero shots per charge still gets at least one shot.
            Assert.Equal(1, ArmoryConfig.GetEffectiveShots(new WeaponDefinition { ShotsPerCharge = 0 }));
            Assert.Equal(5.25f, ArmoryConfig.GetEffectiveRecoil(ak), 4);
            Assert.Equal(2.015f, ArmoryConfig.GetEffectivePriceMultiplier(ak), 4);
        }
        finally
        {
            // The preset is static and shared with the other tests, so it is reset even when an
            // assertion fails.
            ArmoryConfig.Preset.Value = BalancePreset.Balanced;
        }
    }
}
