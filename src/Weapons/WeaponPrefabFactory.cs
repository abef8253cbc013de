/*
 * Turns a vanilla gun found in the game's item dictionary into each enabled catalog weapon.
 * TryRegisterAll chooses the donor, the shared material and the dry-fire sound once, then calls
 * BuildAndRegisterWeapon for every definition. Each build clones the donor prefab into a hidden
 * vault object, reads the donor's measurements, disables or strips its visuals and solid
 * colliders, adds the loaded meshes and one box collider, and retunes the gun, bullet, flash,
 * sounds and price. It then adds the Blackridge components and registers the result through
 * REPOLib. The _initialized flag and the _registeredItems list are the shared state, and the shop
 * patch reads that list.
 */
using System;
using System.Collections.Generic;
using BlackridgeArmory.Assets;
using BlackridgeArmory.Config;
using REPOLib.Modules;
using UnityEngine;

namespace BlackridgeArmory.Weapons;

/// <summary>
/// Builds the Blackridge firearms from a vanilla gun donor prefab,
/// replacing its visuals, colliders, stats and sounds.
/// </summary>
internal static class WeaponPrefabFactory
{
    /// <summary>
    /// Set only after a donor has been found. If the dictionary is empty or has no gun, the flag
    /// stays false and a later StatsManager start tries again.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Inactive parent for every cloned prefab, bullet and flash. Unity does not run scripts on
    /// children of an inactive object, and DontDestroyOnLoad keeps these templates across scene
    /// loads.
    /// </summary>
    private static GameObject? _prefabVault;
    /// <summary>
    /// Holds the cloned Item assets, not the prefab GameObjects.
    /// </summary>
    private static readonly List<Item> _registeredItems = new();

    public static IReadOnlyList<Item> RegisteredItems => _registeredItems;

    public static void TryRegisterAll(StatsManager statsManager)
    {
        if (_initialized || statsManager == null || statsManager.itemDictionary == null || statsManager.itemDictionary.Count == 0)
        {
            return;
        }

        var donorItem = FindDonorGunItem(statsManager);
        if (donorItem == null || donorItem.prefab == null || donorItem.prefab.Prefab == null)
        {
            Plugin.Log.LogWarning("Could not locate a vanilla ItemGun donor prefab yet; will retry on next StatsManager init.");
            return;
        }

        // The flag is set before any weapon is built, so weapons that fail to build are never
        // retried, even if all of them fail.
        _initialized = true;

        var donorPrefab = donorItem.prefab.Prefab;
        // May return null; the log line then reports the shader as "fallback".
        var donorMaterial = FindOpaqueDonorMaterial(donorPrefab);
        MaterialLibrary.Initialize(donorMaterial);

        _prefabVault = new GameObject("BlackridgeArmory_PrefabVault");
        _prefabVault.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(_prefabVault);

        // A missing donor value, or one at or below 0.01, falls back to a range of 4.5 to 5. For
        // example, a donor valueMin of 0 gives 4.5.
        var baseValueMin = donorItem.value != null && donorItem.value.valueMin > 0.01f ? donorItem.value.valueMin : 4.5f;
        var baseValueMax = donorItem.value != null && donorItem.value.valueMax > 0.01f ? donorItem.value.valueMax : 5f;

        Plugin.Log.LogInfo(
            $"Using vanilla donor '{donorItem.name}' (base value {baseValueMin:0.##}-{baseValueMax:0.##}, shader '{donorMaterial?.shader?.name ?? "fallback"}').");

        // Loaded once and shared by all weapons. If it is null, each gun keeps the donor's no-ammo
        // click.
        var dryFireClip = AudioLoader.LoadWav("sfx_dry_fire.wav");
        var registeredCount = 0;

        foreach (var definition in WeaponCatalog.All)
        {
            var settings = ArmoryConfig.GetWeapon(definition.Id);
            if (!settings.Enabled.Value)
            {
                Plugin.Log.LogInfo($"Skipping disabled weapon: {definition.DisplayName}");
                continue;
            }

            // Each weapon is built inside its own try/catch, so an exception is logged and the
            // loop moves on to the next definition.
            try
            {
                var item = BuildAndRegisterWeapon(
                    definition,
                    settings,
                    donorItem,
                    donorPrefab,
                    baseValueMin,
                    baseValueMax,
                    dryFireClip);

                // A null result means the build stopped early, was logged, and destroyed its
                // clone.
                if (item != null)
                {
                    _registeredItems.Add(item);
                    registeredCount++;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError($"Failed to construct weapon '{definition.DisplayName}': {ex}");
            }
        }

        // The total includes disabled and failed weapons, e.g. "4/5".
        Plugin.Log.LogInfo($"Blackridge Armory registered {registeredCount}/{WeaponCatalog.All.Count} tactical firearms.");
    }

    private static Item? BuildAndRegisterWeapon(
        WeaponDefinition definition,
        WeaponConfigEntries settings,
        Item donorItem,
        GameObject donorPrefab,
        float baseValueMin,
        float baseValueMax,
        AudioClip? dryFireClip)
    {
        // The clone is created under the inactive vault, so it stays dormant as a template.
        var clone = UnityEngine.Object.Instantiate(donorPrefab, _prefabVault!.transform);
        clone.name = definition.PrefabName;

        var itemGun = clone.GetComponent<ItemGun>();
        var itemAttributes = clone.GetComponent<ItemAttributes>();
        var physGrabObject = clone.GetComponent<PhysGrabObject>();
        var itemBattery = clone.GetComponent<ItemBattery>();
        var itemEquippable = clone.GetComponent<ItemEquippable>();

        // Battery and equippable components are optional and checked later; the build needs only
        // these three.
        if (itemGun == null || itemAttributes == null || physGrabObject == null)
        {
            Plugin.Log.LogError($"Donor prefab '{donorPrefab.name}' is missing required components for '{definition.DisplayName}'.");
            UnityEngine.Object.DestroyImmediate(clone);
            return null;
        }

        // Gives the muzzle's rotation relative to the clone root: the inverse root rotation times
        // the muzzle's world rotation. The new visuals use this to face the donor's firing
        // direction. It is identity when the donor has no muzzle.
        var donorMuzzleRotation = itemGun.gunMuzzle != null
            ? Quaternion.Inverse(clone.transform.rotation) * itemGun.gunMuzzle.rotation
            : Quaternion.identity;

        // These measurements must be taken before the legacy renderers are disabled and the solid
        // colliders are destroyed, because the collider found here is one that
        // ClearLegacyNonTriggerColliders removes.
        var visualCenter = ComputeVanillaVisualCenter(clone, itemBattery);
        var donorCollider = FindPrimaryNonTriggerCollider(clone);
        var visualLayer = donorCollider != null ? donorCollider.gameObject.layer : clone.layer;
        var visualTag = donorCollider != null ? donorCollider.gameObject.tag : clone.tag;
        var physicsMaterial = donorCollider != null ? donorCollider.sharedMaterial : null;

        HideLegacyVisuals(clone, itemBattery);
        ClearLegacyNonTriggerColliders(clone);

        var visualRoot = new GameObject("BlackridgeVisualRoot");
        visualRoot.transform.SetParent(clone.transform, false);
        // The pivot offset is in mesh units, so it is scaled, rotated into the muzzle frame, and
        // then added to the donor's center. For example, an offset of (0,0,0.1) at scale 2 with
        // identity rotation and a center of (0,0.05,0) gives (0,0.05,0.2).
        visualRoot.transform.localPosition = visualCenter +
            (donorMuzzleRotation * (definition.VisualPivotOffset * definition.VisualScale));
        visualRoot.transform.localRotation = donorMuzzleRotation;
        visualRoot.transform.localScale = Vector3.one * definition.VisualScale;
        visualRoot.layer = visualLayer;

        var bodyMesh = MeshLoader.Load(definition.BodyMeshFile);
        var bodyGo = new GameObject("BodyMesh");
        bodyGo.transform.SetParent(visualRoot.transform, false);
        bodyGo.layer = visualLayer;
        bodyGo.AddComponent<MeshFilter>().sharedMesh = bodyMesh.Mesh;
        bodyGo.AddComponent<MeshRenderer>().sharedMaterials = MaterialLibrary.ResolveMaterials(bodyMesh.MaterialIds);

        // The action is a separate child, so TacticalVisualEffects can move ActionTransform
        // without moving the body.
        var actionMesh = MeshLoader.Load(definition.ActionMeshFile);
        var actionGo = new GameObject("ActionMesh");
        actionGo.transform.SetParent(visualRoot.transform, false);
        actionGo.layer = visualLayer;
        actionGo.AddComponent<MeshFilter>().sharedMesh = actionMesh.Mesh;
        actionGo.AddComponent<MeshRenderer>().sharedMaterials = MaterialLibrary.ResolveMaterials(actionMesh.MaterialIds);

        if (itemGun.gunMuzzle == null)
        {
            var muzzle = new GameObject("GunMuzzle");
            itemGun.gunMuzzle = muzzle.transform;
        }

        // The muzzle is moved under the scaled and rotated root, so MuzzleLocalPos is in mesh
        // space and local forward follows the donor's muzzle direction.
        itemGun.gunMuzzle.SetParent(visualRoot.transform, false);
        itemGun.gunMuzzle.localPosition = definition.MuzzleLocalPos;
        itemGun.gunMuzzle.localRotation = Quaternion.identity;
        itemGun.gunMuzzle.localScale = Vector3.one;

        var ejectionPort = new GameObject("EjectionPort");
        ejectionPort.transform.SetParent(visualRoot.transform, false);
        ejectionPort.transform.localPosition = definition.EjectionLocalPos;
        ejectionPort.transform.localRotation = Quaternion.identity;

        // BatteryLocalPos is converted from visual-root space to world space, and then into the
        // clone's local space, before it is assigned as the battery's localPosition.
        if (itemBattery != null && itemBattery.batteryTransform != null)
        {
            var batteryWorldPosition = visualRoot.transform.TransformPoint(definition.BatteryLocalPos);
            itemBattery.batteryTransform.localPosition = clone.transform.InverseTransformPoint(batteryWorldPosition);
        }

        // The union of both mesh bounds is in unscaled mesh space. This matches the collider,
        // which sits under the scaled root.
        var boxBounds = bodyMesh.Mesh.bounds;
        boxBounds.Encapsulate(actionMesh.Mesh.bounds);

        var colliderGo = new GameObject("WeaponCollider");
        colliderGo.transform.SetParent(visualRoot.transform, false);
        colliderGo.layer = visualLayer;
        colliderGo.tag = visualTag;

        var boxCollider = colliderGo.AddComponent<BoxCollider>();
        boxCollider.center = boxBounds.center;
        // Sets minimum sizes per axis; for example, a mesh only 0.03 wide still gets a collider
        // 0.055 wide.
        boxCollider.size = new Vector3(
            Mathf.Max(0.055f, boxBounds.size.x),
            Mathf.Max(0.085f, boxBounds.size.y),
            Mathf.Max(0.16f, boxBounds.size.z));
        if (physicsMaterial != null)
        {
            boxCollider.sharedMaterial = physicsMaterial;
        }

        var physBoxCollider = colliderGo.AddComponent<PhysGrabObjectBoxCollider>();
        physBoxCollider.drawGizmos = false;
        physBoxCollider.unEquipCollider = false;

        var physCollider = colliderGo.AddComponent<PhysGrabObjectCollider>();
        physCollider.physGrabObject = physGrabObject;
        physCollider.colliderID = 0;
        // The new collider becomes the object's only grab collider, because the legacy solid
        // colliders were destroyed above.
        physGrabObject.colliders = new List<Transform> { colliderGo.transform };

        var impactDetector = clone.GetComponent<PhysGrabObjectImpactDetector>();
        if (impactDetector != null)
        {
            impactDetector.colliderTransforms = new List<Transform> { colliderGo.transform };
        }

        physGrabObject.massOriginal = definition.Mass;
        physGrabObject.isGun = true;

        // Uses the raw mesh bounds times the scale, not the clamped collider size. For example, a
        // length of 0.4 at scale 1.5 gives an itemLengthZ of 0.6.
        var scaledBoundsSize = boxBounds.size * definition.VisualScale;
        physGrabObject.itemWidthX = scaledBoundsSize.x;
        physGrabObject.itemHeightY = scaledBoundsSize.y;
        physGrabObject.itemLengthZ = scaledBoundsSize.z;

        var rb = clone.GetComponent<Rigidbody>();
        if (rb != null)
        {
            rb.mass = definition.Mass;
        }

        // Bullet damage comes from the weapon's config entry, not from the definition.
        var effectiveDamage = settings.Damage.Value;
        if (itemGun.bulletPrefab != null)
        {
            // The clone receives all later edits, so the donor gun's own bullet prefab keeps its
            // values.
            var clonedBulletPrefab = UnityEngine.Object.Instantiate(itemGun.bulletPrefab, _prefabVault!.transform);
            clonedBulletPrefab.name = $"Bullet_{definition.Id}";
            ConfigureBulletPrefab(clonedBulletPrefab, definition, effectiveDamage);
            itemGun.bulletPrefab = clonedBulletPrefab;
        }

        if (itemGun.muzzleFlashPrefab != null)
        {
            var clonedMuzzleFlash = UnityEngine.Object.Instantiate(itemGun.muzzleFlashPrefab, _prefabVault!.transform);
            clonedMuzzleFlash.name = $"MuzzleFlash_{definition.Id}";
            ConfigureMuzzleFlashPrefab(clonedMuzzleFlash, definition);
            itemGun.muzzleFlashPrefab = clonedMuzzleFlash;
        }

        var effectiveShots = ArmoryConfig.GetEffectiveShots(definition);
        var effectiveRecoil = ArmoryConfig.GetEffectiveRecoil(definition);
        var cooldown = settings.FireCooldown.Value;

        itemGun.numberOfBullets = definition.PelletsPerShot;
        itemGun.gunRandomSpread = settings.Spread.Value;
        itemGun.gunRange = definition.Range;
        itemGun.gunRecoilForce = effectiveRecoil;
        itemGun.cameraShakeMultiplier = definition.CameraShake;
        itemGun.shootCooldown = cooldown;
        itemGun.batteryDrainFullBar = false;
        itemGun.batteryDrainFullBars = 0;
        // Battery drain per shot, as a percentage of a full charge. For example, 12 shots give
        // about 8.33 each, and a shot count of 0 or less is treated as 1, which gives 100.
        itemGun.batteryDrain = 100f / Mathf.Max(1, effectiveShots);
        itemGun.misfirePercentageChange = 0f;
        itemGun.investigateRadius = definition.SoundAlertRadius;
        itemGun.hasBuildUp = false;
        itemGun.hasOneShot = false;

        var shootClip = AudioLoader.LoadWav(definition.ShootSfxFile);
        // If the clip fails to load, the donor's shoot sounds are kept.
        if (shootClip != null)
        {
            itemGun.soundShoot = CloneSoundWithClip(itemGun.soundShoot, shootClip, ArmoryConfig.WeaponAudioVolume.Value);
            // The global copy plays at 65% of the configured volume, and the dry click below plays
            // at 85%.
            itemGun.soundShootGlobal = CloneSoundWithClip(itemGun.soundShootGlobal, shootClip, ArmoryConfig.WeaponAudioVolume.Value * 0.65f);
        }

        if (dryFireClip != null)
        {
            itemGun.soundNoAmmoClick = CloneSoundWithClip(itemGun.soundNoAmmoClick, dryFireClip, ArmoryConfig.WeaponAudioVolume.Value * 0.85f);
        }

        var fireController = clone.AddComponent<TacticalFireController>();
        fireController.FireMode = definition.FireMode;
        // Automatic fire uses the same interval as the gun's cooldown. The burst length is fixed
        // at three shots.
        fireController.AutoFireInterval = cooldown;
        fireController.BurstShotInterval = definition.BurstShotInterval;
        fireController.BurstCount = 3;

        var visualEffects = clone.AddComponent<TacticalVisualEffects>();
        visualEffects.WeaponId = definition.Id;
        visualEffects.ActionAnimation = definition.ActionAnimation;
        visualEffects.ActionRecoilDistance = definition.ActionRecoilDistance;
        visualEffects.CasingMeshFile = definition.CasingMeshFile;
        visualEffects.ActionSfxFile = definition.ActionSfxFile ?? string.Empty;
        visualEffects.CasingScale = definition.CasingScale;
        visualEffects.ActionTransform = actionGo.transform;
        visualEffects.EjectionPortTransform = ejectionPort.transform;

        var stabilizer = clone.AddComponent<SwayStabilizer>();
        stabilizer.IsBlackridgeWeapon = true;

        // Copies the donor's Item asset and then overrides it. Setting its name to PrefabName is
        // what lets the display-name patch find it.
        var clonedItem = UnityEngine.Object.Instantiate(donorItem);
        clonedItem.name = definition.PrefabName;
        clonedItem.disabled = false;
        clonedItem.itemName = definition.DisplayName;
        clonedItem.itemNameLocalized = null;
        clonedItem.description = definition.Description;
        clonedItem.itemType = SemiFunc.itemType.gun;
        clonedItem.itemVolume = definition.ShopVolume;
        clonedItem.emojiIcon = definition.EmojiFallback;
        clonedItem.maxAmount = definition.MaxInRun;
        // Set from config. A value of 0 or less keeps the weapon out of the shop pool in the shop
        // patch.
        clonedItem.maxAmountInShop = settings.MaxInShop.Value;
        clonedItem.maxPurchase = false;
        clonedItem.physicalItem = true;

        var effectivePriceMultiplier = ArmoryConfig.GetEffectivePriceMultiplier(definition);
        var valueAsset = ScriptableObject.CreateInstance<Value>();
        valueAsset.name = $"Value_{definition.Id}";
        // Scales the donor range by the effective multiplier, with a floor of 1 and a maximum at
        // least 0.5 above the minimum. For example, 4.5 to 5 times 2 gives 9 to 10, and times 0.1
        // gives 1 to 1.5.
        valueAsset.valueMin = Mathf.Max(1f, baseValueMin * effectivePriceMultiplier);
        valueAsset.valueMax = Mathf.Max(valueAsset.valueMin + 0.5f, baseValueMax * effectivePriceMultiplier);
        clonedItem.value = valueAsset;

        // Points the prefab's attributes at the new Item and copies its name, type and value
        // range, so the two agree.
        itemAttributes.item = clonedItem;
        itemAttributes.itemName = definition.DisplayName;
        itemAttributes.itemAssetName = clonedItem.name;
        itemAttributes.promptName = definition.DisplayName;
        itemAttributes.itemType = SemiFunc.itemType.gun;
        itemAttributes.emojiIcon = definition.EmojiFallback;
        itemAttributes.itemValueMin = valueAsset.valueMin;
        itemAttributes.itemValueMax = valueAsset.valueMax;
        itemAttributes.hasIcon = false;
        itemAttributes.icon = null;

        if (itemEquippable != null)
        {
            itemEquippable.ItemIcon = null;
            itemEquippable.itemEmojiIcon = definition.EmojiFallback;
        }

        // On a null result the clone is destroyed, and the weapon is neither returned nor added to
        // RegisteredItems.
        var registeredItem = Items.RegisterItem(itemAttributes);
        if (registeredItem == null)
        {
            Plugin.Log.LogError($"REPOLib.Modules.Items.RegisterItem returned null for '{definition.DisplayName}'.");
            UnityEngine.Object.DestroyImmediate(clone);
            return null;
        }

        Plugin.Log.LogInfo(
            $"Registered [{definition.DisplayName}] | Mode: {definition.FireMode} | DMG: {effectiveDamage}x{definition.PelletsPerShot} | Shots: {effectiveShots} | PriceMult: {effectivePriceMultiplier:0.00}x");

        // Returns the cloned Item asset rather than REPOLib's return value; this is the object the
        // shop patch adds.
        return clonedItem;
    }

    /// <summary>
    /// Leaves the prefab unchanged when it has no ItemGunBullet. The HurtCollider comes from the
    /// bullet's field, or else from the first one in its children, including inactive ones.
    /// </summary>
    private static void ConfigureBulletPrefab(GameObject bulletPrefab, WeaponDefinition definition, int effectiveDamage)
    {
        var bullet = bulletPrefab.GetComponent<ItemGunBullet>();
        if (bullet == null)
        {
            return;
        }

        var hurtCollider = bullet.hurtCollider != null ? bullet.hurtCollider : bulletPrefab.GetComponentInChildren<HurtCollider>(true);
        if (hurtCollider != null)
        {
            hurtCollider.enemyLogic = true;
            hurtCollider.enemyDamage = effectiveDamage;
            hurtCollider.enemyStun = true;
            hurtCollider.enemyStunTime = definition.EnemyStunTime;
            hurtCollider.enemyStunType = definition.EnemyStunType;
            hurtCollider.enemyImpact = definition.EnemyImpact;
            hurtCollider.enemyHitForce = definition.EnemyHitForce;
            hurtCollider.enemyHitTorque = definition.EnemyHitTorque;
            hurtCollider.playerDamage = definition.PlayerDamage;
            hurtCollider.physImpact = definition.PhysImpact;
            hurtCollider.physHitForce = definition.PhysHitForce;
        }

        if (bullet.shootLine != null)
        {
            bullet.shootLine.startColor = definition.TracerColor;
            // The tracer keeps its RGB color and fades to an alpha of 0.15 at its end.
            bullet.shootLine.endColor = new Color(definition.TracerColor.r, definition.TracerColor.g, definition.TracerColor.b, 0.15f);
        }

        if (bullet.hitLight != null)
        {
            bullet.hitLight.color = definition.MuzzleLightColor;
        }
    }

    private static void ConfigureMuzzleFlashPrefab(GameObject flashPrefab, WeaponDefinition definition)
    {
        var flash = flashPrefab.GetComponent<ItemGunMuzzleFlash>();
        if (flash != null && flash.shootLight != null)
        {
            flash.shootLight.color = definition.MuzzleLightColor;
            flash.shootLight.intensity = definition.MuzzleLightIntensity;
        }
    }

    /// <summary>
    /// Builds a new Sound so the donor's Sound is left as it was. It copies the donor's settings,
    /// or uses defaults when there is no donor, then sets the single clip. The volume is scaled and
    /// clamped to the range 0.05 to 1.5; for example, 0.8 times 0.65 gives 0.52. Pitch is reset to
    /// 1 with 0.045 of random variation, and the values are stored as defaults.
    /// </summary>
    private static Sound CloneSoundWithClip(Sound? donor, AudioClip clip, float volumeMultiplier)
    {
        var sound = new Sound();
        if (donor != null)
        {
            Sound.CopySound(donor, sound);
        }
        else
        {
            sound.Volume = 0.85f;
            sound.Pitch = 1f;
            sound.PitchRandom = 0.05f;
            sound.SpatialBlend = 1f;
            sound.FalloffMultiplier = 1f;
            sound.Type = AudioManager.AudioType.GunAmbient;
        }

        sound.Sounds = new[] { clip };
        sound.Volume = Mathf.Clamp(sound.Volume * volumeMultiplier, 0.05f, 1.5f);
        sound.VolumeDefault = sound.Volume;
        sound.Pitch = 1f;
        sound.PitchDefault = 1f;
        sound.PitchRandom = 0.045f;
        sound.DefaultsStored = true;
        return sound;
    }

    /// <summary>
    /// Picks a donor by preference. The first gun whose name contains "Handgun" is returned at
    /// once. Otherwise it takes the first single-bullet gun whose name lacks "Tranq", or failing
    /// that, any gun. Ties follow the dictionary's enumeration order. It returns null when there is
    /// no gun with an ItemGun prefab.
    /// </summary>
    private static Item? FindDonorGunItem(StatsManager statsManager)
    {
        Item? fallback = null;
        Item? anyGun = null;

        foreach (var candidate in statsManager.itemDictionary.Values)
        {
            if (candidate == null || candidate.itemType != SemiFunc.itemType.gun || candidate.prefab == null)
            {
                continue;
            }

            var prefab = candidate.prefab.Prefab;
            if (prefab == null)
            {
                continue;
            }

            var gun = prefab.GetComponent<ItemGun>();
            if (gun == null)
            {
                continue;
            }

            if (candidate.name.IndexOf("Handgun", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return candidate;
            }

            if (fallback == null && gun.numberOfBullets == 1 && candidate.name.IndexOf("Tranq", StringComparison.OrdinalIgnoreCase) < 0)
            {
                fallback = candidate;
            }

            anyGun ??= candidate;
        }

        return fallback ?? anyGun;
    }

    /// <summary>
    /// Returns the first MeshRenderer whose material has a shader, skipping battery visuals. The
    /// order follows GetComponentsInChildren, and the search includes inactive children.
    /// </summary>
    private static Material? FindOpaqueDonorMaterial(GameObject donorPrefab)
    {
        foreach (Transform child in donorPrefab.GetComponentsInChildren<Transform>(true))
        {
            var renderer = child.GetComponent<MeshRenderer>();
            if (renderer == null || renderer.sharedMaterial == null)
            {
                continue;
            }

            if (renderer.GetComponentInParent<BatteryVisualLogic>(true) != null)
            {
                continue;
            }

            if (renderer.sharedMaterial.shader != null)
            {
                return renderer.sharedMaterial;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a box from the center of each mesh's bounds (not the full mesh extents) in
    /// clone-local space, leaving out battery meshes, and returns the middle of that box. For
    /// example, centers at z 0 and z 0.4 give z 0.2. It returns zero when no mesh is found.
    /// </summary>
    private static Vector3 ComputeVanillaVisualCenter(GameObject clone, ItemBattery? itemBattery)
    {
        var batteryTransform = itemBattery?.batteryTransform;
        var hasBounds = false;
        var bounds = default(Bounds);

        foreach (var meshFilter in clone.GetComponentsInChildren<MeshFilter>(true))
        {
            if (meshFilter == null || meshFilter.sharedMesh == null)
            {
                continue;
            }

            if (batteryTransform != null && (meshFilter.transform == batteryTransform || meshFilter.transform.IsChildOf(batteryTransform)))
            {
                continue;
            }

            if (meshFilter.GetComponentInParent<BatteryVisualLogic>(true) != null)
            {
                continue;
            }

            var localCenter = clone.transform.InverseTransformPoint(meshFilter.transform.TransformPoint(meshFilter.sharedMesh.bounds.center));
            if (!hasBounds)
            {
                bounds = new Bounds(localCenter, Vector3.zero);
                hasBounds = true;
            }
            else
            {
                bounds.Encapsulate(localCenter);
            }
        }

        return hasBounds ? bounds.center : Vector3.zero;
    }

    private static Collider? FindPrimaryNonTriggerCollider(GameObject clone)
    {
        foreach (var collider in clone.GetComponentsInChildren<Collider>(true))
        {
            if (collider == null || collider.isTrigger)
            {
                continue;
            }

            if (collider.GetComponent<HurtCollider>() != null)
            {
                continue;
            }

            return collider;
        }

        return null;
    }

    /// <summary>
    /// Disables renderers instead of destroying them. Battery visuals, particle renderers and line
    /// renderers stay enabled.
    /// </summary>
    private static void HideLegacyVisuals(GameObject clone, ItemBattery? itemBattery)
    {
        var batteryTransform = itemBattery?.batteryTransform;

        foreach (var renderer in clone.GetComponentsInChildren<Renderer>(true))
        {
            if (renderer == null)
            {
                continue;
            }

            if (batteryTransform != null && (renderer.transform == batteryTransform || renderer.transform.IsChildOf(batteryTransform)))
            {
                continue;
            }

            if (renderer.GetComponentInParent<BatteryVisualLogic>(true) != null)
            {
                continue;
            }

            if (renderer is ParticleSystemRenderer || renderer is LineRenderer)
            {
                continue;
            }

            renderer.enabled = false;
        }
    }

    /// <summary>
    /// Removes solid colliders along with their grab-collider components. Triggers, hurt colliders
    /// and box colliders marked unEquipCollider are left in place. DestroyImmediate removes them at
    /// once, before the new collider is added and the grab collider list is replaced.
    /// </summary>
    private static void ClearLegacyNonTriggerColliders(GameObject clone)
    {
        foreach (var collider in clone.GetComponentsInChildren<Collider>(true))
        {
            if (collider == null || collider.isTrigger || collider.GetComponent<HurtCollider>() != null)
            {
                continue;
            }

            var physBoxCollider = collider.GetComponent<PhysGrabObjectBoxCollider>();
            if (physBoxCollider != null && physBoxCollider.unEquipCollider)
            {
                continue;
            }

            var physCollider = collider.GetComponent<PhysGrabObjectCollider>();
            if (physCollider != null)
            {
                UnityEngine.Object.DestroyImmediate(physCollider);
            }

            if (physBoxCollider != null)
            {
                UnityEngine.Object.DestroyImmediate(physBoxCollider);
            }

            UnityEngine.Object.DestroyImmediate(collider);
        }
    }
}
