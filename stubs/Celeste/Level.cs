// Stand-in for Celeste's level, session, map data, tags, graphics banks, audio, input and dialog.
// Audio, rumble, colour grades and vertex drawing are recorded in StandIn.Recorder, not played.
using System.Globalization;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using StandIn;

namespace Celeste;

public class Level : Scene {
    public Session Session;
    public readonly Camera Camera = new();
    public Vector2 Wind;
    public readonly ParticleSystem ParticlesFG = new();
    public bool InCutscene;
    public bool SkippingCutscene;
    public bool CanRetry = true;
    public bool PauseLock;

    /// <summary>
    /// In this stub the session is passed in directly, unlike the game, where a LevelLoader hands
    /// the session to a new Level.
    /// </summary>
    public Level(Session session) {
        Session = session;
    }

    /// <summary>Skips the running cutscene, if there is one.</summary>
    public void CancelCutscene() {
        if (!InCutscene) return;
        SkippingCutscene = true;
        InCutscene = false;
    }

    public void NextColorGrade(string next, float speed = 1f) => Recorder.Hear("grade", next, speed);
}

/// <summary>
/// Holds only a position, unlike Monocle's camera, which also has a matrix, zoom and viewport.
/// </summary>
public class Camera {
    public Vector2 Position;
}

public class Session {
    public AreaKey Area;
    public readonly HashSet<string> Flags = new();

    public Session(AreaKey area = default) {
        Area = area;
    }

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true) {
        if (setTo) Flags.Add(flag);
        else Flags.Remove(flag);
    }
}

public struct AreaKey {
    public int ID;

    public AreaKey(int id) {
        ID = id;
    }
}

/// <summary>The chapters known to the game: each has its SID and how many sides (A, B, C) it has.</summary>
public class AreaData {
    public static readonly List<AreaData> Areas = new();
    public readonly string SID;
    public readonly int Sides;

    public AreaData(string sid, int sides) {
        SID = sid;
        Sides = sides;
    }
}

public class LevelData {
    public string Name;
}

/// <summary>One placed entity of a map: its id, place, size, nodes and attributes.</summary>
public class EntityData {
    public string Name;
    public LevelData Level = new();
    public int ID;
    public Vector2 Position;
    public int Width;
    public int Height;
    public Vector2[] Nodes = [];
    public Dictionary<string, object> Values = new();

    public Vector2[] NodesOffset(Vector2 offset) => Nodes.Select(node => node + offset).ToArray();

    private bool Has(string key, out string value) {
        value = Values.TryGetValue(key, out object raw) ? Convert.ToString(raw, CultureInfo.InvariantCulture) : null;
        return value != null;
    }

    public string Attr(string key, string defaultValue = "") => Has(key, out string value) ? value : defaultValue;

    public float Float(string key, float defaultValue = 0f) =>
        Has(key, out string value) && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : defaultValue;

    public int Int(string key, int defaultValue = 0) =>
        Has(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;

    public bool Bool(string key, bool defaultValue = false) =>
        Has(key, out string value) && bool.TryParse(value, out bool result) ? result : defaultValue;

    public T Enum<T>(string key, T defaultValue = default) where T : struct, Enum =>
        Has(key, out string value) && System.Enum.TryParse(value, true, out T result) ? result : defaultValue;

    public Color HexColor(string key, Color defaultValue = default) =>
        Has(key, out string value) && value.Length > 0 ? Calc.HexToColor(value) : defaultValue;
}

public struct EntityID {
    public string Level;
    public int ID;

    public EntityID(string level, int id) {
        Level = level;
        ID = id;
    }

    public string Key => Level + ":" + ID;
}

/// <summary>
/// Plain bit ints in this stub, unlike the game's Tags, which are BitTag objects set up at startup.
/// </summary>
public static class Tags {
    public static readonly int Global = 1 << 0;
    public static readonly int HUD = 1 << 1;
    public static readonly int TransitionUpdate = 1 << 2;
}

/// <summary>The game itself, which holds the target that screen wipes draw into.</summary>
public class Celeste {
    public static readonly VirtualRenderTarget WipeTarget = VirtualContent.CreateRenderTarget("wipe-target", Engine.Width, Engine.Height);
}

public static class GFX {
    public static readonly Atlas Game = new();
    public static readonly SpriteBank SpriteBank = new();

    public static void DrawVertices(Matrix matrix, VertexPositionColor[] vertices, int vertexCount) =>
        Recorder.Draw("vertices", Vector2.Zero, Color.White, Vector2.One, vertices: vertices.Take(vertexCount).ToArray());
}

public static class Audio {
    public static void Play(string path) => Recorder.Hear("sound", path);

    public static void Play(string path, Vector2 position) => Recorder.Hear("sound", path, 0f, position);

    public static void SetMusicParam(string path, float value) => Recorder.Hear("music", path, value);
}

public enum RumbleStrength { Light }

public enum RumbleLength { Medium }

public static class Input {
    public static void Rumble(RumbleStrength strength, RumbleLength length) => Recorder.Hear("rumble", $"{strength} {length}");
}

/// <summary>Dialog text by key, read from "KEY= text" lines; lines starting with '#' are comments.</summary>
public static class Dialog {
    private static readonly Dictionary<string, string> lines = new(StringComparer.OrdinalIgnoreCase);

    public static void Load(string file) {
        foreach (string line in File.ReadLines(file)) {
            int split = line.IndexOf('=');
            if (split > 0 && !line.TrimStart().StartsWith('#')) lines[line[..split].Trim()] = line[(split + 1)..].Trim();
        }
    }

    public static bool Has(string key) => lines.ContainsKey(key);

    /// <summary>The text with its {commands} taken out.</summary>
    public static string Clean(string key) => Regex.Replace(lines[key], @"\{[^}]*\}", "").Trim();
}
