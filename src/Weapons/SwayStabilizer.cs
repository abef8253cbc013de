/*
 * Damps the spin of a held item's Rigidbody each physics step. It skips this when config disables
 * it, when the item is not a Blackridge weapon and vanilla guns are excluded, while the player is
 * rotating the item, or while a shot's recoil grace window is open.
 */
using BlackridgeArmory.Config;
using UnityEngine;

namespace BlackridgeArmory.Weapons
{
    internal sealed class SwayStabilizer : MonoBehaviour
    {
        public bool IsBlackridgeWeapon;

        private PhysGrabObject? _physGrab;
        private Rigidbody? _rb;
        private float _recoilGraceUntil;

        private void Awake()
        {
            _physGrab = GetComponent<PhysGrabObject>();
            _rb = GetComponent<Rigidbody>();
        }

        public void NotifyShotFired(float graceSeconds = 0.09f)
        {
            // Max keeps the later deadline, so a short grace cannot cut off a longer one already
            // pending. The default 0.09 s is what a plain NotifyShotFired() call sets.
            _recoilGraceUntil = Mathf.Max(_recoilGraceUntil, Time.time + graceSeconds);
        }

        private void FixedUpdate()
        {
            if (_physGrab == null || _rb == null || !_physGrab.grabbed)
            {
                return;
            }

            if (!ArmoryConfig.EnableStrengthSwayStabilizer.Value)
            {
                return;
            }

            if (!IsBlackridgeWeapon && !ArmoryConfig.ApplyStabilizerToVanillaGuns.Value)
            {
                return;
            }

            if (_physGrab.isRotating || Time.time < _recoilGraceUntil)
            {
                return;
            }

            float damp = Mathf.Clamp01(ArmoryConfig.StabilizerDamping.Value);
            if (damp <= 0.001f)
            {
                return;
            }

            // At damping 0.5, keep is 0.84 and the spin cap is 9.4 rad/s; at damping 1 they reach
            // 0.68 and 4.8.
            float keep = Mathf.Lerp(1f, 0.68f, damp);
            _rb.angularVelocity *= keep;

            float maxOmega = Mathf.Lerp(14f, 4.8f, damp);
            if (_rb.angularVelocity.sqrMagnitude > maxOmega * maxOmega)
            {
                _rb.angularVelocity = _rb.angularVelocity.normalized * maxOmega;
            }
        }
    }
}
