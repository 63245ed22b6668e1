using System.IO;
using System.Linq;
using System.Reflection;
using InControl;
using Landfall.TABS;
using Landfall.TABS_Input;
using Parkour;
using ParkourScripts;
using UnityEngine;
using Xunit;

// The engine stand-in and Harmony are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Parkour.Tests
{
    public class PluginTests
    {
        readonly StringWriter output = new StringWriter();
        readonly PlayerActions actions = new PlayerActions();

        string Printed
        {
            get { return output.ToString(); }
        }

        /// <summary>
        /// A new world with the plugin loaded as BepInEx loads it.
        /// </summary>
        public PluginTests()
        {
            Engine.Clear();
            // PlayerActions.Instance is static, so each test puts its own fresh actions there.
            PlayerActions.Instance = actions;
            // enableDebug is static and the logging test sets it true, so it is reset before every
            // load.
            Loader.enableDebug = false;
            System.Console.SetOut(output);
            // AddComponent runs the loader's Awake at once, so its load message is already printed
            // before any frame.
            new GameObject("BepInEx_Manager").AddComponent<Loader>();
        }

        /// <summary>
        /// One frame of 1/60 s with only the given actions held.
        /// </summary>
        void Frame(params PlayerAction[] pressed)
        {
            // Every PlayerAction field is set on each call, so any action not named is released.
            foreach (PlayerAction action in typeof(PlayerActions).GetFields().Select(f => f.GetValue(actions)).OfType<PlayerAction>())
                action.Set(pressed.Contains(action));
            Engine.Frame(1f / 60f);
        }

        /// <summary>
        /// A grounded unit with control, rigs of mass 1 and 2, a weapon handler and a target,
        /// possessed by the camera and started by the frame loop.
        /// </summary>
        Unit Possessed()
        {
            GameObject services = new GameObject("Services");
            services.AddComponent<SoundPlayer>();
            services.AddComponent<ParticlePlayer>();
            GameObject root = new GameObject("Unit");
            Unit unit = root.AddComponent<Unit>();
            unit.Input = new UnitInput { hasControl = true };
            unit.data = root.AddComponent<UnitData>();
            root.AddComponent<Balance>();
            root.AddComponent<WeaponHandler>();
            unit.data.isGrounded = true;
            unit.data.characterForwardObject = root.transform;
            unit.data.targetData = new GameObject("Target").AddComponent<UnitData>();
            // Rig 0 sits on the root and rig 1, of mass 2, on a child, so the effect of mass shows
            // in the velocities.
            unit.data.allRigs = new UnitRigs { AllRigs = new[] { root.AddComponent<Rigidbody>(), Child(root, "Leg").AddComponent<Rigidbody>() } };
            unit.data.allRigs.AllRigs[1].mass = 2f;
            unit.data.mainRig = unit.data.allRigs.AllRigs[0];
            GameObject camera = new GameObject("Camera");
            camera.AddComponent<MainCam>();
            camera.AddComponent<CameraAbilityPossess>().currentUnit = unit;
            Frame();
            Frame();
            return unit;
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        [Fact]
        public void LoadingCreatesTimeControlAndEveryUnitGetsOneBehaviour()
        {
            Assert.Contains("Parkour Successfully loaded!", Printed);
            // Loading also puts a ConstTimeApplyBehaviour on an object named
            // ConstTimeApplierObject, which the locator finds among live components.
            Assert.Equal("ConstTimeApplierObject", ServiceLocator.GetService<ConstTimeApplyBehaviour>().gameObject.name);

            Unit unit = new GameObject("Unit").AddComponent<Unit>();
            // The first frame starts the unit; calling its Start again by hand checks that a
            // second start adds no second behaviour.
            Frame();
            typeof(Unit).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(unit, null);
            Assert.Single(unit.GetComponentsInChildren<ParkourModScriptBehaviour>());
        }

        [Fact]
        public void LogLinesPrintOnlyWhileDebugIsOn()
        {
            Loader.Log("a");
            Loader.LogWarning("b");
            Loader.LogError("c");
            Assert.DoesNotContain("Parkour [", Printed);

            Loader.enableDebug = true;
            Loader.Log("a");
            Loader.LogWarning("b");
            Loader.LogError("c");
            Assert.Contains("Parkour [Log] : a", Printed);
            Assert.Contains("Parkour [Warn] : b", Printed);
            Assert.Contains("Parkour [Error] :c", Printed);
        }

        [Fact]
        public void TimeKeysToggleOneModeAndLeaveOtherTimeScalesAlone()
        {
            Frame();
            // Each press of the pause key comes after a frame with the key released; the first
            // press pauses and the second restores 1.
            Frame(actions.m_toggleTime);
            Assert.Equal(0f, Time.timeScale);
            Frame();
            Frame(actions.m_toggleTime);
            Assert.Equal(1f, Time.timeScale);
            // Slow is 0.1 and very slow is 0.01; pressing slow while very slow is on switches to
            // 0.1 rather than back to 1.
            Frame(actions.m_toggleSlowMotion);
            Assert.Equal(0.1f, Time.timeScale);
            Frame(actions.m_toggleSuperSlow);
            Assert.Equal(0.01f, Time.timeScale);
            Frame(actions.m_toggleSlowMotion);
            Assert.Equal(0.1f, Time.timeScale);

            // A scale set from outside, with no mode on, is kept through a frame.
            Time.timeScale = 0.5f;
            Frame();
            Assert.Equal(0.5f, Time.timeScale);
        }

        [Fact]
        public void PossessedUnitIsSteeredAndOthersAreLeftAlone()
        {
            Unit unit = Possessed();
            Rigidbody[] rigs = unit.data.allRigs.AllRigs;
            Balance balance = unit.data.GetComponent<Balance>();
            // With rig 0's up along x, steering gives it an angular velocity of 1 about z, which
            // means torques summing to 50 over the 0.02 step.
            rigs[0].transform.up = new Vector3(1f, 0f, 0f);
            actions.m_move.X = actions.m_move.Y = 1f;
            Frame();
            // 12000 x 1/60 forward, a third of it sideways, over the mass, times the 0.02 s step.
            Assert.Equal(4f, rigs[0].velocity.z, 3);
            Assert.Equal(4f / 3f, rigs[0].velocity.x, 3);
            Assert.Equal(2f, rigs[1].velocity.z, 3);
            Assert.Equal(1f, rigs[0].angularVelocity.z, 3);
            // While the unit is steered, fall damage is off, falling is blocked for 1 s and
            // Balance is disabled.
            Assert.False(unit.data.takeFallDamage);
            Assert.Equal(1f, unit.data.cantFallForSeconds);
            Assert.False(balance.enabled);

            // A dead unit gets its Balance back.
            unit.data.Dead = true;
            Frame();
            Assert.True(balance.enabled);

            // The frame alive with control steers again and takes z to 8; the next two frames,
            // first without control and then with no possessed unit, leave velocity there and
            // Balance enabled.
            unit.data.Dead = false;
            Frame();
            unit.Input.hasControl = false;
            Frame();
            Assert.True(balance.enabled);
            ServiceLocator.GetService<CameraAbilityPossess>().currentUnit = null;
            unit.Input.hasControl = true;
            Frame();
            Assert.Equal(8f, rigs[0].velocity.z, 3);
            Assert.True(balance.enabled);
        }

        [Fact]
        public void DashPushesEveryRigAlikeThenWaitsForItsCooldown()
        {
            Rigidbody[] rigs = Possessed().data.allRigs.AllRigs;
            Frame(actions.m_moveFast);
            // Every rig gets 35 on z whatever its mass, unlike steering, which is divided by mass.
            Assert.All(rigs, rig => Assert.Equal(35f, rig.velocity.z, 3));
            Assert.Contains("Sound: Effects/Log", Printed);

            // Neither the press right after the dash nor one about 3 scaled seconds later pushes
            // again, so the velocities stay at 35; the 3 s come from Engine.Frame(6f) at scale
            // 0.5.
            Frame(actions.m_moveFast);
            Frame();
            Time.timeScale = 0.5f;
            Engine.Frame(6f);
            Frame(actions.m_moveFast);
            Assert.All(rigs, rig => Assert.Equal(35f, rig.velocity.z, 3));
            Assert.DoesNotContain("Effects/Candlehead", Printed);

            // One more scaled second ends the wait, and the Candlehead sound and particle effect 2
            // then print.
            Time.timeScale = 1f;
            Engine.Frame(1f);
            Assert.Contains("Sound: Effects/Candlehead", Printed);
            Assert.Contains("Particles: 2", Printed);
            // With the stick along x, this dash puts its 35 on x, where the first dash went along
            // z.
            actions.m_move.X = 1f;
            Frame(actions.m_moveFast);
            // The stick also moves the unit sideways: a third of 12000 x 1/60, over the mass, times 0.02.
            Assert.All(rigs, rig => Assert.Equal(35f + 4f / 3f / rig.mass, rig.velocity.x, 3));
        }

        [Fact]
        public void JumpCrouchesThenLeapsOnlyWhenGrounded()
        {
            Unit unit = Possessed();
            Rigidbody rig = unit.data.mainRig;
            // Off the ground, the jump key does nothing.
            unit.data.isGrounded = false;
            Frame(actions.m_flyUp);
            Assert.Equal(0f, rig.velocity.y);

            unit.data.isGrounded = true;
            // On the ground, the jump first pushes mainRig down to -75; 0.1 s later nothing has
            // changed, and within another 0.1 s a push of 300 takes it to 225, with particle
            // effect 1 and the sound at volume 1.5.
            Frame(actions.m_flyUp);
            Assert.Equal(-75f, rig.velocity.y, 3);
            Engine.Frame(0.1f);
            Assert.Equal(-75f, rig.velocity.y, 3);
            Assert.DoesNotContain("Particles", Printed);
            Engine.Frame(0.1f);
            Assert.Equal(225f, rig.velocity.y, 3);
            Assert.Contains("Particles: 1", Printed);
            Assert.Contains("Sound: Effects/Log volume 1.5", Printed);
        }

        [Fact]
        public void AttacksAimAlongTheCameraAtTheWeaponsRange()
        {
            Unit unit = Possessed();
            WeaponHandler handler = unit.GetComponent<WeaponHandler>();
            // The pivot is at height 2 and the camera looks along x, so an aim point is (0, 2, 0)
            // plus x times a range; with no weapons, both hands aim 2 ahead.
            Child(unit.gameObject, "Pivot").AddComponent<PossesionCamera>().transform.position = new Vector3(0f, 2f, 0f);
            MainCam.instance.transform.forward = new Vector3(1f, 0f, 0f);
            Frame(actions.m_possessAttack1, actions.m_possessAttack2);
            Assert.Contains("Attack: left hand at (2.00, 2.00, 0.00) towards (1.00, 0.00, 0.00)", Printed);
            Assert.Contains("Attack: right hand at (2.00, 2.00, 0.00)", Printed);

            // A left weapon of range 5 moves the aim of both hands to 5 while the right hand has
            // no weapon.
            handler.leftWeapon = new Weapon { maxRange = 5f };
            Frame(actions.m_possessAttack1, actions.m_possessAttack2);
            Assert.Contains("Attack: left hand at (5.00, 2.00, 0.00)", Printed);
            Assert.Contains("Attack: right hand at (5.00, 2.00, 0.00)", Printed);

            // A right weapon of its own, of range 1, brings the right hand's aim back to 1.
            handler.rightWeapon = new Weapon { maxRange = 1f };
            Frame(actions.m_possessAttack2);
            Assert.Contains("Attack: right hand at (1.00, 2.00, 0.00)", Printed);
        }

        [Fact]
        public void AbilityChecksOnlyPlayerControllableEvents()
        {
            Unit unit = Possessed();
            Child(unit.gameObject, "Ability").AddComponent<ConditionalEvent>().controllableByPlayer = true;
            Child(unit.gameObject, "Passive").AddComponent<ConditionalEvent>();
            Frame(actions.m_possessAttack3);
            Assert.Contains("Event checked: Ability", Printed);
            Assert.DoesNotContain("Event checked: Passive", Printed);
        }
    }
}
