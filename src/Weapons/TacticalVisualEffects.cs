/*
 * Drives per-shot cosmetics for a weapon. OnShotFired restarts a timed action cycle, tells any
 * SwayStabilizer on the same object to pause damping, and resets the per-shot sound and casing
 * flags. Update then advances the timer and, for each ActionAnimationType, moves the action part,
 * plays the action sound once and ejects one casing once. When animated actions are off or there
 * is no action part, the sound and casing still fire on a timer. The rest pose is captured once
 * and restored at the end of each cycle.
 */
using BlackridgeArmory.Assets;
using BlackridgeArmory.Config;
using UnityEngine;

namespace BlackridgeArmory.Weapons
{
    internal sealed class TacticalVisualEffects : MonoBehaviour
    {
        public string WeaponId = string.Empty;
        public ActionAnimationType ActionAnimation;
        public Transform? ActionTransform;
        public Transform? EjectionPortTransform;
        public float ActionRecoilDistance = 0.06f;
        public string CasingMeshFile = "casing_rifle.brmesh";
        public string ActionSfxFile = string.Empty;
        public float CasingScale = 1f;

        private Vector3 _actionRestPos;
        private Quaternion _actionRestRot;
        private bool _restCaptured;

        /// <summary>
        /// A negative value means idle; Update does nothing until OnShotFired sets it to 0.
        /// </summary>
        private float _animTime = -1f;
        private float _animDuration = 0.12f;
        private bool _actionSfxPlayed;
        private bool _casingEjected;
        /// <summary>
        /// Starts at -10 so the first shot can never fall inside the 0.03 s debounce.
        /// </summary>
        private float _lastTriggerTime = -10f;

        private AudioClip? _actionClip;
        private AudioClip? _clinkClip;
        private SwayStabilizer? _stabilizer;

        private void Awake()
        {
            CaptureRestPose();
            _stabilizer = GetComponent<SwayStabilizer>();

            if (!string.IsNullOrEmpty(ActionSfxFile))
            {
                _actionClip = AudioLoader.LoadWav(ActionSfxFile);
            }

            _clinkClip = AudioLoader.LoadWav("sfx_shell_clink.wav");
        }

        /// <summary>
        /// Records the pose only once, and only when ActionTransform exists, so a transform
        /// assigned after Awake is still captured on the first shot. Later calls never overwrite
        /// it, which keeps a mid-animation offset from becoming the new rest pose.
        /// </summary>
        private void CaptureRestPose()
        {
            if (_restCaptured || ActionTransform == null)
            {
                return;
            }

            _actionRestPos = ActionTransform.localPosition;
            _actionRestRot = ActionTransform.localRotation;
            _restCaptured = true;
        }

        public void OnShotFired()
        {
            // Calls less than 0.03 s after the last accepted one are dropped, so two calls in
            // quick succession do not restart the cycle or eject two casings.
            if (Time.time - _lastTriggerTime < 0.03f)
            {
                return;
            }

            _lastTriggerTime = Time.time;
            CaptureRestPose();
            _stabilizer?.NotifyShotFired();

            _animTime = 0f;
            _actionSfxPlayed = false;
            _casingEjected = false;

            switch (ActionAnimation)
            {
                // The slide ejects at once and marks the casing done. Pump and bolt eject partway
                // through their own animation instead.
                case ActionAnimationType.ReciprocatingSlide:
                    _animDuration = 0.105f;
                    EjectShellCasing();
                    _casingEjected = true;
                    break;
                case ActionAnimationType.PumpForend:
                    _animDuration = 0.44f;
                    break;
                case ActionAnimationType.BoltCycle:
                    _animDuration = 0.8f;
                    break;
            }
        }

        private void Update()
        {
            if (_animTime < 0f)
            {
                return;
            }

            _animTime += Time.deltaTime;

            // In the fallback path the casing comes out at 45% of the duration and the sound at
            // 0.15 s; for the 0.44 s pump, the casing comes at 0.198 s. With the 0.105 s slide
            // duration the cycle ends before 0.15 s, so no action sound plays on that path.
            if (!ArmoryConfig.EnableAnimatedActions.Value || ActionTransform == null || !_restCaptured)
            {
                if (!_casingEjected && _animTime >= _animDuration * 0.45f)
                {
                    EjectShellCasing();
                    _casingEjected = true;
                }

                if (!_actionSfxPlayed && _actionClip != null && _animTime >= 0.15f)
                {
                    PlayActionSound();
                    _actionSfxPlayed = true;
                }

                if (_animTime >= _animDuration)
                {
                    _animTime = -1f;
                }

                return;
            }

            switch (ActionAnimation)
            {
                case ActionAnimationType.ReciprocatingSlide:
                    UpdateReciprocatingSlide();
                    break;
                case ActionAnimationType.PumpForend:
                    UpdatePumpForend();
                    break;
                case ActionAnimationType.BoltCycle:
                    UpdateBoltCycle();
                    break;
            }

            // Snapping back to the rest pose at the end means a frame that overshoots the curve
            // leaves no leftover offset.
            if (_animTime >= _animDuration)
            {
                ActionTransform.localPosition = _actionRestPos;
                ActionTransform.localRotation = _actionRestRot;
                _animTime = -1f;
            }
        }

        private void UpdateReciprocatingSlide()
        {
            // The slide moves back over the first 32% of the duration and returns over the rest.
            // At 0.105 s the peak comes at about 0.034 s, at an offset of -ActionRecoilDistance on
            // local Z.
            float progress = Mathf.Clamp01(_animTime / _animDuration);
            float recoil;
            if (progress < 0.32f)
            {
                recoil = Mathf.SmoothStep(0f, 1f, progress / 0.32f);
            }
            else
            {
                recoil = Mathf.SmoothStep(1f, 0f, (progress - 0.32f) / 0.68f);
            }

            ActionTransform!.localPosition = _actionRestPos + new Vector3(0f, 0f, -ActionRecoilDistance * recoil);
        }

        private void UpdatePumpForend()
        {
            if (_animTime < 0.13f)
            {
                return;
            }

            if (!_actionSfxPlayed)
            {
                PlayActionSound();
                _actionSfxPlayed = true;
            }

            // The pump waits 0.13 s, pulls back for 0.15 s, ejects once the pull completes, then
            // returns over 0.16 s. It ends at 0.13 + 0.15 + 0.16 = 0.44 s, which matches
            // _animDuration.
            float local = _animTime - 0.13f;
            float recoil;
            if (local < 0.15f)
            {
                recoil = Mathf.SmoothStep(0f, 1f, local / 0.15f);
            }
            else
            {
                if (!_casingEjected)
                {
                    EjectShellCasing();
                    _casingEjected = true;
                }

                recoil = Mathf.SmoothStep(1f, 0f, Mathf.Clamp01((local - 0.15f) / 0.16f));
            }

            ActionTransform!.localPosition = _actionRestPos + new Vector3(0f, 0f, -ActionRecoilDistance * recoil);
        }

        private void UpdateBoltCycle()
        {
            if (_animTime < 0.22f)
            {
                return;
            }

            if (!_actionSfxPlayed)
            {
                PlayActionSound();
                _actionSfxPlayed = true;
            }

            // After a 0.22 s delay the bolt rotates 58° on local Z over 0.12 s, pulls back for
            // 0.16 s, ejects and pushes forward for 0.16 s, then rotates back over 0.14 s. That
            // totals 0.22 + 0.58 = 0.80 s, equal to the BoltCycle duration.
            float local = _animTime - 0.22f;
            float bolt;
            float recoil;

            if (local < 0.12f)
            {
                bolt = Mathf.SmoothStep(0f, 58f, local / 0.12f);
                recoil = 0f;
            }
            else if (local < 0.28f)
            {
                bolt = 58f;
                recoil = Mathf.SmoothStep(0f, 1f, (local - 0.12f) / 0.16f);
            }
            else if (local < 0.44f)
            {
                if (!_casingEjected)
                {
                    EjectShellCasing();
                    _casingEjected = true;
                }

                bolt = 58f;
                recoil = Mathf.SmoothStep(1f, 0f, (local - 0.28f) / 0.16f);
            }
            else
            {
                bolt = Mathf.SmoothStep(58f, 0f, Mathf.Clamp01((local - 0.44f) / 0.14f));
                recoil = 0f;
            }

            ActionTransform!.localPosition = _actionRestPos + new Vector3(0f, 0f, -ActionRecoilDistance * recoil);
            ActionTransform.localRotation = _actionRestRot * Quaternion.Euler(0f, 0f, bolt);
        }

        private void PlayActionSound()
        {
            if (_actionClip == null)
            {
                return;
            }

            // The action sound plays at 72% of WeaponAudioVolume, clamped to 0..1.
            float volume = Mathf.Clamp01(ArmoryConfig.WeaponAudioVolume.Value * 0.72f);
            AudioSource.PlayClipAtPoint(_actionClip, transform.position, volume);
        }

        private void EjectShellCasing()
        {
            if (!ArmoryConfig.EnableShellEjection.Value || EjectionPortTransform == null)
            {
                return;
            }

            // Any exception while building the casing, such as a mesh that fails to load, is
            // logged at debug level, so it does not propagate out of Update or OnShotFired.
            try
            {
                var mesh = MeshLoader.Load(CasingMeshFile);
                var casing = new GameObject("BR_ShellCasing");
                casing.transform.position = EjectionPortTransform.position;
                casing.transform.rotation = EjectionPortTransform.rotation * Quaternion.Euler(0f, 90f, 0f);
                casing.transform.localScale = Vector3.one * CasingScale;

                casing.AddComponent<MeshFilter>().sharedMesh = mesh.Mesh;
                casing.AddComponent<MeshRenderer>().sharedMaterials = MaterialLibrary.ResolveMaterials(mesh.MaterialIds);

                // The launch velocity mixes right, up and backward components from the port's
                // axes. With the midpoint values 2.05, 1.475 and 0.5, its speed is about 2.6.
                Vector3 lateral = EjectionPortTransform.right * Random.Range(1.6f, 2.5f);
                Vector3 up = EjectionPortTransform.up * Random.Range(1.1f, 1.85f);
                Vector3 back = -EjectionPortTransform.forward * Random.Range(0.25f, 0.75f);

                Vector3 spin = new Vector3(
                    Random.Range(-640f, 640f),
                    Random.Range(-520f, 520f),
                    Random.Range(-720f, 720f));

                var behaviour = casing.AddComponent<ShellCasingBehaviour>();
                // The raw WeaponAudioVolume is passed on; ShellCasingBehaviour scales it by 0.35
                // for the clink and skips the clink at 0.01 or below.
                behaviour.Launch(lateral + up + back, spin, _clinkClip, ArmoryConfig.WeaponAudioVolume.Value);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogDebug($"Shell casing spawn skipped: {ex.Message}");
            }
        }
    }
}
