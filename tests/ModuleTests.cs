/*
 * Loads the module through Room and checks that a start-text panel label, a dash colour
 * controller's trail colour and a thrown object pressing a dash switch all take effect, then
 * disposes the room and checks that all three fall back to the game's defaults.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.ReflectingPool;
using Celeste.Mod.ReflectingPool.Controllers;
using Celeste.Mod.ReflectingPool.Entities;
using StandIn;

namespace ReflectingPool.Tests;

public class ModuleTests {
    [Fact]
    public void LoadInstallsEveryHookAndUnloadRemovesThem() {
        Room.Chapter("Test/Map", 1, "reflectingpool_starttext_Test_Map= Into the {#ff0000}Pool\n");

        Room room = new(new Vector2(0f, 0f));
        Assert.IsType<ReflectingPoolModule>(room.Module);
        Assert.IsType<ReflectingPoolModuleSettings>(ReflectingPoolModule.Settings);
        room.Add<DashColorController>("DashColorController", 0, 0, 8, 8, new { dashAColor = "00FF00" });
        GroupedDashSwitch button = room.Add<GroupedDashSwitch>("GroupedDashSwitch", 40, 0, 16, 8, new { flag = "pressed" });
        room.Step();

        (string Label, Color Trail, bool Pressed) Run() {
            string label = Room.PanelLabels().First();
            Recorder.Clear();
            room.Player.CreateTrail();
            new TheoCrystal(Vector2.Zero) { Speed = Vector2.UnitY }.OnCollideV(new CollisionData { Hit = button });
            return (label, Recorder.Drawn.Single(d => d.What == "trail").Color, room.Flag("pressed"));
        }

        Assert.Equal(("Into the Pool", new Color(0, 255, 0), true), Run());
        room.Level.Session.SetFlag("pressed", false);
        // Disposing unloads the module; the room is not in a using block because Run must still
        // work afterwards.
        room.Dispose();
        Assert.Equal(("A-Side", Player.NormalHairColor, false), Run());
    }
}
