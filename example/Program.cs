// Plays Everest's part for one small room: builds the module, loads a few of the mod's entities by
// their ids, walks the player through them, and prints the flags and what was drawn or played.
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ReflectingPool;
using Monocle;
using StandIn;

// LoadModule builds the assembly's single concrete EverestModule subclass, fills its settings,
// session and save data, then calls Load. It also registers the assembly that LoadEntity searches,
// so it must run before any entity is loaded.
EverestModule module = Everest.LoadModule(typeof(ReflectingPoolModule).Assembly);
AreaData.Areas.Add(new AreaData("Example/Room", 1));
Level level = new(new Session(new AreaKey(0)));
Engine.Scene = level;

// The "ReflectingPool/" prefix makes Name match a [CustomEntity] id.
EntityData Place(int id, string name, float x, int width, params (string Key, object Value)[] attributes) => new() {
    Name = "ReflectingPool/" + name, Level = new LevelData { Name = "a-00" }, ID = id,
    Position = new Vector2(x, 0f), Width = width, Height = 32,
    Values = attributes.ToDictionary(a => a.Key, a => a.Value)
};

EntityData[] room = [
    Place(1, "SetFlagTrigger", 48f, 16, ("flag", "door_open")),
    Place(2, "FlagInvisibleBarrier", 96f, 8, ("Flag", "door_open"), ("FlagState", false)),
    Place(3, "AdvancedMusicParamTrigger", 120f, 64, ("parameters", "tension"), ("positionMode", "LeftToRight")),
    Place(4, "PlayerEchoExtended", 0f, 200, ("flag", "door_open"), ("reflectHorizontal", true)),
];
foreach (EntityData data in room) level.Add(Everest.LoadEntity(data, Vector2.Zero));
Player player = new(new Vector2(8f, 24f));
level.Add(player);

// The player moves 16 px right each frame, from x 8 to 184. Its hitbox spans x-4 to x+4, so it
// first overlaps the flag trigger (48 to 64) at frame 3, when x is 56.
for (int frame = 0; frame < 12; frame++) {
    Recorder.Clear();
    // The move comes before Update because Player.Update fires trigger enter, stay and leave from
    // the current overlap.
    player.X = 8f + frame * 16f;
    level.Update();
    level.Render();
    Solid barrier = level.Tracker.GetEntity<Solid>();
    Console.WriteLine($"frame {frame,2}: player x {player.X,3}  flags [{string.Join(", ", level.Session.Flags)}]  barrier solid {barrier.Collidable}");
    foreach (Heard heard in Recorder.Heard) Console.WriteLine($"    heard {heard.What} {heard.Name} = {heard.Value:0.00}");
    // PlayerSprite ids start with player_, so hair and hair.border draws are left out.
    foreach (Drawn drawn in Recorder.Drawn.Where(d => d.What.StartsWith("player_"))) {
        Console.WriteLine($"    drew {drawn.What} at {drawn.Position} into {drawn.Target ?? "screen"}");
    }
}

level.End();
// Unloading drops the assembly, so LoadEntity no longer finds the mod's entities.
Everest.UnloadModule(module);
Console.WriteLine("module unloaded");
