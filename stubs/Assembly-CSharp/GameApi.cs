// Stand-in for the game's API: only the types and members that the mods call, with the few hooks
// (marked "host") that the example uses to load GameData, change scenes and move time on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public enum GameScenes { SPACECENTER, EDITOR, FLIGHT }
public enum ScenarioCreationOptions { AddToAllGames }
public enum ScreenMessageStyle { UPPER_LEFT }
public delegate void Callback();

[AttributeUsage(AttributeTargets.Field)]
public class KSPField : Attribute { public bool isPersistant; }

public class KSPAddon : Attribute
{
    public enum Startup { EveryScene = -1, SpaceCentre = (int)GameScenes.SPACECENTER, Flight = (int)GameScenes.FLIGHT }
    public readonly Startup startup;
    public KSPAddon(Startup startup, bool once) { this.startup = startup; }
}

public class KSPScenario : Attribute
{
    public readonly GameScenes[] tgtScenes;
    public KSPScenario(ScenarioCreationOptions createOptions, params GameScenes[] tgtScenes) { this.tgtScenes = tgtScenes; }
}

public class ScenarioModule : MonoBehaviour
{
    public virtual void OnAwake() { }
}

public class ConfigNode
{
    public string name;
    public readonly List<KeyValuePair<string, string>> values = new List<KeyValuePair<string, string>>();
    public readonly List<ConfigNode> nodes = new List<ConfigNode>();

    public ConfigNode(string name = "") { this.name = name; }

    public void AddValue(string name, string value) => values.Add(new KeyValuePair<string, string>(name, value));
    public bool HasValue(string name) => values.Exists(v => v.Key == name);
    public string GetValue(string name) => values.Find(v => v.Key == name).Value;

    /// <summary>
    /// Writes only this node's values after the header, with no child nodes or braces, whereas
    /// KSP's ConfigNode.Save writes the whole tree.
    /// </summary>
    public void Save(string path, string header)
    {
        var text = new StringBuilder();
        foreach (string line in header.Split('\n')) text.AppendLine("// " + line);
        foreach (var v in values) text.AppendLine(v.Key + " = " + v.Value);
        File.WriteAllText(path, text.ToString());
    }

    public static ConfigNode Load(string path)
    {
        var root = new ConfigNode("root");
        var open = new Stack<ConfigNode>();
        ConfigNode current = root;
        string lastName = "";
        foreach (string raw in File.ReadAllLines(path))
        {
            int comment = raw.IndexOf("//", StringComparison.Ordinal);
            string code = comment < 0 ? raw : raw.Substring(0, comment);
            foreach (string piece in code.Replace("{", "\n{\n").Replace("}", "\n}\n").Split('\n'))
            {
                string line = piece.Trim();
                int equals = line.IndexOf('=');
                if (line == "{")
                {
                    open.Push(current);
                    current.nodes.Add(current = new ConfigNode(lastName));
                }
                else if (line == "}") current = open.Pop();
                else if (equals >= 0) current.AddValue(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                else if (line.Length > 0) lastName = line;
            }
        }
        return root;
    }
}

public class GameDatabase
{
    public static readonly GameDatabase Instance = new GameDatabase();
    private string root;
    private List<ConfigNode> nodes = new List<ConfigNode>();

    // host: reads every *.cfg under the GameData folder, and the parts among them.
    public void Load(string gameData)
    {
        root = gameData;
        nodes = Directory.GetFiles(gameData, "*.cfg", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal)
            .SelectMany(f => ConfigNode.Load(f).nodes).ToList();
        PartLoader.LoadedPartsList = GetConfigNodes("PART").Select(AvailablePart.FromConfig).ToList();
    }

    public ConfigNode[] GetConfigNodes(string name) => nodes.Where(n => n.name == name).ToArray();

    /// <summary>
    /// Ignores asNormalMap and only checks that a .png file exists, giving an empty Texture2D,
    /// whereas KSP returns a texture it has loaded.
    /// </summary>
    public Texture2D GetTexture(string url, bool asNormalMap) => File.Exists(Path.Combine(root, url + ".png")) ? new Texture2D() : null;
}

public static class PartLoader
{
    public static List<AvailablePart> LoadedPartsList = new List<AvailablePart>();
}

public class AvailablePart
{
    public string name;
    public float cost;
    public ConfigNode internalConfig;
    public Part partPrefab;

    internal static AvailablePart FromConfig(ConfigNode node)
    {
        var part = new AvailablePart { name = node.GetValue("name"), cost = float.Parse(node.GetValue("cost") ?? "0", CultureInfo.InvariantCulture), internalConfig = node };
        part.partPrefab = new Part { partInfo = part };
        return part;
    }
}

public class Part : MonoBehaviour
{
    public AvailablePart partInfo;
    public Vessel vessel;

    /// <summary>
    /// Only removes the part from its vessel and prints a line, whereas KSP destroys the part in an
    /// explosion.
    /// </summary>
    public void explode()
    {
        vessel?.parts.Remove(this);
        Console.WriteLine(partInfo.name + " exploded");
    }
}

public class Vessel
{
    public List<Part> parts = new List<Part>();
}

public static class FlightGlobals
{
    public static Vessel ActiveVessel;
}

public class EventReport { }

public class EventVoid
{
    public delegate void OnEvent();
    private readonly List<OnEvent> handlers = new List<OnEvent>();
    public void Add(OnEvent handler) => handlers.Add(handler);
    public void Remove(OnEvent handler) => handlers.Remove(handler);
    public void Fire() { foreach (OnEvent handler in handlers.ToArray()) handler(); }
}

public class EventData<T>
{
    public delegate void OnEvent(T data);
    private readonly List<OnEvent> handlers = new List<OnEvent>();
    public void Add(OnEvent handler) => handlers.Add(handler);
    public void Remove(OnEvent handler) => handlers.Remove(handler);
    public void Fire(T data) { foreach (OnEvent handler in handlers.ToArray()) handler(data); }
}

public static class GameEvents
{
    public static readonly EventData<EventReport> onLaunch = new EventData<EventReport>();
    public static readonly EventData<GameScenes> onLevelWasLoaded = new EventData<GameScenes>();
    public static readonly EventVoid onEditorStarted = new EventVoid();
    public static readonly EventVoid onEditorRestart = new EventVoid();
    public static readonly EventVoid onGUIApplicationLauncherReady = new EventVoid();
}

public class UISkinDef { }

public static class HighLogic
{
    public static GameScenes LoadedScene;
    public static bool LoadedSceneIsEditor => LoadedScene == GameScenes.EDITOR;
    public static bool LoadedSceneIsFlight => LoadedScene == GameScenes.FLIGHT;
    public static UISkinDef UISkin = new UISkinDef();

    // host: the scene asked for, applied at the next frame.
    public static GameScenes? requestedScene;
    public static void LoadScene(GameScenes scene) => requestedScene = scene;
}

public static class Planetarium
{
    // host: the clock, moved on by the host.
    public static double universalTime;
    public static double GetUniversalTime() => universalTime;
}

public static class ScreenMessages
{
    /// <summary>
    /// Ignores duration and style and prints at once, whereas KSP shows the message on screen for
    /// that time.
    /// </summary>
    public static void PostScreenMessage(string message, float duration, ScreenMessageStyle style) => Console.WriteLine("[screen] " + message);
}

public static class PopupDialog
{
    /// <summary>
    /// Ignores the anchors, dialog name, persistence and skin, prints a line and returns nothing,
    /// whereas KSP returns the dialog it spawns.
    /// </summary>
    public static void SpawnPopupDialog(Vector2 anchorMin, Vector2 anchorMax, string dialogName, string title, string message, string buttonText, bool persistAcrossScenes, UISkinDef skin)
        => Console.WriteLine("[popup] " + title + ": " + message + " [" + buttonText + "]");
}

namespace KSP.UI.Screens
{
    public class ApplicationLauncher
    {
        [Flags] public enum AppScenes { SPACECENTER = 1, VAB = 2, SPH = 4 }
        public static readonly ApplicationLauncher Instance = new ApplicationLauncher();
        public readonly List<ApplicationLauncherButton> buttons = new List<ApplicationLauncherButton>();

        /// <summary>
        /// Ignores the hover, enable and disable callbacks and visibleInScenes, so the button stays
        /// in every scene until removed, whereas KSP shows it only in the scenes given.
        /// </summary>
        public ApplicationLauncherButton AddModApplication(Callback onTrue, Callback onFalse, Callback onHover, Callback onHoverOut, Callback onEnable, Callback onDisable, AppScenes visibleInScenes, Texture texture)
        {
            var button = new ApplicationLauncherButton { onTrue = onTrue, onFalse = onFalse, texture = texture };
            buttons.Add(button);
            return button;
        }

        public void RemoveModApplication(ApplicationLauncherButton button) => buttons.Remove(button);
    }

    public class ApplicationLauncherButton
    {
        public Callback onTrue, onFalse;
        public Texture texture;
        private bool on;

        // host: a click turns the button on or off and calls the matching callback.
        public void Click()
        {
            on = !on;
            (on ? onTrue : onFalse)?.Invoke();
        }
    }
}
