/*
 * Drives the plug-in without the game: it adds the plug-in to a manager object, builds a floor,
 * stats and a shop, then reads console commands that spawn, fire, spin and inspect a held shop
 * gun. All time passes through Wait, which steps EngineLoop in fixed 1/60 s frames, so the effects
 * of a command such as cooldowns, recoil or casings only happen during those frames. Held is the
 * shared state: Spawn replaces it, and fire, spin and status are refused until it is set. When
 * input ends, the manager is destroyed and the number of methods whose Harmony patch info still
 * lists an owner is printed.
 */
using System;
using System.Globalization;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace BlackridgeArmory.Example;

/// <summary>
/// BepInEx's part (loading the plug-in) and the game's part (stats, shop, a floor, a player
/// holding a gun), run on the engine loop at 60 frames a second.
/// </summary>
public static class Host
{
    /// <summary>
    /// Wait divides a duration by this, so 0.5 s becomes 30 frames.
    /// </summary>
    public const float FrameTime = 1f / 60f;

    /// <summary>
    /// Null until LoadPlugin runs, so LoadPlugin must be called first.
    /// </summary>
    public static GameObject Manager { get; private set; } = null!;
    public static ShopManager Shop { get; private set; } = null!;
    /// <summary>
    /// The gun Spawn created last; it stays null until a spawn succeeds.
    /// </summary>
    public static ItemGun? Held { get; private set; }

    /// <summary>As BepInEx does: an active manager object that the plug-in is added to.</summary>
    public static void LoadPlugin()
    {
        Manager = new GameObject("BepInEx_Manager");
        Manager.AddComponent<Plugin>();
    }

    public static void StartGame()
    {
        var floor = new GameObject("Floor");
        // The box is centred at y = -0.5 with height 1, so its top face is at y = 0, below the
        // spawn height of 1.2.
        floor.transform.position = new Vector3(0f, -0.5f, 0f);
        floor.AddComponent<BoxCollider>().size = new Vector3(50f, 1f, 50f);

        new GameObject("StatsManager").AddComponent<StatsManager>();
        // ShopManager reads StatsManager.instance, which only StatsManager.Start sets, so the loop
        // gets a frame in which Start can run.
        Wait(FrameTime);
        Shop = new GameObject("ShopManager").AddComponent<ShopManager>();
        Shop.GetAllItemsFromStatsManager();
    }

    /// <summary>
    /// The ! operators assume every shop item has a prefab; one without ends in a
    /// NullReferenceException here.
    /// </summary>
    public static string NameOf(Item item) => item.prefab!.Prefab!.GetComponent<ItemAttributes>().GetItemNameLocalized();

    /// <summary>The shop item of that name at (0, 1.2, 0), held by the local player.</summary>
    public static ItemGun? Spawn(string name)
    {
        // An exact, case-sensitive match on the localized name; if two items share a name, the
        // first wins.
        var item = Shop.potentialItems.FirstOrDefault(candidate => NameOf(candidate) == name);
        if (item == null)
        {
            Console.WriteLine($"No '{name}' in the shop; it has: {string.Join(", ", Shop.potentialItems.Select(NameOf))}");
            return null;
        }

        // The previous gun is let go but not destroyed, so it stays in the scene.
        if (Held != null)
        {
            Held.GetComponent<PhysGrabObject>().grabbed = Held.GetComponent<PhysGrabObject>().grabbedLocal = false;
        }

        // A new copy each time, so spawning the same name twice gives two guns.
        var gun = UnityEngine.Object.Instantiate(item.prefab!.Prefab!);
        gun.transform.position = new Vector3(0f, 1.2f, 0f);
        var grab = gun.GetComponent<PhysGrabObject>();
        grab.grabbed = grab.grabbedLocal = true;
        Held = gun.GetComponent<ItemGun>();
        Wait(FrameTime);
        return Held;
    }

    /// <summary>A press flips the item toggle once; Fire stays held for that long.</summary>
    public static void Fire(float seconds)
    {
        var toggle = Held!.GetComponent<ItemToggle>();
        // Flips toggleState from its current value, so every call is exactly one change, which
        // ItemGun.Update turns into one Shoot.
        toggle.ToggleItem(!toggle.toggleState, SemiFunc.PhotonViewIDPlayerAvatarLocal());
        SemiFunc.HeldKeys.Add(InputKey.Fire);
        Wait(seconds);
        SemiFunc.HeldKeys.Remove(InputKey.Fire);
    }

    public static void Spin(float radiansPerSecond) =>
        Held!.GetComponent<Rigidbody>().angularVelocity = Held.transform.up * radiansPerSecond;

    public static void Wait(float seconds)
    {
        // Rounded to whole frames: 0.5 s gives 30 frames, while 0.005 s gives 0.3, which rounds to
        // 0 and passes no time.
        for (var frame = (int)Math.Round(seconds / FrameTime); frame > 0; frame--)
        {
            EngineLoop.Frame(FrameTime);
        }
    }

    public static int LiveCasings() =>
        UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Count(behaviour => behaviour.GetType().Name == "ShellCasingBehaviour");

    public static void Main()
    {
        LoadPlugin();
        StartGame();
        Console.WriteLine("Shop:");
        foreach (var item in Shop.potentialItems)
        {
            // At most two decimals, so the handgun's range prints as 4.5-5.
            Console.WriteLine($"  {NameOf(item)}: {item.value!.valueMin:0.##}-{item.value.valueMax:0.##}");
        }

        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splits at the first space only, so "spawn Two Words" gives the command spawn and the
            // argument "Two Words".
            var words = line.Trim().Split(' ', 2);
            var argument = words.Length > 1 ? words[1].Trim() : string.Empty;
            // Parsed only when a numeric command runs, and with the invariant culture, so "0.5"
            // reads the same under any locale.
            float Number() => float.Parse(argument, CultureInfo.InvariantCulture);
            if (words[0] == "spawn")
            {
                Spawn(argument);
            }
            else if (words[0] == "wait")
            {
                Wait(Number());
            }
            else if (Held == null)
            {
                Console.WriteLine($"'{line}': nothing held, or no such command (spawn NAME, fire SECONDS, spin RADS, wait SECONDS, status)");
            }
            else if (words[0] == "fire")
            {
                Fire(Number());
            }
            else if (words[0] == "spin")
            {
                Spin(Number());
            }
            else if (words[0] == "status")
            {
                Console.WriteLine(
                    $"battery {Held.GetComponent<ItemBattery>().batteryLife:0.##}, spin {Held.GetComponent<Rigidbody>().angularVelocity.magnitude:0.00} rad/s, casings {LiveCasings()}");
            }
        }

        // Destroying the manager also destroys the plug-in component on it, so the count printed
        // next shows what is still patched after that.
        UnityEngine.Object.Destroy(Manager);
        Console.WriteLine($"Methods still patched: {Harmony.GetAllPatchedMethods().Count(method => Harmony.GetPatchInfo(method).Owners.Count > 0)}");
    }
}
