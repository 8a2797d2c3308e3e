using Celeste;
using Celeste.Mod.ReflectingPool.Entities;
using Celeste.Mod.ReflectingPool.Entities.HelloLacune;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using StandIn;

namespace ReflectingPool.Tests;

public class EchoTests {
    private static (Room Room, PlayerEchoExtended Echo) Place(object attributes) {
        Room room = new(new Vector2(120f, 70f));
        room.Player.Hair.Color = new Color(0, 255, 0);
        PlayerEchoExtended echo = room.Add<PlayerEchoExtended>("PlayerEchoExtended", 100, 50, 64, 32, attributes);
        // At (110, 60) this blocker lies 10, 10 into the echo, so its cut-out rect is expected
        // there.
        room.Add<EchoBlocker>("EchoBlocker", 110, 60, 8, 8);
        // This one at (500, 500) misses the echo, so it must not add a second rect to the target.
        room.Add<EchoBlocker>("EchoBlocker", 500, 500, 8, 8);
        room.Step();
        return (room, echo);
    }

    [Fact]
    public void EchoIsDrawnIntoItsTargetWithBlockersCutOutThenShown() {
        (Room room, PlayerEchoExtended echo) = Place(new { offsetX = 4f, reflectHorizontal = true, flipVertical = true,
            hairColor = "PlayerHairColor", spriteMode = "Playback", flag = "echo" });
        using (room) {
            // With the echo flag not set, nothing of the echo is drawn and no target is used.
            Assert.DoesNotContain(room.Render(), d => d.What.StartsWith("player_echo") || d.Target != null);

            room.Level.Session.SetFlag("echo");
            List<Drawn> drawn = room.Render();
            List<Drawn> inTarget = drawn.Where(d => d.Target == "player_echo_1").ToList();
            // The target is set, then cleared to transparent, before anything else is drawn into
            // it, so each frame starts from empty.
            Assert.Equal(["target", "clear"], inTarget.Take(2).Select(d => d.What));
            Assert.Equal(Color.Transparent, inTarget[1].Color);
            // (20, 20) from the corner, moved 4 right, mirrored across the 64 px width.
            Assert.Equal(new Vector2(40f, 20f), inTarget.Single(d => d.What.StartsWith("player_Playback:")).Position);
            // hairColor PlayerHairColor copies the player's green hair.
            Assert.Equal(new Color(0, 255, 0), inTarget.First(d => d.What == "hair").Color);
            Drawn erased = inTarget.Single(d => d.What == "rect");
            Assert.Equal((new Vector2(10f, 10f), new Vector2(8f, 8f)), (erased.Position, erased.Scale));
            // ReverseSubtract for colour and alpha subtracts the drawn rect from what is already
            // in the target, so the blocker's rect erases that part of the echo instead of
            // painting over it.
            Assert.Same(EchoBlocker.EraseBlendState, erased.Blend);
            Assert.Equal((BlendFunction.ReverseSubtract, BlendFunction.ReverseSubtract),
                (erased.Blend.ColorBlendFunction, erased.Blend.AlphaBlendFunction));
            // The target is then drawn to the screen at the echo's corner, with flipVertical
            // applied as a sprite effect.
            Drawn shown = drawn.Single(d => d.What == "player_echo_1");
            Assert.Equal((new Vector2(100f, 50f), SpriteEffects.FlipVertically, null), (shown.Position, shown.Effects, shown.Target));
        }
    }

    [Fact]
    public void EchoFadesOutWithoutALivingPlayer() {
        (Room room, _) = Place(new { });
        using (room) {
            // With the player dead, after 15 frames the echo no longer draws into its target and
            // shows at half opacity; after 15 more it is gone, so the fade spans 30 frames, half a
            // second.
            room.Player.Dead = true;
            room.Step(15);
            List<Drawn> drawn = room.Render();
            Assert.DoesNotContain(drawn, d => d.Target != null);
            Assert.Equal(Color.White * 0.5f, drawn.Single(d => d.What == "player_echo_1").Color);
            room.Step(15);
            Assert.DoesNotContain(room.Render(), d => d.What == "player_echo_1");
        }
    }

    [Fact]
    public void EchoReleasesItsTargetWhenRemovedAndAtSceneEnd() {
        (Room room, PlayerEchoExtended echo) = Place(new { });
        // Targets is a static list shared by every test, so the last one made under this name is
        // the one this echo owns.
        VirtualRenderTarget target = VirtualContent.Targets.Last(t => t.Name == "player_echo_1");
        // Removal takes effect at the next step, after which the target is unregistered.
        echo.RemoveSelf();
        room.Step();
        Assert.DoesNotContain(target, VirtualContent.Targets);
        room.Dispose();

        (room, _) = Place(new { });
        target = VirtualContent.Targets.Last(t => t.Name == "player_echo_1");
        // Disposing the room with the echo still in it must unregister the target too.
        room.Dispose();
        Assert.DoesNotContain(target, VirtualContent.Targets);
    }

    /// <summary>
    /// An unknown sprite mode falls back to the MadelineNoBackpack sprite, and an unknown hair
    /// colour to the normal hair colour rather than the player's green.
    /// </summary>
    [Theory]
    [InlineData("MadelineAsBadeline", "BadelineHairColor", "player_MadelineAsBadeline:")]
    [InlineData("Unknown", "Unknown", "player_MadelineNoBackpack:")]
    public void EchoTakesItsSpriteModeAndFixedHairColourByName(string mode, string hair, string sprite) {
        (Room room, _) = Place(new { spriteMode = mode, hairColor = hair });
        using (room) {
            List<Drawn> drawn = room.Render().Where(d => d.Target != null).ToList();
            // The stub sprite records ID:animation:frame, so these prefixes match the sprite ID
            // alone.
            Assert.Contains(drawn, d => d.What.StartsWith(sprite));
            Assert.Equal(hair == "Unknown" ? Player.NormalHairColor : BadelineOldsite.HairColor, drawn.First(d => d.What == "hair").Color);
        }
    }
}
