using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.ReflectingPool.Entities.HelloLacune;

public partial class PlayerEchoExtended
{
    /// <summary>
    /// Draws the living player's look into echoTarget at its place in the w by h area, then cuts
    /// every overlapping EchoBlocker out of it. Without a living player the last capture stays.
    /// </summary>
    private void BeforeRender()
    {
        if (echoTarget == null || (!string.IsNullOrEmpty(flag) && !SceneAs<Level>().Session.GetFlag(flag)))
        {
            return;
        }

        if (Scene.Tracker.GetEntity<Player>() is not Player { Dead: false } player)
        {
            return;
        }

        echoSprite.Play(player.Sprite.CurrentAnimationID);
        echoSprite.SetAnimationFrame(player.Sprite.CurrentAnimationFrame);
        echoSprite.Scale = player.Sprite.Scale;
        echoHair.Facing = player.Facing;
        if (syncHairToPlayer)
        {
            echoHair.Color = player.Hair.Color;
        }

        // The player's place relative to the entity, moved by the offset, then mirrored within
        // the area.
        Vector2 at = player.Position - Position + echoOffset;
        if (reflectHorizontal)
        {
            at.X = w - at.X;
        }

        if (reflectVertical)
        {
            at.Y = h - at.Y;
        }

        echo.Position = at;
        echoHair.AfterUpdate();

        RenderTargetBinding[] previousTargets = Engine.Graphics.GraphicsDevice.GetRenderTargets();
        Engine.Graphics.GraphicsDevice.SetRenderTarget(echoTarget);
        Engine.Graphics.GraphicsDevice.Clear(Color.Transparent);
        Monocle.Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.Identity);
        echoHair.Render();
        echoSprite.Render();
        Monocle.Draw.SpriteBatch.End();

        // Blockers are cut out in the target's coordinates, whose origin is the entity's corner.
        Rectangle area = new Rectangle((int)X, (int)Y, w, h);
        Monocle.Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, EchoBlocker.EraseBlendState, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.Identity);
        foreach (EchoBlocker blocker in Scene.Tracker.GetEntities<EchoBlocker>())
        {
            Rectangle bounds = blocker.WorldBounds;
            if (bounds.Intersects(area))
            {
                Monocle.Draw.Rect(bounds.X - area.X, bounds.Y - area.Y, bounds.Width, bounds.Height, Color.White);
            }
        }
        Monocle.Draw.SpriteBatch.End();

        Engine.Graphics.GraphicsDevice.SetRenderTargets(previousTargets);
    }
}
