/*
 * Harmony postfixes hook the game's item, gun, stats manager and shop classes. They show catalog
 * display names for Blackridge weapons and tell the added fire, visual and sway components when a
 * shot happens. They also start weapon construction once the StatsManager has started, and put the
 * registered weapons into the shop's pool. Vanilla guns get a SwayStabilizer only when the config
 * option is on.
 */
using BlackridgeArmory.Config;
using BlackridgeArmory.Weapons;
using HarmonyLib;
using UnityEngine;

namespace BlackridgeArmory.Patches;

[HarmonyPatch(typeof(ItemAttributes))]
internal static class ItemAttributesPatches
{
    [HarmonyPatch(nameof(ItemAttributes.GetItemNameLocalized))]
    [HarmonyPostfix]
    private static void GetItemNameLocalizedPostfix(ItemAttributes __instance, ref string __result)
    {
        if (__instance == null || __instance.item == null)
        {
            return;
        }

        // The lookup uses the Unity object name of the item asset, which the factory sets to the
        // definition's PrefabName. Items with no match keep the game's localized name.
        if (WeaponCatalog.TryGetByPrefabName(__instance.item.name, out var definition))
        {
            __result = definition.DisplayName;
        }
    }
}

[HarmonyPatch(typeof(ItemGun))]
internal static class ItemGunPatches
{
    [HarmonyPatch(nameof(ItemGun.Start))]
    [HarmonyPostfix]
    private static void StartPostfix(ItemGun __instance)
    {
        if (__instance == null)
        {
            return;
        }

        // The GetComponent check stops a second stabilizer from being added to a gun that already
        // has one, such as a Blackridge clone that was built with one.
        if (ArmoryConfig.ApplyStabilizerToVanillaGuns.Value && __instance.GetComponent<SwayStabilizer>() == null)
        {
            var stabilizer = __instance.gameObject.AddComponent<SwayStabilizer>();
            stabilizer.IsBlackridgeWeapon = false;
        }
    }

    [HarmonyPatch(nameof(ItemGun.Shoot))]
    [HarmonyPostfix]
    private static void ShootPostfix(ItemGun __instance, bool __result)
    {
        // A false __result means the game's Shoot did not fire, so no shot is reported.
        if (!__result || __instance == null)
        {
            return;
        }

        // Guns without a TacticalFireController are skipped by the null-conditional call.
        __instance.GetComponent<TacticalFireController>()?.NotifyMasterShotFired();
    }

    [HarmonyPatch(nameof(ItemGun.MuzzleFlash))]
    [HarmonyPostfix]
    private static void MuzzleFlashPostfix(ItemGun __instance)
    {
        if (__instance == null)
        {
            return;
        }

        var visualEffects = __instance.GetComponent<TacticalVisualEffects>();
        // A gun with TacticalVisualEffects handles the flash itself. Any other gun only notifies
        // its stabilizer, if it has one, with a fixed value of 0.09.
        if (visualEffects != null)
        {
            visualEffects.OnShotFired();
        }
        else
        {
            __instance.GetComponent<SwayStabilizer>()?.NotifyShotFired(0.09f);
        }
    }
}

/// <summary>
/// Builds and registers the guns once the game's item dictionary is filled.
/// </summary>
[HarmonyPatch(typeof(StatsManager))]
internal static class StatsManagerPatches
{
    [HarmonyPatch(nameof(StatsManager.Start))]
    [HarmonyPostfix]
    private static void StartPostfix(StatsManager __instance)
    {
        // TryRegisterAll has its own guard, so later Start calls do not build the weapons again.
        WeaponPrefabFactory.TryRegisterAll(__instance);
    }
}

/// <summary>
/// Registration runs after this StatsManager took REPOLib's items, so the registered guns are
/// added here, skipped like the shop skips any item whose maxAmountInShop is 0 or less.
/// </summary>
[HarmonyPatch(typeof(ShopManager))]
internal static class ShopManagerPatches
{
    [HarmonyPatch(nameof(ShopManager.GetAllItemsFromStatsManager))]
    [HarmonyPostfix]
    private static void GetAllItemsFromStatsManagerPostfix(ShopManager __instance)
    {
        foreach (var item in WeaponPrefabFactory.RegisteredItems)
        {
            // The Contains check prevents duplicate entries when this method runs more than once.
            // The maxAmountInShop test reads the value copied from the weapon's MaxInShop config
            // setting.
            if (item != null && item.maxAmountInShop > 0 && !__instance.potentialItems.Contains(item))
            {
                __instance.potentialItems.Add(item);
            }
        }
    }
}
