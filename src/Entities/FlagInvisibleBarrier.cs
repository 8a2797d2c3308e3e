/*
 * Invisible barrier whose collision follows a level flag: it is solid when no flag is set,
 * otherwise only while the flag's state matches FlagState.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;

namespace Celeste.Mod.ReflectingPool.Entities {
    [CustomEntity("ReflectingPool/FlagInvisibleBarrier")]
    [Tracked(false)]
    public class FlagInvisibleBarrier : InvisibleBarrier {
        public readonly string Flag;
        public readonly bool FlagState;
        public FlagInvisibleBarrier(EntityData data, Vector2 offset) : base(data, offset) {
            SurfaceSoundIndex = data.Int("SurfaceSoundIndex", 33);
            this.Flag = data.Attr("Flag");
            this.FlagState = data.Bool("FlagState", true);
            this.Collidable = true;
            // Removing the ClimbBlocker components lets the player climb the barrier.
            if (data.Bool("Climbable")) {
                Components.RemoveAll<ClimbBlocker>();
            }
        }

        public override void Update() {
            base.Update();
            // Active is reasserted every frame so that this Update keeps running.
            this.Active = true;
            if (string.IsNullOrEmpty(this.Flag)) {
                this.Collidable = true;
                return;
            }
            // With FlagState false, the barrier is solid only while the flag check fails.
            this.Collidable = FlagHelper.FlagCheck(SceneAs<Level>(), Flag) == FlagState; 
        }
    }
}
