/*
 * Draws a player-shaped echo: a standalone PlayerSprite and PlayerHair held in a private entity
 * ticked from Update, plus a render target of the placed width and height that Render draws at the
 * entity's position. The target is created in Added and disposed in Removed or SceneEnd, whichever
 * comes first. Drawing is gated by an optional session flag, can be flipped on either axis, and
 * fades out over half a second once no live player is present. A BeforeRenderHook is registered so
 * BeforeRender runs before the main render pass each frame.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.ReflectingPool.Entities.HelloLacune;

[CustomEntity("ReflectingPool/PlayerEchoExtended")]
public partial class PlayerEchoExtended : Entity
{
    /// <summary>
    /// A hairColor equal to this key turns on syncHairToPlayer instead of naming a fixed colour.
    /// </summary>
    private const string PlayerHairColorKey = "PlayerHairColor";

    private readonly bool syncHairToPlayer;
    public string flag;
    public int w;
    public int h;
    private readonly int entityID;
    private readonly Vector2 echoOffset;
    private readonly bool reflectHorizontal;
    private readonly bool reflectVertical;
    private readonly bool flipHorizontal;
    private readonly bool flipVertical;
    private readonly PlayerSpriteMode spriteMode;
    private readonly Color hairColorFixed;

    /// <summary>
    /// Kept as the registered target, so it can be unregistered, and the texture that a device reset
    /// rebuilds is the one drawn.
    /// </summary>
    private VirtualRenderTarget echoTarget;
    private Entity echo;
    private PlayerSprite echoSprite;
    private PlayerHair echoHair;
    private float fadeAlpha = 1f;

    public PlayerEchoExtended(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        w = data.Width;
        h = data.Height;
        entityID = data.ID;
        echoOffset = new Vector2(data.Float("offsetX", 0f), data.Float("offsetY", 0f));
        reflectHorizontal = data.Bool("reflectHorizontal", false);
        reflectVertical = data.Bool("reflectVertical", false);
        flipHorizontal = data.Bool("flipHorizontal", false);
        flipVertical = data.Bool("flipVertical", false);
        flag = data.Attr("flag", "");
        Depth = data.Int("depth", 0);
        Visible = true;
        spriteMode = ParseSpriteMode(data.Attr("spriteMode", "MadelineNoBackpack"));
        string hairSetting = data.Attr("hairColor", "NormalHairColor");
        syncHairToPlayer = hairSetting == PlayerHairColorKey;
        // When syncing, NormalHairColor is only the initial hair colour set in Added.
        hairColorFixed = syncHairToPlayer ? Player.NormalHairColor : ParseHairColor(hairSetting);
        Add(new BeforeRenderHook(BeforeRender));
    }

    /// <summary>
    /// Unknown values fall back to MadelineNoBackpack.
    /// </summary>
    private static PlayerSpriteMode ParseSpriteMode(string value)
    {
        switch (value)
        {
            case "Madeline":
                return PlayerSpriteMode.Madeline;
            case "Badeline":
                return PlayerSpriteMode.Badeline;
            case "MadelineAsBadeline":
                return PlayerSpriteMode.MadelineAsBadeline;
            case "Playback":
                return PlayerSpriteMode.Playback;
            default:
                return PlayerSpriteMode.MadelineNoBackpack;
        }
    }

    /// <summary>
    /// Unrecognised names fall back to the normal hair colour.
    /// </summary>
    private static Color ParseHairColor(string value)
    {
        switch (value)
        {
            case "BadelineHairColor":
                return BadelineOldsite.HairColor;
            case "TwoDashHairColor":
                return Player.TwoDashesHairColor;
            case "FlyPowerHairColor":
                return Player.FlyPowerHairColor;
            case "UsedHairColor":
                return Player.UsedHairColor;
            case "NormalBadelineHairColor":
                return Player.NormalBadelineHairColor;
            case "UsedBadelineHairColor":
                return Player.UsedBadelineHairColor;
            case "TwoDashBadelineHairColor":
                return Player.TwoDashesBadelineHairColor;
            case "FlashHairColor":
                return Player.FlashHairColor;
            default:
                return Player.NormalHairColor;
        }
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        // The name includes the entity ID, so each echo in a level gets its own target.
        echoTarget = VirtualContent.CreateRenderTarget($"player_echo_{entityID}", w, h);
        echoSprite = new PlayerSprite(spriteMode);
        echoHair = new PlayerHair(echoSprite);
        // This entity only owns the sprite and hair; Update ticks it through echo.Update.
        echo = new Entity
        {
            echoHair,
            echoSprite
        };
        echoHair.Border = Color.Black;
        echoHair.Color = hairColorFixed;
        echoHair.Start();
    }

    public override void Removed(Scene scene)
    {
        base.Removed(scene);
        // Nulling after disposal makes whichever of Removed and SceneEnd runs second a no-op, and
        // makes Render skip drawing.
        echoTarget?.Dispose();
        echoTarget = null;
    }

    /// <summary>
    /// Removed is not called when the level ends, so the render target is disposed here too.
    /// </summary>
    public override void SceneEnd(Scene scene)
    {
        base.SceneEnd(scene);
        echoTarget?.Dispose();
        echoTarget = null;
    }

    public override void Update()
    {
        base.Update();
        echo.Update();
        // A live player resets the fade to fully opaque at once.
        if (Scene?.Tracker?.GetEntity<Player>() is Player { Dead: false })
        {
            fadeAlpha = 1f;
        }
        else
        {
            // Fades at 2 per second: from 1 to 0 in 0.5 s after the player dies or is gone.
            fadeAlpha = Calc.Approach(fadeAlpha, 0f, Engine.DeltaTime * 2f);
        }
    }

    public override void Render()
    {
        // An empty flag means always drawn; otherwise the flag must be set.
        if (!string.IsNullOrEmpty(flag) && !SceneAs<Level>().Session.GetFlag(flag))
        {
            return;
        }

        if (echoTarget == null || fadeAlpha <= 0f) return;

        SpriteEffects effects = SpriteEffects.None;

        // Flags combine; both flips together look like a 180° rotation.
        if (flipHorizontal)
        {
            effects |= SpriteEffects.FlipHorizontally;
        }

        if (flipVertical)
        {
            effects |= SpriteEffects.FlipVertically;
        }

        // Drawn unscaled and unrotated with its top-left at Position; multiplying white by
        // fadeAlpha fades colour and alpha together.
        Monocle.Draw.SpriteBatch.Draw(echoTarget, Position, null, Color.White * fadeAlpha, 0f, Vector2.Zero, 1f, effects, 0);
    }
}
