/*
 * Simulates one ejected shell casing without a Rigidbody. Launch sets its velocity and spin and
 * registers it in a shared queue capped at 36 casings, evicting the oldest first. Update then adds
 * gravity, raycasts each frame's movement against vision-obstructing layers to bounce, and plays a
 * clink on the first bounce. It shrinks the casing near the end of its 3.5 second life and
 * destroys it when that life runs out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BlackridgeArmory.Weapons
{
    internal sealed class ShellCasingBehaviour : MonoBehaviour
    {
        private const int MaxActiveCasings = 36;
        /// <summary>
        /// Shared by every casing, in launch order. A casing that expires in Update is not
        /// dequeued, so it can still sit in the queue and count toward the cap until it reaches the
        /// front; Unity's overloaded null check below skips its destroyed object.
        /// </summary>
        private static readonly Queue<ShellCasingBehaviour> ActiveCasings = new();

        private Vector3 _velocity;
        private Vector3 _angularVelocity;
        private float _lifeRemaining = 3.5f;
        private int _bounces;
        private bool _settled;
        private AudioClip? _clinkClip;
        private float _clinkVolume;
        private Vector3 _initialScale;

        public void Launch(Vector3 initialVelocity, Vector3 spinEuler, AudioClip? clinkClip, float clinkVolume)
        {
            _velocity = initialVelocity;
            _angularVelocity = spinEuler;
            _clinkClip = clinkClip;
            _clinkVolume = clinkVolume;
            _initialScale = transform.localScale;
            _lifeRemaining = 3.5f;
            _bounces = 0;
            _settled = false;

            ActiveCasings.Enqueue(this);
            while (ActiveCasings.Count > MaxActiveCasings)
            {
                var old = ActiveCasings.Dequeue();
                if (old != null)
                {
                    Destroy(old.gameObject);
                }
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            _lifeRemaining -= dt;
            if (_lifeRemaining <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            // The last 0.45 s shrink the casing linearly, so with 0.225 s left it is half its
            // launch scale.
            if (_lifeRemaining < 0.45f)
            {
                float fade = Mathf.Clamp01(_lifeRemaining / 0.45f);
                transform.localScale = _initialScale * fade;
            }

            if (_settled)
            {
                return;
            }

            _velocity += Physics.gravity * dt;
            Vector3 displacement = _velocity * dt;
            float sweep = displacement.magnitude;
            if (sweep > 0.0001f)
            {
                int layers = SemiFunc.LayerMaskGetVisionObstruct();
                // The ray reaches this frame's travel plus 0.015, so contact is caught slightly
                // early. On a hit the casing is placed 0.012 off the surface along the normal, so
                // the next ray does not start inside the collider.
                if (Physics.Raycast(transform.position, displacement / sweep, out RaycastHit hit, sweep + 0.015f, layers, QueryTriggerInteraction.Ignore))
                {
                    transform.position = hit.point + hit.normal * 0.012f;
                    _velocity = Vector3.Reflect(_velocity, hit.normal) * 0.42f;
                    _angularVelocity *= 0.55f;
                    _bounces++;

                    if (_bounces == 1 && _clinkClip != null && _clinkVolume > 0.01f)
                    {
                        AudioSource.PlayClipAtPoint(
                            _clinkClip,
                            hit.point,
                            Mathf.Clamp01(_clinkVolume * 0.35f));
                    }

                    // The casing settles after the third bounce, or once its speed drops below
                    // about 0.28 (the square root of 0.08). After that, Update only runs the
                    // lifetime fade.
                    if (_bounces >= 3 || _velocity.sqrMagnitude < 0.08f)
                    {
                        _settled = true;
                        _velocity = Vector3.zero;
                        _angularVelocity = Vector3.zero;
                    }
                }
                else
                {
                    transform.position += displacement;
                }
            }

            transform.Rotate(_angularVelocity * dt, Space.Self);
        }
    }
}
