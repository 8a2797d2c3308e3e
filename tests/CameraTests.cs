/*
 * Drives the camera-target lerp trigger through a Room and reads back the player's camera anchor,
 * lerp and ignore-axis fields. Most tests go through Place, which adds one 64 by 64 trigger at the
 * origin with the given attributes and the three shared nodes, steps once with the player outside,
 * moves the player inside and steps again. Session flags are then set or cleared between steps,
 * and moving the player to x = -50 takes it out of every trigger again.
 */
using Celeste;

namespace ReflectingPool.Tests;

public class CameraTests {
    // Nodes mark screen centres: the anchors are (0, 0), (100, 0) and (200, 0).
    private static readonly Vector2[] Nodes = [new(160f, 90f), new(260f, 90f), new(360f, 90f)];

    /// <summary>
    /// The player starts at x = -50, outside the trigger's 0 to 64 span; the default x = 32 is its
    /// middle, which puts the player half way across for the LeftToRight test.
    /// </summary>
    private static (Room, Trigger) Place(object attributes, float x = 32f) {
        Room room = new(new Vector2(-50f, 40f));
        Trigger trigger = room.Add<Trigger>("CameraTargetLerpTrigger", 0, 0, 64, 64, attributes, Nodes);
        room.Step();
        room.Player.X = x;
        room.Step();
        return (room, trigger);
    }

    [Fact]
    public void CameraBlendsToTheFlaggedNodeOverTimeAndIsReleasedOnLeave() {
        (Room room, _) = Place(new { flags = "f1;f2", transitionTime = 0.5f });
        using (room) {
            Assert.Equal((Vector2.Zero, Vector2.One), (room.Player.CameraAnchor, room.Player.CameraAnchorLerp));
            room.Level.Session.SetFlag("f1");
            // 31 frames of 1/60 s pass the 0.5 s transition (30 frames), so the blend toward the
            // anchor of the node f1 selects, (100, 0), has ended.
            room.Step(31);
            Assert.Equal(new Vector2(100f, 0f), room.Player.CameraAnchor);
            room.Player.X = -50f;
            room.Step();
            Assert.Equal(Vector2.Zero, room.Player.CameraAnchorLerp);
        }
    }

    [Fact]
    public void LastTrueFlagWinsCappedAtTheLastNodeAndAChangeRestartsFromTheActiveNode() {
        Room room = new(new Vector2(-50f, 40f));
        using (room) {
            room.Level.Session.SetFlag("f1");
            room.Level.Session.SetFlag("f3");
            // With f1 and f3 both set, the last set flag, f3, would point past the three nodes, so
            // it is capped at the last one, (200, 0); snapOnEnter makes that hold right after one
            // step inside.
            room.Add<Trigger>("CameraTargetLerpTrigger", 0, 0, 64, 64, new { flags = "f1;f2;f3", snapOnEnter = true, easing = "Linear" }, Nodes);
            room.Step();
            room.Player.X = 32f;
            room.Step();
            Assert.Equal(new Vector2(200f, 0f), room.Player.CameraAnchor);

            room.Level.Session.SetFlag("f3", false);
            room.Step(15);
            room.Level.Session.SetFlag("f1", false);
            room.Step();
            // Clearing f3 made f1's node (100, 0) active; clearing f1 then blends toward (0, 0)
            // from that node, not from wherever the 15 frames left the anchor, so one linear frame
            // gives 100 - 100 / 60, which matches a one second transition.
            Assert.Equal(new Vector2(100f - 100f / 60f, 0f), room.Player.CameraAnchor, (a, b) => Vector2.Distance(a, b) < 1e-3f);
        }
    }

    [Fact]
    public void SpatialBlendFollowsPlaceAtFullStrength() {
        (Room room, _) = Place(new { flags = "f1", behavior = "FlagSwitch_Spatial", positionMode = "LeftToRight", strength = 0.8f });
        using (room) {
            room.Level.Session.SetFlag("f1");
            room.Step();
            // x = 32 is half way from left to right, so the anchor lies half way from node 0's (0,
            // 0) to the flagged node's (100, 0), at (50, 0); the lerp is the 0.8 strength.
            Assert.Equal((new Vector2(50f, 0f), new Vector2(0.8f)), (room.Player.CameraAnchor, room.Player.CameraAnchorLerp));
        }
    }

    [Fact]
    public void SequenceFollowsThePathThroughAllNodesOnOneAxis() {
        (Room room, _) = Place(new { behavior = "SequenceThroughNodes", positionMode = "LeftToRight", xOnly = true }, 16f);
        using (room) {
            // x = 16 is a quarter of the way across, and a quarter of the 0 to 100 to 200 path
            // through all three nodes is 50; the expected lerp is that same 0.25, and xOnly leaves
            // Y ignored.
            Assert.Equal((new Vector2(50f, 0f), new Vector2(0.25f)), (room.Player.CameraAnchor, room.Player.CameraAnchorLerp));
            Assert.Equal((false, true), (room.Player.CameraAnchorIgnoreX, room.Player.CameraAnchorIgnoreY));
        }
    }

    [Fact]
    public void DeleteFlagStopsWritingAndAnotherHoldingTriggerKeepsTheAnchor() {
        (Room room, _) = Place(new { deleteFlag = "off" });
        using (room) {
            // This second trigger is 40 wide, covering x 0 to 40 only, so at x = 50 the player is
            // inside just the trigger with the delete flag.
            room.Add<Trigger>("CameraTargetLerpTrigger", 0, 0, 40, 64, new { }, Nodes);
            room.Step(2);
            room.Level.Session.SetFlag("off");
            // A hand-set anchor shows whether anything still writes it: with off set, it stays at
            // (7, 7).
            room.Player.CameraAnchor = new Vector2(7f);
            room.Player.X = 50f;
            room.Step();
            Assert.Equal((new Vector2(7f), Vector2.One), (room.Player.CameraAnchor, room.Player.CameraAnchorLerp));

            // x = 20 is inside both triggers; leaving both then brings the lerp back to zero.
            room.Player.X = 20f;
            room.Step();
            room.Player.X = -50f;
            room.Step();
            Assert.Equal(Vector2.Zero, room.Player.CameraAnchorLerp);
        }
    }
}
