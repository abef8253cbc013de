/*
 * xUnit tests that check, against a shared game fixture, that the armory registers its guns with
 * the shop, builds spawned guns from its own components and shipped assets, and rejects bad asset
 * files. The tests read static state left by the fixture's startup: registered items, the shop's
 * item list and the StatsManager item dictionary. They therefore depend on that startup having run
 * once before any test.
 */
using System;
using System.IO;
using System.Linq;
using BlackridgeArmory.Assets;
using BlackridgeArmory.Example;
using BlackridgeArmory.Weapons;
using UnityEngine;
using Xunit;

namespace BlackridgeArmory.Tests;

/// <summary>
/// Tests in one xUnit collection share the fixture and never run in parallel with each other, which
/// matters because they all touch the same static game state.
/// </summary>
[Collection("game")]
public sealed class RegistrationTests
{
    private readonly GameFixture _fixture;

    public RegistrationTests(GameFixture fixture) => _fixture = fixture;

    [Fact]
    public void StartRegistersFiveGunsThatTheShopListsOnce()
    {
        Assert.Equal(5, WeaponPrefabFactory.RegisteredItems.Count);
        foreach (var definition in WeaponCatalog.All)
        {
            var item = Assert.Single(Host.Shop.potentialItems, candidate => Host.NameOf(candidate) == definition.DisplayName);
            // For example, a multiplier of 2 expects a minimum of 9 and a maximum of max(9.5, 10)
            // = 10. A multiplier of 0.1 clamps to a minimum of 1 and a maximum of 1.5. Values are
            // compared to 4 decimal places.
            var min = Math.Max(1f, 4.5f * definition.PriceMultiplier);
            Assert.Equal(min, item.value!.valueMin, 4);
            Assert.Equal(Math.Max(min + 0.5f, 5f * definition.PriceMultiplier), item.value.valueMax, 4);
        }

        // A second StatsManager starting up must not register the guns again, so the count stays
        // at 5 and the shop lists 6 entries: the five guns plus one other item.
        new GameObject("Second StatsManager").AddComponent<StatsManager>();
        Host.Wait(Host.FrameTime);
        Host.Shop.GetAllItemsFromStatsManager();
        Assert.Equal(5, WeaponPrefabFactory.RegisteredItems.Count);
        Assert.Equal(6, Host.Shop.potentialItems.Count);
    }

    [Fact]
    public void RegistrationWaitsForAGunDonor()
    {
        // The fixture first started with no gun present. It logged a retry, registered nothing and
        // created no vault, and Vault() being non-null shows that a later start succeeded.
        Assert.Contains("Could not locate a vanilla ItemGun donor prefab yet; will retry on next StatsManager init.", _fixture.NoGunLog);
        Assert.Equal(0, _fixture.RegisteredWithoutGun);
        Assert.False(_fixture.VaultWithoutGun);
        Assert.NotNull(GameFixture.Vault());
    }

    [Fact]
    public void SpawnedGunIsABlackridgeGun()
    {
        var gun = Host.Spawn("AK-47")!;
        Assert.Equal("AK-47", gun.GetComponent<ItemAttributes>().GetItemNameLocalized());
        Assert.NotNull(gun.GetComponent<TacticalFireController>());
        Assert.NotNull(gun.GetComponent<TacticalVisualEffects>());
        Assert.True(gun.GetComponent<SwayStabilizer>().IsBlackridgeWeapon);
        var collider = Assert.Single(gun.gameObject.GetComponentsInChildren<BoxCollider>(true));
        Assert.Equal("WeaponCollider", collider.name);
        Assert.Equal(new[] { collider.transform }, gun.GetComponent<PhysGrabObject>().colliders);
        // The clone deals 55 damage while the vanilla handgun keeps 35, so per-weapon changes must
        // land on copied prefabs and not on the donor.
        Assert.Equal(55, gun.bulletPrefab.GetComponent<ItemGunBullet>().hurtCollider.enemyDamage);
        Assert.Equal(0.15f, gun.bulletPrefab.GetComponent<ItemGunBullet>().shootLine.endColor.a);
        Assert.Equal(3.0f, gun.muzzleFlashPrefab.GetComponent<ItemGunMuzzleFlash>().shootLight.intensity);
        Assert.Equal(35, StatsManager.instance.itemDictionary["Item Gun Handgun"].prefab!.Prefab!.GetComponent<ItemGun>()
            .bulletPrefab.GetComponent<ItemGunBullet>().hurtCollider.enemyDamage);
    }

    [Fact]
    public void WeaponIsBuiltFromTheShippedAssets()
    {
        var gun = Host.Spawn("SPAS-12")!;
        var meshes = gun.gameObject.GetComponentsInChildren<MeshFilter>(true).ToDictionary(filter => filter.name);
        Assert.Equal(24, meshes["BodyMesh"].sharedMesh.vertices.Length);
        Assert.Equal("spas12_action", meshes["ActionMesh"].sharedMesh.name);
        var material = meshes["BodyMesh"].GetComponent<MeshRenderer>().sharedMaterial;
        Assert.Equal(("Blackridge_polymer", "Standard"), (material.name, material.shader.name));
        Assert.Equal("sfx_spas12_shot", gun.soundShoot!.Sounds[0].name);
    }

    [Fact]
    public void MissingOrMalformedAssetsFail()
    {
        var bad = MeshLoader.AssetPath("malformed.brmesh");
        // The file starts with header bytes but its body is too short, so reading runs past the
        // end. The plain text written next lacks the header and is rejected as invalid data.
        File.WriteAllBytes(bad, new byte[] { (byte)'B', (byte)'R', (byte)'M', (byte)'S', 5, 0, 0, 0, 1 });
        try
        {
            Assert.Throws<EndOfStreamException>(() => MeshLoader.Load("malformed.brmesh"));
            File.WriteAllText(bad, "OBJ 1 2 3");
            Assert.Throws<InvalidDataException>(() => MeshLoader.Load("malformed.brmesh"));
        }
        finally
        {
            // The file is deleted even when an assertion fails, so no malformed file stays among
            // the assets.
            File.Delete(bad);
        }

        Assert.Throws<FileNotFoundException>(() => MeshLoader.Load("missing.brmesh"));
        // This drains earlier captured output, so the check below sees only what LoadWav writes.
        GameFixture.TakeOutput();
        // Unlike meshes, a missing sound returns null and logs a warning instead of throwing.
        Assert.Null(AudioLoader.LoadWav("missing.wav"));
        Assert.Contains("[Warning: Blackridge Armory] Could not load sound 'missing.wav'", GameFixture.TakeOutput());
    }
}
