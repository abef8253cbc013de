/*
 * Adds automatic and burst fire on top of ItemGun. In full-auto, while the local holder keeps fire
 * held, ItemToggle is flipped at a fixed interval. In three-round burst, after a shot, the master
 * client or single player fires the remaining rounds by resetting the gun to Idle and calling
 * Shoot directly. IsExecutingBurstFollowup is true only during those direct Shoot calls, so
 * NotifyMasterShotFired ignores them instead of starting a new burst from each one.
 */
using BlackridgeArmory.Config;
using UnityEngine;

namespace BlackridgeArmory.Weapons
{
    internal sealed class TacticalFireController : MonoBehaviour
    {
        public FireMode FireMode;
        public float AutoFireInterval = 0.115f;
        public float BurstShotInterval = 0.075f;
        public int BurstCount = 3;

        private ItemGun? _itemGun;
        private ItemToggle? _itemToggle;
        private ItemBattery? _itemBattery;
        private PhysGrabObject? _physGrab;
        private bool _wasHoldingFire;
        private float _nextAutoToggleTime;
        private int _burstShotsRemaining;
        private float _nextBurstTime;

        internal bool IsExecutingBurstFollowup { get; private set; }

        private void Awake()
        {
            _itemGun = GetComponent<ItemGun>();
            _itemToggle = GetComponent<ItemToggle>();
            _itemBattery = GetComponent<ItemBattery>();
            _physGrab = GetComponent<PhysGrabObject>();
        }

        public void NotifyMasterShotFired()
        {
            if (FireMode != FireMode.ThreeRoundBurst || IsExecutingBurstFollowup)
            {
                return;
            }

            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                return;
            }

            // With BurstCount 3 this queues 2 follow-up shots. The interval is floored at 0.045 s,
            // so the default 0.075 s is used as is.
            _burstShotsRemaining = Mathf.Max(0, BurstCount - 1);
            _nextBurstTime = Time.time + Mathf.Max(0.045f, BurstShotInterval);
        }

        private void Update()
        {
            if (_itemGun == null || _itemToggle == null || _itemBattery == null || _physGrab == null)
            {
                return;
            }

            if (FireMode == FireMode.FullAuto)
            {
                UpdateFullAuto();
                return;
            }

            if (FireMode == FireMode.ThreeRoundBurst && _burstShotsRemaining > 0)
            {
                UpdateBurstFollowups();
            }
        }

        private void UpdateFullAuto()
        {
            if (!_physGrab!.grabbedLocal || _itemToggle!.disabled)
            {
                _wasHoldingFire = false;
                return;
            }

            if (!SemiFunc.InputHold(InputKey.Fire))
            {
                _wasHoldingFire = false;
                return;
            }

            // The first frame of a hold toggles nothing. It only sets the first automatic toggle
            // at max(0.09, 1.25 × interval), about 0.144 s at the default 0.115.
            if (!_wasHoldingFire)
            {
                _wasHoldingFire = true;
                _nextAutoToggleTime = Time.time + Mathf.Max(0.09f, AutoFireInterval * 1.25f);
                return;
            }

            if (Time.time < _nextAutoToggleTime)
            {
                return;
            }

            // At battery life 0.1 or below, checks back off to one every 0.35 s instead of
            // toggling.
            if (_itemBattery!.batteryLife <= 0.1f)
            {
                _nextAutoToggleTime = Time.time + 0.35f;
                return;
            }

            if (_itemGun!.stateCurrent == ItemGun.State.Idle || _itemGun.stateCurrent == ItemGun.State.Ready)
            {
                // Toggles only when the gun is Idle or Ready. Otherwise the timer is left alone
                // and the check repeats on the next frame.
                _itemToggle.ToggleItem(!_itemToggle.toggleState, SemiFunc.PhotonViewIDPlayerAvatarLocal());
                _nextAutoToggleTime = Time.time + Mathf.Max(0.06f, AutoFireInterval);
            }
        }

        private void UpdateBurstFollowups()
        {
            // Losing master status, an inactive object or battery life at 0.1 or below each drop
            // all remaining follow-ups rather than pausing them.
            if (!SemiFunc.IsMasterClientOrSingleplayer())
            {
                _burstShotsRemaining = 0;
                return;
            }

            if (!gameObject.activeInHierarchy || _itemBattery!.batteryLife <= 0.1f)
            {
                _burstShotsRemaining = 0;
                return;
            }

            if (Time.time < _nextBurstTime)
            {
                return;
            }

            _burstShotsRemaining--;
            _nextBurstTime = Time.time + Mathf.Max(0.045f, BurstShotInterval);

            IsExecutingBurstFollowup = true;
            // State and timer are reset right before Shoot. The finally clears the flag even if
            // Shoot throws, so later shots can still start a new burst.
            try
            {
                _itemGun!.stateCurrent = ItemGun.State.Idle;
                _itemGun.stateTimer = 0f;
                _itemGun.Shoot();
            }
            finally
            {
                IsExecutingBurstFollowup = false;
            }
        }
    }
}
