// The start: does the part of BepInEx and of the game, on the stand-ins in stubs/, then runs one frame
// for each line of standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using InControl;
using Landfall.TABS;
using Landfall.TABS_Input;
using UnityEngine;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Builds the world once, then turns each line of standard input into the controls held for
        /// one frame and prints the unit's state after that frame, until input ends.
        /// </summary>
        static void Main()
        {
            // As BepInEx does: every [BepInPlugin] type of the plugin goes on a manager object.
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Parkour.dll"));
            GameObject manager = new GameObject("BepInEx_Manager");
            foreach (Type type in plugin.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin))))
                manager.AddComponent(type);

            // The game's part: services, a camera that possesses the player, and a target.
            GameObject services = new GameObject("Services");
            services.AddComponent<SoundPlayer>();
            services.AddComponent<ParticlePlayer>();
            GameObject camera = new GameObject("Camera");
            CameraAbilityPossess possess = camera.AddComponent<CameraAbilityPossess>();
            camera.AddComponent<MainCam>();

            // Three rigs of mass 1, 2 and 0.5, stacked at heights 0, 1 and 2; the first becomes
            // mainRig, whose velocity is printed each frame.
            Unit player = MakeUnit("Player", 1f, 2f, 0.5f);
            player.Input = new UnitInput { hasControl = true };
            player.gameObject.AddComponent<WeaponHandler>().leftWeapon = new Weapon { maxRange = 3f };
            // The pivot is a child of the player, so GetComponentsInChildren on the player's
            // components reaches it.
            Child(player.gameObject, "PossessionPivot").AddComponent<PossesionCamera>().transform.position = new Vector3(0f, 1.5f, 0f);
            Child(player.gameObject, "Ability").AddComponent<ConditionalEvent>().controllableByPlayer = true;
            Child(player.gameObject, "Passive").AddComponent<ConditionalEvent>();
            // Only the target's data is kept, yet its object stays in the world and its components
            // run in every frame.
            player.data.targetData = MakeUnit("Target", 1f).data;
            possess.currentUnit = player;

            PlayerActions actions = PlayerActions.Instance;
            Dictionary<string, PlayerAction> keys = new Dictionary<string, PlayerAction>
            {
                { "pause", actions.m_toggleTime },
                { "slow", actions.m_toggleSlowMotion },
                { "veryslow", actions.m_toggleSuperSlow },
                { "dash", actions.m_moveFast },
                { "jump", actions.m_flyUp },
                { "attack1", actions.m_possessAttack1 },
                { "attack2", actions.m_possessAttack2 },
                { "attack3", actions.m_possessAttack3 },
            };
            int frame = 0;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Runs of spaces give no empty words; an empty line holds nothing, yet its frame
                // still runs.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The stick is reset on each line, so it is pushed only in frames whose line says
                // move.
                actions.m_move.X = actions.m_move.Y = 0f;
                for (int i = 0; i < words.Length; i++)
                {
                    // For example, "move 1 -0.5 jump" sets X to 1 and Y to -0.5 and steps i past
                    // both numbers; a move without two numbers after it is reported as unknown,
                    // and so are any numbers that follow it.
                    if (words[i] == "move" && i + 2 < words.Length
                        && float.TryParse(words[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out actions.m_move.X)
                        && float.TryParse(words[i + 2], NumberStyles.Float, CultureInfo.InvariantCulture, out actions.m_move.Y))
                        i += 2;
                    else if (!keys.ContainsKey(words[i]))
                        Console.WriteLine("Unknown input skipped: " + words[i]);
                }
                // Every known action is set each frame and is held only if its word is on the
                // line; a word given twice counts once.
                foreach (KeyValuePair<string, PlayerAction> key in keys)
                    key.Value.Set(words.Contains(key.Key));
                // The step is in real seconds; Engine.Frame scales it by Time.timeScale, so pause
                // and slow motion also slow the clock that coroutines wait on.
                Engine.Frame(1f / 60f);
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "frame {0}: timeScale {1}, velocity {2}, balance {3}",
                    ++frame, Time.timeScale, player.data.mainRig.velocity, player.data.GetComponent<Balance>().enabled ? "on" : "off"));
            }
        }

        static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        /// <summary>
        /// A grounded unit whose data and Balance sit on its own object, with one rig a mass under it.
        /// </summary>
        static Unit MakeUnit(string name, params float[] masses)
        {
            GameObject root = new GameObject(name);
            Unit unit = root.AddComponent<Unit>();
            unit.data = root.AddComponent<UnitData>();
            root.AddComponent<Balance>();
            unit.data.isGrounded = true;
            unit.data.characterForwardObject = root.transform;
            Rigidbody[] rigs = new Rigidbody[masses.Length];
            for (int i = 0; i < masses.Length; i++)
            {
                // Each rig is a child of the root, where GetComponentsInChildren finds it; rig i
                // sits at height i.
                rigs[i] = Child(root, "Rig").AddComponent<Rigidbody>();
                rigs[i].mass = masses[i];
                rigs[i].transform.position = new Vector3(0f, i, 0f);
            }
            unit.data.allRigs = new UnitRigs { AllRigs = rigs };
            // At least one mass is needed: with none, rigs[0] throws IndexOutOfRangeException.
            unit.data.mainRig = rigs[0];
            return unit;
        }
    }
}
