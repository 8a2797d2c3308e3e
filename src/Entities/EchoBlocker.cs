using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.ReflectingPool.Entities {
    [CustomEntity("ReflectingPool/EchoBlocker")]
    [Tracked(true)]
    public class EchoBlocker : Entity {
        /// <summary>
        /// Both factors are One and both functions ReverseSubtract, so drawn colour and alpha are
        /// taken away from what is already in the target; drawing white erases it.
        /// </summary>
        public static readonly BlendState EraseBlendState = new BlendState() {
            ColorWriteChannels = ColorWriteChannels.All,
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.ReverseSubtract
        };

        public EchoBlocker(EntityData data, Vector2 offset) : base(data.Position + offset) {
            // The hitbox spans the placed rectangle.
            base.Collider = new Hitbox(data.Width, data.Height);
        }

        public Rectangle WorldBounds {
            get {
                // Position and size are truncated to whole pixels.
                return new Rectangle((int)this.X, (int)this.Y, (int)this.Width, (int)this.Height);
            }
        }
    }
}
