/*
 * Loads the module through Everest, points Engine.Scene at a fresh Level, builds entities from
 * EntityData by name, and steps or renders frames on demand while Recorder collects draws and
 * sounds. Static helpers replace the chapter list and dialog, read chapter panel labels and filter
 * heard music values.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ReflectingPool;
using Monocle;
using MonoMod.Utils;
using StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReflectingPool.Tests;

/// <summary>A level as Everest and the game set it up: the module loaded, entities built by their ids.</summary>
internal sealed class Room : IDisposable {
    public readonly EverestModule Module;
    public readonly Level Level = new(new Session(new AreaKey(0)));
    public readonly Player Player;
    private int nextId;

    /// <summary>
    /// Recorder is cleared first so no draws or sounds carry over from earlier tests; with no
    /// position no Player is added and Player stays null.
    /// </summary>
    public Room(Vector2? player = null) {
        Recorder.Clear();
        Module = Everest.LoadModule(typeof(ReflectingPoolModule).Assembly);
        Engine.Scene = Level;
        if (player is { } at) Level.Add(Player = new Player(at));
    }

    /// <summary>
    /// Each public property of the anonymous attributes object becomes a Values entry under its own
    /// name; null attributes give an empty dictionary.
    /// </summary>
    public static EntityData Data(string name, float x, float y, int width, int height, object attributes = null, params Vector2[] nodes) => new() {
        Name = "ReflectingPool/" + name, Level = new LevelData { Name = "room" }, Position = new Vector2(x, y),
        Width = width, Height = height, Nodes = nodes,
        Values = attributes?.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(attributes)) ?? new()
    };

    public T Add<T>(string name, float x, float y, int width, int height, object attributes = null, params Vector2[] nodes) where T : Entity {
        EntityData data = Data(name, x, y, width, height, attributes, nodes);
        // IDs count up from 1 in Add order, so a rebuilt entity can reuse the number its first
        // copy got.
        data.ID = ++nextId;
        T entity = (T)Everest.LoadEntity(data, Vector2.Zero);
        Level.Add(entity);
        return entity;
    }

    public void Step(int frames = 1) {
        for (int i = 0; i < frames; i++) Level.Update();
    }

    public bool Flag(string flag) => Level.Session.GetFlag(flag);

    /// <summary>One frame drawn; what it drew.</summary>
    public List<Drawn> Render() {
        Recorder.Drawn.Clear();
        Level.Render();
        return Recorder.Drawn;
    }

    /// <summary>Area 0 is the only chapter, with its dialog lines loaded.</summary>
    public static void Chapter(string sid, int sides, string dialog) {
        AreaData.Areas.Clear();
        AreaData.Areas.Add(new AreaData(sid, sides));
        string file = Path.GetTempFileName();
        File.WriteAllText(file, dialog);
        Dialog.Load(file);
    }

    /// <summary>The mode labels of area 0's chapter panel after a reset.</summary>
    public static IEnumerable<string> PanelLabels() {
        OuiChapterPanel panel = new() { Area = new AreaKey(0) };
        panel.Reset();
        // The mode options sit in the panel's private "modes" field, read here through DynData.
        return new DynData<OuiChapterPanel>(panel).Get<List<OuiChapterPanel.Option>>("modes").Select(o => o.Label);
    }

    public static List<float> Music(string parameter) =>
        Recorder.Heard.Where(h => h.What == "music" && h.Name == parameter).Select(h => h.Value).ToList();

    /// <summary>
    /// The level ends before the module unloads.
    /// </summary>
    public void Dispose() {
        Level.End();
        Everest.UnloadModule(Module);
    }
}
