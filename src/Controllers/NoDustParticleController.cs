/*
 * Hides dust particles while its flag holds by setting both colours of the shared
 * ParticleTypes.Dust to transparent, and restores a snapshot afterwards. Several controllers
 * coordinate through isTransparent. A new controller copies the snapshot of one that is already
 * transparent. On a flag drop, colours are restored only if no controller is still transparent. On
 * Removed, the snapshot is handed to another transparent controller if one exists.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ReflectingPool.Controllers {
    [global::Celeste.Mod.Entities.CustomEntity("ReflectingPool/NoDustParticleController")]
    [Monocle.Tracked(false)]
    public class NoDustParticleController : Monocle.Entity
    {
        /// <summary>
        /// Condition string checked with FlagHelper.FlagCheck on add and every frame.
        /// </summary>
        private string flag;

        private Microsoft.Xna.Framework.Color prevColor;
        private Microsoft.Xna.Framework.Color prevColor2;

        /// <summary>
        /// True after this controller made dust transparent, until it restores or clears itself.
        /// </summary>
        private bool isTransparent = false;

        public NoDustParticleController(global::Celeste.EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset) { 
            flag = data.Attr("flag", "");
        }

        public override void Added(Monocle.Scene scene) {
            base.Added(scene);
            // Snapshot taken on add; if another controller already made dust transparent, its
            // snapshot is taken instead, so it holds the colors from before any controller applied.
            prevColor = global::Celeste.ParticleTypes.Dust.Color;
            prevColor2 = global::Celeste.ParticleTypes.Dust.Color2;
            foreach (NoDustParticleController controller in scene.Tracker.GetEntities<NoDustParticleController>()) {
                if (controller != this && controller.isTransparent) {
                    prevColor = controller.prevColor;
                    prevColor2 = controller.prevColor2;
                    break;
                }
            }

            // Applies at once when the flag already holds on add, so no frame shows visible dust.
            if (scene is global::Celeste.Level level && global::Celeste.Mod.ReflectingPool.Utils.FlagHelper.FlagCheck(level, flag)) {
                ApplyTransparency();
            }
        }

        public override void Update() {
            base.Update();
            if (Scene is global::Celeste.Level level) {
                bool active = global::Celeste.Mod.ReflectingPool.Utils.FlagHelper.FlagCheck(level, flag);
                // Acts only on a change between the flag result and the current state.
                if (active && !isTransparent) {
                    ApplyTransparency();
                } else if (!active && isTransparent) {
                    // Dust stays hidden while another controller still wants it so.
                    isTransparent = false;
                    // isTransparent is cleared on the line before, so this controller does not
                    // count itself when checking for others.
                    if (!level.Tracker.GetEntities<NoDustParticleController>().Exists(e => ((NoDustParticleController)e).isTransparent)) RestoreColors();
                }
            }
        }

        private void ApplyTransparency() {
            // Transparent has all four channels at zero.
            global::Celeste.ParticleTypes.Dust.Color = Microsoft.Xna.Framework.Color.Transparent;
            global::Celeste.ParticleTypes.Dust.Color2 = Microsoft.Xna.Framework.Color.Transparent;
            isTransparent = true;
        }

        private void RestoreColors() {
            global::Celeste.ParticleTypes.Dust.Color = prevColor;
            global::Celeste.ParticleTypes.Dust.Color2 = prevColor2;
            isTransparent = false;
        }

        public override void Removed(Monocle.Scene scene) {
            if (isTransparent) {
                bool handedOff = false;
                // The heir gets this snapshot without reapplying anything, since dust is already
                // transparent.
                foreach (NoDustParticleController controller in scene.Tracker.GetEntities<NoDustParticleController>()) {
                    if (controller != this && controller.isTransparent) {
                        handedOff = true;
                        controller.prevColor = this.prevColor;
                        controller.prevColor2 = this.prevColor2;
                        break;
                    }
                }
                if (!handedOff) RestoreColors();
            }
            base.Removed(scene);
        }

        public override void SceneEnd(Monocle.Scene scene) {
            // SceneEnd restores at once, without looking for other controllers.
            if (isTransparent) RestoreColors();
            base.SceneEnd(scene);
        }
    }
}
