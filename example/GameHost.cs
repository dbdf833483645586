/*
 * Runs the two mod assemblies in a simulated game driven by text commands. Run turns each line
 * into host actions. A scene change is only requested, and the next Frame applies it before moving
 * the clock on 0.02 s, sending Update, stepping coroutines and gathering OnGUI drawing. LoadScene
 * destroys the old scene's objects and keeps their persistent fields in stored, keyed by
 * FieldInfo. It then creates each mod type whose KSPAddon or KSPScenario matches the new scene and
 * puts those fields back before Start. Lifecycle methods are found by name through reflection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using KSP.UI.Screens;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// Does the game's part: loads GameData, creates the mods' classes in their scenes as the game
    /// finds them, runs frames and takes the typed commands.
    /// </summary>
    public class GameHost : IDisposable
    {
        /// <summary>
        /// Each frame moves both the game clock and Time.deltaTime on by this much, so "wait 1"
        /// runs 50 frames.
        /// </summary>
        private const float FrameSeconds = 0.02f;

        /// <summary>
        /// Every type of the two mod assemblies, read once; LoadScene creates the matching ones in
        /// this array's order, which is also their Start order.
        /// </summary>
        private static readonly Type[] modTypes = new[] { typeof(DynamicBudgetMod.BudgetDataCore).Assembly, typeof(KrakenSurpriseMod.KrakenSurprise).Assembly }
            .SelectMany(assembly => assembly.GetTypes()).ToArray();

        private readonly List<MonoBehaviour> sceneObjects = new List<MonoBehaviour>();
        // The scenario modules' persistent fields, kept for the game between scenes.
        private readonly Dictionary<FieldInfo, object> stored = new Dictionary<FieldInfo, object>();

        /// <summary>
        /// The GameData goes into the static GameDatabase.Instance, which also replaces
        /// PartLoader.LoadedPartsList, so a newer host reloads over what an older one loaded.
        /// </summary>
        public GameHost(string gameData)
        {
            GameDatabase.Instance.Load(gameData);
        }

        /// <summary>
        /// Splits off the command word at the first space and keeps the rest as it is: "log   Fill
        /// Vehicle UP " gives text "  Fill Vehicle UP ", spaces included.
        /// </summary>
        public void Run(string line)
        {
            string[] words = line.TrimStart().Split(new[] { ' ' }, 2);
            string text = words.Length > 1 ? words[1] : "";
            switch (words[0])
            {
                case "": break;
                // Only records the request, and the Frame that follows loads the scene. The name
                // is parsed ignoring case, and an unknown name throws.
                case "scene": HighLogic.LoadScene((GameScenes)Enum.Parse(typeof(GameScenes), text, true)); Frame(); break;
                case "wait":
                    // Seconds over 0.02, rounded to even: "wait 0.9" runs 45 frames, while "wait
                    // 0.01" gives 0.5, which rounds to 0 frames.
                    for (int frames = (int)Math.Round(double.Parse(text, CultureInfo.InvariantCulture) / FrameSeconds); frames > 0; frames--) Frame();
                    break;
                // Jumps the clock, and the frame then adds 0.02 s more.
                case "warp": Planetarium.universalTime += double.Parse(text, CultureInfo.InvariantCulture); Frame(); break;
                case "toolbar": foreach (ApplicationLauncherButton button in ApplicationLauncher.Instance.buttons.ToArray()) button.Click(); Frame(); break;
                // Sets the button text that GUILayout.Button reports as pressed during this
                // frame's OnGUI; Frame clears it afterwards, so a click that matches no button is
                // dropped.
                case "click": GUILayout.clicked = text; Frame(); break;
                case "gui": foreach (string drawn in GUILayout.drawn) Console.WriteLine(drawn); break;
                case "parts": foreach (AvailablePart part in PartLoader.LoadedPartsList) Console.WriteLine(part.name + " " + part.cost.ToString(CultureInfo.InvariantCulture)); break;
                case "launch": GameEvents.onLaunch.Fire(new EventReport()); break;
                // The key counts as down only during the frame this runs, since Frame clears
                // Input.down at its end.
                case "key": Input.down.Add((KeyCode)Enum.Parse(typeof(KeyCode), text, true)); Frame(); break;
                case "log": Debug.Log(text); break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }

        private void Frame()
        {
            // A pending scene loads before Update, so the new scene's objects get their first
            // Update in this same frame.
            if (HighLogic.requestedScene is GameScenes scene)
            {
                HighLogic.requestedScene = null;
                LoadScene(scene);
            }
            Planetarium.universalTime += FrameSeconds;
            Time.deltaTime = FrameSeconds;
            // Disabled behaviours get no Update here, though the next step still moves their
            // coroutines on.
            foreach (MonoBehaviour behaviour in sceneObjects.Where(o => o.enabled).ToArray()) Send(behaviour, "Update");
            foreach (MonoBehaviour behaviour in sceneObjects.ToArray()) behaviour.StepCoroutines();
            // Cleared just before OnGUI, so afterwards it holds only this frame's drawing, which
            // is what "gui" prints.
            GUILayout.drawn.Clear();
            foreach (MonoBehaviour behaviour in sceneObjects.Where(o => o.enabled).ToArray()) Send(behaviour, "OnGUI");
            Input.down.Clear();
            GUILayout.clicked = null;
        }

        private void LoadScene(GameScenes scene)
        {
            UnloadScene();
            HighLogic.LoadedScene = scene;
            // A flight scene gets a fresh vessel with one Part per loaded part, and every other
            // scene has none.
            FlightGlobals.ActiveVessel = scene == GameScenes.FLIGHT ? NewVessel() : null;
            foreach (Type type in modTypes)
            {
                KSPAddon addon = type.GetCustomAttribute<KSPAddon>();
                KSPScenario scenario = type.GetCustomAttribute<KSPScenario>();
                // Startup values are defined from GameScenes, so comparing them as ints matches;
                // EveryScene, at -1, matches any scene.
                bool addonHere = addon != null && (addon.startup == KSPAddon.Startup.EveryScene || (int)addon.startup == (int)scene);
                bool scenarioHere = scenario != null && scenario.tgtScenes.Contains(scene);
                if (!addonHere && !scenarioHere) continue;

                var behaviour = (MonoBehaviour)Activator.CreateInstance(type);
                if (behaviour is ScenarioModule module)
                {
                    // OnAwake runs before the stored values are put back, so the saved fields win
                    // over whatever it sets.
                    module.OnAwake();
                    foreach (FieldInfo field in Persistent(type))
                    {
                        if (stored.TryGetValue(field, out object value)) field.SetValue(module, value);
                    }
                }
                sceneObjects.Add(behaviour);
            }
            foreach (MonoBehaviour behaviour in sceneObjects.ToArray()) Send(behaviour, "Start");

            GameEvents.onLevelWasLoaded.Fire(scene);
            if (scene == GameScenes.EDITOR) GameEvents.onEditorStarted.Fire();
            if (scene != GameScenes.FLIGHT) GameEvents.onGUIApplicationLauncherReady.Fire();
        }

        /// <summary>The game quits: the scene's objects are destroyed.</summary>
        public void Dispose() => UnloadScene();

        /// <summary>Destroys the scene's objects, keeping the scenario modules' persistent fields.</summary>
        private void UnloadScene()
        {
            // Saves the persistent fields of every behaviour, not only of scenario modules, though
            // LoadScene puts them back only into ScenarioModule instances.
            foreach (MonoBehaviour behaviour in sceneObjects)
            {
                foreach (FieldInfo field in Persistent(behaviour.GetType())) stored[field] = field.GetValue(behaviour);
                Send(behaviour, "OnDestroy");
            }
            sceneObjects.Clear();
        }

        private static Vessel NewVessel()
        {
            var vessel = new Vessel();
            foreach (AvailablePart info in PartLoader.LoadedPartsList) vessel.parts.Add(new Part { partInfo = info, vessel = vessel });
            return vessel;
        }

        private static IEnumerable<FieldInfo> Persistent(Type type) => type.GetFields().Where(f => f.GetCustomAttribute<KSPField>()?.isPersistant == true);

        /// <summary>
        /// Looks the method up by name, public or not, and does nothing when the type has none. An
        /// exception thrown inside reaches the caller wrapped in TargetInvocationException.
        /// </summary>
        private static void Send(object behaviour, string message) =>
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
    }
}
