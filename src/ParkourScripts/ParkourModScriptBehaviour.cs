/*
 * Lets the player drive a possessed unit with physics forces, using one instance per unit. Start
 * caches the unit, its rigidbodies, the particle service and PlayerActions. Update acts only while
 * the possession camera's current unit is this unit and that unit has input control. In that state
 * it rights the main rig, blocks fall damage, pushes the rigs from the move input, runs dash, jump
 * and combat, and switches off Balance. Update clears the canDash and canJump flags, and the
 * DashCooldown and JumpRoutine coroutines set them back after their delays.
 */
using HarmonyLib;
using InControl;
using Landfall.TABS;
using Landfall.TABS_Input;
using UnityEngine;
using System.Collections;
using Parkour;

namespace ParkourScripts
{
    public class ParkourModScriptBehaviour : MonoBehaviour
    {
        PlayerActions playerActions;
        /// <summary>
        /// Update scales this by Time.deltaTime before passing it to DynamicMovement. At 60 fps
        /// that is about 200 forward and about 67 sideways.
        /// </summary>
        public float moveMultiplier = 12000f;
        bool dashCooldownRunning = false;
        /// <summary>
        /// Measured with WaitForSeconds, so the wait stretches while ConstTimeApplyBehaviour slows
        /// or pauses time.
        /// </summary>
        public float dashCooldown = 4f;
        public float dashMultiplier = 1750f;
        public float jumpMultiplier = 15000f;
        private bool canJump = true;
        private bool canDash = true;
        /// <summary>
        /// True while this behaviour holds the unit's Balance off, so a release turns it back on.
        /// </summary>
        private bool steered = false;
        public float stabilizerTorque = 50f;

        private Unit unit;
        private Rigidbody[] cachedRigidbodies;
        private ParticlePlayer cachedParticles;
        private Transform cachedCam;

        private void Update()
        {
            MainCam cam = MainCam.instance;

            if (playerActions == null || !cam)
                return;

            try
            {
                CameraAbilityPossess camPossess = cam.GetComponentInParent<CameraAbilityPossess>();
                cachedCam = cam.transform;
                if (camPossess && camPossess.currentUnit == unit && unit.Input && unit.Input.hasControl)
                {
                    if (unit && unit.data && !unit.data.Dead && unit.data.mainRig)
                    {
                        // The cross product of the rig's up and world up is the axis that turns
                        // the rig back upright. Its length is the sine of the tilt: zero when
                        // upright and 1 at 90 degrees, where it gives an angular acceleration of
                        // stabilizerTorque.
                        Vector3 cross = Vector3.Cross(unit.data.mainRig.transform.up, Vector3.up);
                        unit.data.mainRig.AddTorque(cross * stabilizerTorque, ForceMode.Acceleration);

                        unit.data.takeFallDamage = false;
                        unit.data.cantFallForSeconds = 1f;
                        DynamicMovement(unit, moveMultiplier * Time.deltaTime);
                        // Dash cycle: a press dashes and clears canDash. The next frame sees
                        // canDash false with no cooldown running and starts DashCooldown once,
                        // which restores canDash after dashCooldown seconds.
                        if (canDash && playerActions.m_moveFast.IsPressed)
                        {
                            canDash = false;
                            Dash(unit, dashMultiplier);
                        }
                        else if (!canDash && !dashCooldownRunning)
                        {
                            dashCooldownRunning = true;
                            StartCoroutine(DashCooldown(unit, dashCooldown));
                        }
                        if (unit.data.targetData)
                            HandleCombat(unit, camPossess, unit.data.targetData.mainRig);
                        // A jump needs the unit grounded and no JumpRoutine in progress. canJump
                        // is cleared here and set back by the routine.
                        if (unit.data.isGrounded && playerActions.m_flyUp.IsPressed && canJump)
                        {
                            canJump = false;
                            StartCoroutine(JumpRoutine(unit, jumpMultiplier));
                        }

                        // The game's Balance component stays off while steered and is turned back
                        // on when the unit is dead, has no main rig or is released.
                        Balance bal = unit.data.GetComponent<Balance>();
                        if (bal)
                            bal.enabled = false;
                        steered = true;
                    }
                    else
                    {
                        Balance bal = unit.data.GetComponent<Balance>();
                        if (bal)
                            bal.enabled = true;
                    }
                }
                else if (steered)
                {
                    // Runs once after control ends, because clearing steered stops this branch
                    // from turning Balance on again on later frames.
                    steered = false;
                    Balance bal = unit.data.GetComponent<Balance>();
                    if (bal)
                        bal.enabled = true;
                }
            }
            catch (System.Exception e)
            {
                Loader.LogError(e.Message);
            }
        }

        void Start()
        {
            // Takes the first Unit under this object's root. Its allRigs list is read once here
            // and reused by every force method.
            unit = transform.root.GetComponentInChildren<Unit>();
            playerActions = PlayerActions.Instance;
            cachedParticles = ServiceLocator.GetService<ParticlePlayer>();
            cachedRigidbodies = unit.data.allRigs.AllRigs;
        }

        public void PlaySound(string soundEffect, float volume, float pitch)
        {
            SoundPlayer soundPlayer = ServiceLocator.GetService<SoundPlayer>();
            // Nothing plays if no SoundPlayer service is registered. The sound comes from the main
            // rig's position.
            if (soundPlayer)
                soundPlayer.PlaySoundEffect(soundEffect, volume, unit.data.mainRig.position, SoundEffectVariations.MaterialType.Default, null, pitch);
        }

        public IEnumerator JumpRoutine(Unit unit, float jumpForce)
        {
            // Both checks end the jump early and restore canJump if the unit is gone or is not the
            // unit this behaviour drives.
            if (!unit || unit != this.unit)
            {
                canJump = true;
                yield break;
            }

            // Crouch, then push: a downward push of a quarter of jumpForce (3750 with the default
            // 15000), a 0.15 second wait, then the full upward push with particles. canJump
            // returns 0.5 seconds later.
            ApplyGlobalForce(Vector3.down * (jumpForce / 4), false);

            PlaySound("Effects/Log", 1f, 0.5f);

            yield return new WaitForSeconds(0.15f);

            if (!unit || unit != this.unit)
            {
                canJump = true;
                yield break;
            }

            ApplyGlobalForce(Vector3.up * jumpForce, true);

            PlaySound("Effects/Log", 1.5f, 0.7f);

            yield return new WaitForSeconds(0.5f);

            canJump = true;
        }

        public IEnumerator DashCooldown(Unit unit, float cooldown)
        {
            yield return new WaitForSeconds(cooldown);
            PlaySound("Effects/Candlehead", 1.5f, 0.7f);
            // Plays a particle effect on every cached rig before the dash is re-armed.
            foreach (Rigidbody rb in cachedRigidbodies)
                cachedParticles.PlayEffect(2, rb.position, Vector3.up, null);
            dashCooldownRunning = false;
            canDash = true;
        }

        public void Dash(Unit unit, float force)
        {
            Vector3 movementDirection = unit.data.characterForwardObject.right * playerActions.m_move.X + unit.data.characterForwardObject.forward * playerActions.m_move.Y;
            // Normalizing keeps diagonal input as strong as straight input. With no input the
            // vector stays zero, and the dash falls back to the character's forward.
            movementDirection.Normalize();
            if (movementDirection == Vector3.zero)
                movementDirection = unit.data.characterForwardObject.forward;

            foreach (Rigidbody rb in cachedRigidbodies)
            {
                // Acceleration mode without dividing by mass gives every rig the same acceleration
                // for this one frame, whatever its mass.
                rb.AddForce(movementDirection * force, ForceMode.Acceleration);
                cachedParticles.PlayEffect(1, rb.position, Vector3.up, null);
            }
            PlaySound("Effects/Log", 1.5f, 0.7f);
        }

        public void DynamicMovement(Unit unit, float forwardForce)
        {
            // Sideways input gets a third of the forward force. Dividing by mass in Acceleration
            // mode acts like applying the plain force, so heavier rigs speed up less.
            Vector3 movementDirection = unit.data.characterForwardObject.right * playerActions.m_move.X * (forwardForce / 3) + unit.data.characterForwardObject.forward * playerActions.m_move.Y * forwardForce;

            foreach (Rigidbody rb in cachedRigidbodies)
                rb.AddForce(movementDirection / rb.mass, ForceMode.Acceleration);
        }

        private void ApplyGlobalForce(Vector3 force, bool showParticles)
        {
            if (cachedRigidbodies == null || cachedRigidbodies.Length == 0)
                return;

            foreach (Rigidbody rb in cachedRigidbodies)
            {
                if (rb)
                {
                    rb.AddForce(force / rb.mass, ForceMode.Acceleration);
                    if (showParticles && cachedParticles)
                        cachedParticles.PlayEffect(1, rb.position, Vector3.up, null);
                }
            }
        }

        private void HandleCombat(Unit unit, CameraAbilityPossess possess, Rigidbody targetRig)
        {
            WeaponHandler handler = unit.GetComponentInChildren<WeaponHandler>();
            if (handler == null)
                return;

            // Default reach, used when the pressed hand has no weapon and no earlier branch set
            // range. Each attack aims at the camera pivot plus the camera's forward times this
            // reach.
            float range = 2f;

            PossesionCamera cameraPivot = unit.GetComponentInChildren<PossesionCamera>();
            if (playerActions.m_possessAttack1.IsPressed)
            {
                if (handler.leftWeapon)
                    range = handler.leftWeapon.maxRange;
                handler.Attack(cameraPivot.transform.position + cachedCam.forward * range, targetRig, cachedCam.forward, WeaponHandler.ForceWeapon.left);
            }
            if (playerActions.m_possessAttack2.IsPressed)
            {
                if (handler.rightWeapon)
                    range = handler.rightWeapon.maxRange;
                handler.Attack(cameraPivot.transform.position + cachedCam.forward * range, targetRig, cachedCam.forward, WeaponHandler.ForceWeapon.right);
            }

            if (playerActions.m_possessAttack3.IsPressed)
            {
                // Attack 3 fires only the unit's conditional events marked as controllable by the
                // player.
                foreach (ConditionalEvent cEvent in unit.GetComponentsInChildren<ConditionalEvent>())
                {
                    if (cEvent.controllableByPlayer)
                        cEvent.CheckConditionsUpdate(false);
                }
            }
        }
    }
}
