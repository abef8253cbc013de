/*
 * Plays the weapons through the shared test host frame by frame, holding or tapping fire and
 * waiting in game time. Each test reads the captured output, the live casings, the action mesh's
 * position or the held rigidbody's spin. Output is taken and cleared before each measured step, so
 * counts cover only that step. Config switches and the master flag are static, so each test that
 * changes one resets it in finally.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using BlackridgeArmory.Config;
using BlackridgeArmory.Example;
using BlackridgeArmory.Weapons;
using UnityEngine;
using Xunit;

namespace BlackridgeArmory.Tests;

[Collection("game")]
public sealed class PlayTests
{
    /// <summary>
    /// Counts the "[game] … fired" lines, one per shot.
    /// </summary>
    private static int Shots(string output) => Regex.Matches(output, @"\[game\] .* fired").Count;

    /// <summary>
    /// Spawns the weapon, then clears the output, so the spawn's lines are not counted with the
    /// shots.
    /// </summary>
    private static string Press(string name, float seconds)
    {
        Host.Spawn(name);
        GameFixture.TakeOutput();
        Host.Fire(seconds);
        return GameFixture.TakeOutput();
    }

    /// <summary>Seconds of frames until the condition holds.</summary>
    private static float SecondsUntil(Func<bool> condition)
    {
        // The search stops after 120 frames, so a condition that never holds yields a bounded time
        // that fails the range check rather than hanging.
        var frames = 0;
        for (; !condition() && frames < 120; frames++)
        {
            Host.Wait(Host.FrameTime);
        }

        return frames * Host.FrameTime;
    }

    [Fact]
    public void SemiAutoFiresOncePerPress() => Assert.Equal(1, Shots(Press("Desert Eagle .50", 1f)));

    [Fact]
    public void FullAutoRepeatsWhileHeldAndStops()
    {
        // A one-second hold gives between 6 and 9 shots, and firing must stop once the trigger is
        // released.
        Assert.InRange(Shots(Press("AK-47", 1f)), 6, 9);
        Host.Wait(0.5f);
        Assert.Equal(0, Shots(GameFixture.TakeOutput()));

        Host.Wait(0.5f);
        // With the battery nearly empty, the same one-second hold yields only two shots.
        Host.Held!.GetComponent<ItemBattery>().batteryLife = 5f;
        Host.Fire(1f);
        Assert.Equal(2, Shots(GameFixture.TakeOutput()));
    }

    [Fact]
    public void BurstFiresThreeFromOnePressOnlyOnMaster()
    {
        // A single-frame press fires the burst's first shot in that frame, and the other two
        // follow within 0.3 s.
        Assert.Equal(1, Shots(Press("M4A1 Carbine", Host.FrameTime)));
        Host.Wait(0.3f);
        Assert.Equal(2, Shots(GameFixture.TakeOutput()));
        try
        {
            // On a non-master client the press yields a single shot and no burst.
            SemiFunc.IsMaster = false;
            Host.Wait(0.5f);
            Host.Fire(0.5f);
            Assert.Equal(1, Shots(GameFixture.TakeOutput()));
        }
        finally
        {
            SemiFunc.IsMaster = true;
        }
    }

    [Theory]
    [InlineData("SPAS-12", "sfx_spas12_pump", 0.13f, 0.28f, true)]
    [InlineData("AWM .338", "sfx_awm_bolt", 0.22f, 0.50f, true)]
    [InlineData("SPAS-12", "sfx_spas12_pump", 0.15f, 0.198f, false)]
    public void ActionCycleEjectsAndSoundsAtItsTimes(string name, string sound, float soundAt, float ejectAt, bool animated)
    {
        // Turning animation off changes the SPAS-12 timings from 0.13 s and 0.28 s to 0.15 s and
        // 0.198 s, and the action mesh must not move.
        ArmoryConfig.EnableAnimatedActions.Value = animated;
        try
        {
            // The wait lets casings from earlier tests expire, so LiveCasings reads zero until
            // this shot ejects.
            Host.Wait(4f);
            var action = Host.Spawn(name)!.gameObject.GetComponentsInChildren<Transform>(true).Single(t => t.name == "ActionMesh");
            var rest = action.localPosition;
            var moved = false;
            GameFixture.TakeOutput();
            Host.Fire(Host.FrameTime);
            // Polled every frame, this records whether the action mesh ever slid back behind its
            // rest position.
            bool Watch(bool seen)
            {
                moved |= action.localPosition.z < rest.z;
                return seen;
            }

            // The press's frame fires and runs the cycle's first frame.
            var heard = Host.FrameTime + SecondsUntil(() => Watch(GameFixture.Output.ToString().Contains(sound)));
            var ejected = heard + SecondsUntil(() => Watch(Host.LiveCasings() > 0));
            Host.Wait(0.5f);

            // Each time may be up to 0.001 s early and at most one frame late, since it is sampled
            // once per frame.
            Assert.InRange(heard, soundAt - 0.001f, soundAt + Host.FrameTime);
            Assert.InRange(ejected, ejectAt - 0.001f, ejectAt + Host.FrameTime);
            Assert.Equal(animated, moved);
            // The mesh must be back at rest once the cycle ends.
            Assert.Equal(rest.z, action.localPosition.z);
        }
        finally
        {
            ArmoryConfig.EnableAnimatedActions.Value = true;
        }
    }

    [Fact]
    public void CasingsSettleExpireAndCapAt36()
    {
        Host.Wait(4f);
        Press("Desert Eagle .50", Host.FrameTime);
        var casing = UnityEngine.Object.FindObjectsOfType<ShellCasingBehaviour>().Single();
        Host.Wait(2f);
        var settled = casing.transform.position;
        Host.Wait(1.2f);
        // After 2 s the casing rests at height 0.012 and stays put for the next 1.2 s.
        Assert.Equal(0.012f, settled.y, 3);
        Assert.Equal(settled, casing.transform.position);
        // By then it has shrunk below 0.95 scale, and it made exactly one clink sound.
        Assert.True(casing.transform.localScale.x < 0.95f);
        Assert.Single(Regex.Matches(GameFixture.TakeOutput(), "sfx_shell_clink"));
        Host.Wait(0.35f);
        // By 3.55 s it has been destroyed, which the engine's null comparison reports as null.
        Assert.True(casing == null);

        var effects = Host.Spawn("AK-47")!.GetComponent<TacticalVisualEffects>();
        for (var i = 0; i < 40; i++)
        {
            effects.OnShotFired();
            Host.Wait(2 * Host.FrameTime);
        }

        // Forty casings, fired two frames apart, leave only 36 alive.
        Assert.Equal(36, Host.LiveCasings());
    }

    [Fact]
    public void StabilizerDampsSpinOutsideTheRecoilGrace()
    {
        var body = Host.Spawn("AWM .338")!.GetComponent<Rigidbody>();
        Host.Spin(10f);
        Host.Wait(0.1f);
        // 0.1 s is five fixed steps of 0.02 s, so the spin is damped by 0.84 five times: 10 ×
        // 0.84⁵ ≈ 4.18.
        Assert.Equal(10f * MathF.Pow(0.84f, 5), body.angularVelocity.magnitude, 2);

        Host.Fire(Host.FrameTime);
        Host.Spin(10f);
        Host.Wait(2 * Host.FrameTime);
        // Just after a shot, the recoil grace leaves the spin undamped; 0.2 s later damping has
        // resumed.
        Assert.Equal(10f, body.angularVelocity.magnitude, 3);
        Host.Wait(0.2f);
        Assert.True(body.angularVelocity.magnitude < 5f);

        // While the player is rotating the object, the stabilizer leaves the spin alone.
        Host.Held!.GetComponent<PhysGrabObject>().isRotating = true;
        Host.Spin(10f);
        Host.Wait(0.2f);
        Assert.Equal(10f, body.angularVelocity.magnitude, 3);
    }

    [Fact]
    public void VanillaGunIsStabilizedOnlyWhenSwitchedOn()
    {
        // A vanilla gun gets no stabilizer unless the switch is on.
        Assert.Null(Host.Spawn("Handgun")!.GetComponent<SwayStabilizer>());
        ArmoryConfig.ApplyStabilizerToVanillaGuns.Value = true;
        try
        {
            // With the switch on, the stabilizer is added but does not mark the gun as one of the
            // plug-in's weapons, and it still damps the spin.
            Assert.False(Host.Spawn("Handgun")!.GetComponent<SwayStabilizer>().IsBlackridgeWeapon);
            Host.Spin(10f);
            Host.Wait(0.1f);
            Assert.True(Host.Held!.GetComponent<Rigidbody>().angularVelocity.magnitude < 5f);
        }
        finally
        {
            ArmoryConfig.ApplyStabilizerToVanillaGuns.Value = false;
        }
    }
}
