/*
 * Names the part an action animation moves: slide, pump forend or bolt.
 */
namespace BlackridgeArmory.Assets;

internal enum ActionAnimationType
{
    ReciprocatingSlide,
    PumpForend,
    BoltCycle
}
