using System;
using System.IO;
using System.Reflection;
using BlackridgeArmory.Example;
using BlackridgeArmory.Weapons;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BlackridgeArmory.Tests;

/// <summary>
/// The shared set-up, in the order the factory needs, since it registers once a process: the
/// plug-in loads; a StatsManager whose dictionary holds no gun tries registration; then the game
/// starts with the Handgun.
/// </summary>
public sealed class GameFixture
{
    public static readonly StringWriter Output = new();

    public string NoGunLog { get; }
    public int RegisteredWithoutGun { get; }
    public bool VaultWithoutGun { get; }

    public GameFixture()
    {
        Console.SetOut(Output);
        if (Directory.Exists("BepInEx"))
        {
            Directory.Delete("BepInEx", true);
        }

        Host.LoadPlugin();

        var holder = new GameObject("NoGunStats");
        holder.SetActive(false);
        var noGunStats = holder.AddComponent<StatsManager>();
        var cart = ScriptableObject.CreateInstance<Item>();
        cart.name = "Item Cart Medium";
        noGunStats.itemDictionary[cart.name] = cart;
        TakeOutput();
        WeaponPrefabFactory.TryRegisterAll(noGunStats);
        NoGunLog = TakeOutput();
        RegisteredWithoutGun = WeaponPrefabFactory.RegisteredItems.Count;
        VaultWithoutGun = Vault() != null;

        Host.StartGame();
    }

    public static GameObject? Vault() =>
        (GameObject?)typeof(WeaponPrefabFactory).GetField("_prefabVault", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    /// <summary>What was printed since the last call.</summary>
    public static string TakeOutput()
    {
        var text = Output.ToString();
        Output.GetStringBuilder().Clear();
        return text;
    }
}

[CollectionDefinition("game")]
public sealed class GameCollection : ICollectionFixture<GameFixture>
{
}
