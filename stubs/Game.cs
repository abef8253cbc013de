// Stand-in for the game's own assembly (global namespace, like its Assembly-CSharp); not the game:
// the types and members the plug-in names, with as much behaviour as its jobs need. The one
// vanilla item is a handgun built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class SemiFunc
{
    public enum itemVolume { small, medium, large }
    public enum emojiIcon { }
    public enum itemType { drone, gun }

    /// <summary>Keys the host holds down.</summary>
    public static readonly HashSet<InputKey> HeldKeys = new();
    public static bool IsMaster = true;

    public static bool InputHold(InputKey key) => HeldKeys.Contains(key);
    /// <summary>
    /// In this stub the answer is just the settable IsMaster field, which is true by default. The
    /// game's version asks the Photon network whether this client is the master or offline.
    /// </summary>
    public static bool IsMasterClientOrSingleplayer() => IsMaster;
    /// <summary>
    /// This stub always returns 1. The game's version looks up the PhotonView ID of the local
    /// player's avatar.
    /// </summary>
    public static int PhotonViewIDPlayerAvatarLocal() => 1;
    public static LayerMask LayerMaskGetVisionObstruct() => new() { value = 1 };
}

public enum InputKey { Fire }

public enum EnemyType { Light, Medium, Heavy, VeryHeavy }

public sealed class AudioManager
{
    public enum AudioType { GunAmbient }
}

public sealed class HurtCollider : MonoBehaviour
{
    public enum BreakImpact { Light, Medium, Heavy }

    public bool enemyLogic, enemyStun;
    public int enemyDamage, playerDamage;
    public float enemyStunTime, enemyHitForce, enemyHitTorque, physHitForce;
    public EnemyType enemyStunType;
    public BreakImpact enemyImpact, physImpact;
}

public sealed class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public sealed class PrefabRef
{
    public GameObject? Prefab;
}

public sealed class Item : ScriptableObject
{
    public bool disabled, maxPurchase, physicalItem;
    public string itemName = string.Empty, description = string.Empty;
    public string? itemNameLocalized;
    public SemiFunc.itemType itemType;
    public SemiFunc.itemVolume itemVolume;
    public SemiFunc.emojiIcon emojiIcon;
    public int maxAmount, maxAmountInShop;
    public Value? value;
    public PrefabRef? prefab;
}

public sealed class ItemAttributes : MonoBehaviour
{
    public Item item;
    public string itemName = string.Empty, itemAssetName = string.Empty, promptName = string.Empty;
    public SemiFunc.itemType itemType;
    public SemiFunc.emojiIcon emojiIcon;
    public float itemValueMin, itemValueMax;
    public bool hasIcon;
    public Sprite? icon;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetItemNameLocalized() => item.itemNameLocalized ?? item.itemName;
}

public sealed class Sound
{
    public AudioClip[] Sounds = Array.Empty<AudioClip>();
    public float Volume = 0.5f, VolumeDefault, Pitch = 1f, PitchDefault, PitchRandom, SpatialBlend, FalloffMultiplier = 1f;
    public AudioManager.AudioType Type;
    public bool DefaultsStored;

    public static void CopySound(Sound from, Sound to)
    {
        foreach (var field in typeof(Sound).GetFields()) field.SetValue(to, field.GetValue(from));
    }

    /// <summary>
    /// This stub ignores Pitch, PitchRandom, SpatialBlend and FalloffMultiplier and always plays
    /// the first clip. With an empty Sounds array it plays nothing and does not throw.
    /// </summary>
    public void Play(Vector3 position)
    {
        if (Sounds.Length > 0) AudioSource.PlayClipAtPoint(Sounds[0], position, Volume);
    }
}

public sealed class ItemToggle : MonoBehaviour
{
    public bool toggleState, disabled;

    public void ToggleItem(bool toggle, int player = -1) => toggleState = toggle;
}

public sealed class ItemBattery : MonoBehaviour
{
    public float batteryLife = 100f;
    public Transform? batteryTransform;
}

public sealed class ItemEquippable : MonoBehaviour
{
    public Sprite? ItemIcon;
    public SemiFunc.emojiIcon itemEmojiIcon;
}

public sealed class BatteryVisualLogic : MonoBehaviour { }

public sealed class PhysGrabObject : MonoBehaviour
{
    public bool grabbed, grabbedLocal, isRotating, isGun;
    public List<Transform> colliders = new();
    public float massOriginal, itemWidthX, itemHeightY, itemLengthZ;
}

public sealed class PhysGrabObjectBoxCollider : MonoBehaviour
{
    public bool drawGizmos = true, unEquipCollider;
}

public sealed class PhysGrabObjectCollider : MonoBehaviour
{
    public PhysGrabObject physGrabObject;
    public int colliderID;
}

public sealed class PhysGrabObjectImpactDetector : MonoBehaviour
{
    public List<Transform> colliderTransforms = new();
}

public sealed class ItemGunBullet : MonoBehaviour
{
    public HurtCollider hurtCollider;
    public LineRenderer shootLine;
    public Light hitLight;
}

public sealed class ItemGunMuzzleFlash : MonoBehaviour
{
    public Light shootLight;
}

public sealed class ItemGun : MonoBehaviour
{
    public enum State { Idle, Ready, Cooldown }

    public Transform gunMuzzle;
    public GameObject bulletPrefab, muzzleFlashPrefab;
    public int numberOfBullets = 1, batteryDrainFullBars;
    public float gunRandomSpread, gunRange, gunRecoilForce, cameraShakeMultiplier, shootCooldown, batteryDrain, misfirePercentageChange, investigateRadius;
    public bool batteryDrainFullBar, hasBuildUp, hasOneShot;
    public Sound? soundShoot, soundShootGlobal, soundNoAmmoClick;
    public State stateCurrent;
    public float stateTimer;

    private ItemToggle _toggle;
    private ItemBattery _battery;
    private bool _lastToggleState;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        _toggle = GetComponent<ItemToggle>();
        _battery = GetComponent<ItemBattery>();
        _lastToggleState = _toggle.toggleState;
        stateCurrent = State.Idle;
    }

    private void Update()
    {
        if (stateCurrent == State.Cooldown)
        {
            stateTimer += Time.deltaTime;
            if (stateTimer >= shootCooldown)
            {
                stateCurrent = State.Idle;
                stateTimer = 0f;
            }
        }

        if (_toggle.toggleState != _lastToggleState)
        {
            _lastToggleState = _toggle.toggleState;
            Shoot();
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Shoot()
    {
        if (_battery.batteryLife <= 0f)
        {
            soundNoAmmoClick?.Play(gunMuzzle.position);
            return false;
        }

        _battery.batteryLife -= batteryDrain;
        var damage = bulletPrefab.GetComponent<ItemGunBullet>().hurtCollider.enemyDamage;
        Console.WriteLine($"[game] {name} fired {numberOfBullets} x {damage}, battery {_battery.batteryLife:0.##}");
        soundShoot?.Play(gunMuzzle.position);
        // This stub reads the Rigidbody without a null check, so a gun built without one throws
        // here.
        var body = GetComponent<Rigidbody>();
        body.angularVelocity += transform.right * gunRecoilForce;
        MuzzleFlash();
        stateCurrent = State.Cooldown;
        stateTimer = 0f;
        return true;
    }

    /// <summary>The game shows its muzzle-flash prefab here; the stand-in draws nothing.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void MuzzleFlash() { }
}

public sealed class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    private static Item? _handgun;

    public Dictionary<string, Item> itemDictionary = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        instance = this;
        itemDictionary = new Dictionary<string, Item>();
        _handgun ??= BuildHandgun();
        foreach (var item in REPOLib.Modules.Items.Registered.Prepend(_handgun)) itemDictionary[item.name] = item;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    /// <summary>The vanilla handgun, kept under an inactive holder like a prefab asset.</summary>
    private static Item BuildHandgun()
    {
        var holder = new GameObject("Vanilla Prefabs");
        holder.SetActive(false);

        var root = Child(holder, "Item Gun Handgun");
        root.AddComponent<Rigidbody>();
        var grab = root.AddComponent<PhysGrabObject>();
        root.AddComponent<PhysGrabObjectImpactDetector>();
        var attributes = root.AddComponent<ItemAttributes>();
        var gun = root.AddComponent<ItemGun>();
        root.AddComponent<ItemToggle>();
        var battery = root.AddComponent<ItemBattery>();
        root.AddComponent<ItemEquippable>();

        var mesh = Child(root, "Mesh");
        var shape = new Mesh { vertices = new[] { new Vector3(-0.02f, -0.06f, -0.05f), new Vector3(0.02f, 0.04f, 0.12f) } };
        shape.RecalculateBounds();
        mesh.AddComponent<MeshFilter>().sharedMesh = shape;
        mesh.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material(Shader.Find("Standard")) };
        mesh.AddComponent<BoxCollider>().size = new Vector3(0.04f, 0.1f, 0.17f);
        mesh.AddComponent<PhysGrabObjectCollider>().physGrabObject = grab;
        grab.colliders.Add(mesh.transform);

        battery.batteryTransform = Child(root, "Battery").transform;
        battery.batteryTransform.gameObject.AddComponent<BatteryVisualLogic>();
        gun.gunMuzzle = Child(root, "Muzzle").transform;
        gun.gunMuzzle.localPosition = new Vector3(0f, 0.02f, 0.12f);
        gun.shootCooldown = 0.3f;
        gun.batteryDrain = 10f;
        gun.soundShoot = new Sound { Sounds = new[] { AudioClip.Create("handgun shot", 1, 1, 44100, false) } };

        var bulletPrefab = Child(holder, "Bullet");
        var bullet = bulletPrefab.AddComponent<ItemGunBullet>();
        bullet.hurtCollider = bulletPrefab.AddComponent<HurtCollider>();
        bullet.hurtCollider.enemyDamage = 35;
        bullet.shootLine = bulletPrefab.AddComponent<LineRenderer>();
        bullet.hitLight = bulletPrefab.AddComponent<Light>();
        gun.bulletPrefab = bulletPrefab;

        var flashPrefab = Child(holder, "Muzzle Flash");
        flashPrefab.AddComponent<ItemGunMuzzleFlash>().shootLight = flashPrefab.AddComponent<Light>();
        gun.muzzleFlashPrefab = flashPrefab;

        var item = ScriptableObject.CreateInstance<Item>();
        item.name = root.name;
        item.itemType = SemiFunc.itemType.gun;
        item.itemName = item.itemNameLocalized = "Handgun";
        item.maxAmount = item.maxAmountInShop = 1;
        item.value = ScriptableObject.CreateInstance<Value>();
        item.value.valueMin = 4.5f;
        item.value.valueMax = 5f;
        item.prefab = new PrefabRef { Prefab = root };
        attributes.item = item;
        return item;
    }
}

public sealed class ShopManager : MonoBehaviour
{
    public List<Item> potentialItems = new();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAllItemsFromStatsManager()
    {
        potentialItems.Clear();
        potentialItems.AddRange(StatsManager.instance.itemDictionary.Values.Where(item => !item.disabled && item.maxAmountInShop > 0));
    }
}
