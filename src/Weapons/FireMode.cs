/*
 * Lists five firing modes, from semi-automatic through bolt action.
 */
namespace BlackridgeArmory.Weapons;

internal enum FireMode
{
    SemiAuto,
    FullAuto,
    ThreeRoundBurst,
    PumpAction,
    BoltAction
}
