// Stand-in for the game's own types, which cannot be had here: units, their data, the camera, weapons,
// events and the effect services. Effects print one line each instead of playing.
using System.Linq;
using InControl;
using UnityEngine;

namespace Landfall.TABS
{
    public class Unit : MonoBehaviour
    {
        public UnitData data;
        public UnitInput Input;

        void Start()
        {
        }
    }

    public class UnitInput : Object
    {
        public bool hasControl;
    }

    public class UnitRigs
    {
        public Rigidbody[] AllRigs;
    }

    public class UnitData : MonoBehaviour
    {
        public bool Dead;
        public Rigidbody mainRig;
        public bool takeFallDamage = true;
        public float cantFallForSeconds;
        public bool isGrounded;
        public UnitData targetData;
        public UnitRigs allRigs;
        public Transform characterForwardObject;
    }

    public class Balance : MonoBehaviour
    {
    }

    public class MainCam : MonoBehaviour
    {
        public static MainCam instance;

        void Awake()
        {
            instance = this;
        }
    }

    public class CameraAbilityPossess : MonoBehaviour
    {
        public Unit currentUnit;
    }

    public class PossesionCamera : MonoBehaviour
    {
    }

    public class Weapon : Object
    {
        public float maxRange;
    }

    public class WeaponHandler : MonoBehaviour
    {
        public enum ForceWeapon
        {
            left,
            right
        }

        public Weapon leftWeapon;
        public Weapon rightWeapon;

        public void Attack(Vector3 aimPoint, Rigidbody target, Vector3 direction, ForceWeapon weapon)
        {
            Debug.Log(string.Format("Attack: {0} hand at {1} towards {2}", weapon, aimPoint, direction));
        }
    }

    public class ConditionalEvent : MonoBehaviour
    {
        public bool controllableByPlayer;

        public void CheckConditionsUpdate(bool value)
        {
            Debug.Log("Event checked: " + gameObject.name);
        }
    }

    public class ParticlePlayer : MonoBehaviour
    {
        public void PlayEffect(int effect, Vector3 position, Vector3 direction, Transform parent)
        {
            Debug.Log(string.Format("Particles: {0} at {1}", effect, position));
        }
    }

    public class SoundEffectVariations
    {
        public enum MaterialType
        {
            Default
        }
    }

    public class SoundPlayer : MonoBehaviour
    {
        public void PlaySoundEffect(string effect, float volume, Vector3 position, SoundEffectVariations.MaterialType material, Transform parent, float pitch)
        {
            Debug.Log(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Sound: {0} volume {1} pitch {2}", effect, volume, pitch));
        }
    }

    public static class ServiceLocator
    {
        /// <summary>
        /// The live component of type T in the world, or null.
        /// </summary>
        public static T GetService<T>()
        {
            return Engine.Components().OfType<T>().FirstOrDefault();
        }
    }
}

namespace Landfall.TABS_Input
{
    public class PlayerActions
    {
        public static PlayerActions Instance = new PlayerActions();
        public PlayerAction m_toggleTime = new PlayerAction();
        public PlayerAction m_toggleSlowMotion = new PlayerAction();
        public PlayerAction m_toggleSuperSlow = new PlayerAction();
        public PlayerAction m_moveFast = new PlayerAction();
        public PlayerAction m_flyUp = new PlayerAction();
        public PlayerAction m_possessAttack1 = new PlayerAction();
        public PlayerAction m_possessAttack2 = new PlayerAction();
        public PlayerAction m_possessAttack3 = new PlayerAction();
        public PlayerTwoAxisAction m_move = new PlayerTwoAxisAction();
    }
}
