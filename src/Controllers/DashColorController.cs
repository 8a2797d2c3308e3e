/*
 * Recolours the player's dash particles while its flag condition holds, and tints the dash trail
 * through a hook on Player.CreateTrail. The particle types are static and shared, so on Added the
 * controller takes a snapshot of their colours, or copies the snapshot of another active
 * controller. It then checks its flags and applies its colours if they hold. Update applies or
 * restores only when the flag result changes, and Removed and SceneEnd restore if the controller
 * is active. RestoreColors passes the snapshot to another active controller when there is one, and
 * writes it back only when none is left. Load must run before the trail hook has any effect, and
 * Unload detaches it.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.ReflectingPool.Controllers {
    [global::Celeste.Mod.Entities.CustomEntity("ReflectingPool/DashColorController")]
    [Monocle.Tracked(false)]
    public class DashColorController : Monocle.Entity
    {
        /// <summary>
        /// Colour used for the dash A particles, and for the trail when the player's private
        /// wasDashB field is false; only its RGB reaches the particles.
        /// </summary>
        public readonly Microsoft.Xna.Framework.Color customDashA;
        /// <summary>
        /// Colour used for both P_DashB and P_DashBadB, and for the trail when wasDashB is true.
        /// </summary>
        public readonly Microsoft.Xna.Framework.Color customDashB;
        /// <summary>
        /// Condition string passed to FlagHelper.FlagCheck; its syntax is defined there.
        /// </summary>
        private readonly string flags;

        /// <summary>
        /// True while this controller's colours are on the static particle types; other controllers
        /// and the trail hook read it.
        /// </summary>
        public bool isActive = false;
        
        /// <summary>
        /// Colour and Color2 of each of the three particle types, written back when no active
        /// controller remains.
        /// </summary>
        private Microsoft.Xna.Framework.Color prevDashA, prevDashA2;
        private Microsoft.Xna.Framework.Color prevDashB, prevDashB2;
        private Microsoft.Xna.Framework.Color prevDashBadB, prevDashBadB2;

        public DashColorController(global::Celeste.EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data.Position + offset) {
            // The Global tag keeps the entity from being unloaded with its room, so applied
            // colours carry across room transitions within the level.
            this.Tag = global::Celeste.Tags.Global;
            this.customDashA = Monocle.Calc.HexToColor(data.Attr("dashAColor", "44B7FF"));
            this.customDashB = Monocle.Calc.HexToColor(data.Attr("dashBColor", "AC3232"));
            this.flags = data.Attr("flags", "");
        }

        public override void Added(Monocle.Scene scene) {
            base.Added(scene);

            // Snapshot of the shared static particle colors, taken before applying so they can be
            // restored. While another controller has applied, its snapshot is taken instead, so every
            // snapshot holds the colors from before any controller applied.
            prevDashA = global::Celeste.Player.P_DashA.Color;
            prevDashA2 = global::Celeste.Player.P_DashA.Color2;
            prevDashB = global::Celeste.Player.P_DashB.Color;
            prevDashB2 = global::Celeste.Player.P_DashB.Color2;
            prevDashBadB = global::Celeste.Player.P_DashBadB.Color;
            prevDashBadB2 = global::Celeste.Player.P_DashBadB.Color2;
            // Only the first active other controller found is copied, because of the break.
            foreach (DashColorController controller in scene.Tracker.GetEntities<DashColorController>()) {
                if (controller != this && controller.isActive) {
                    prevDashA = controller.prevDashA;
                    prevDashA2 = controller.prevDashA2;
                    prevDashB = controller.prevDashB;
                    prevDashB2 = controller.prevDashB2;
                    prevDashBadB = controller.prevDashBadB;
                    prevDashBadB2 = controller.prevDashBadB2;
                    break;
                }
            }

            // Outside a Level, isActive stays false and nothing is applied.
            if(scene is global::Celeste.Level level) {
                isActive = global::Celeste.Mod.ReflectingPool.Utils.FlagHelper.FlagCheck(level, this.flags);
                if (isActive) ApplyColors();
            }
        }

        public override void Update() {
            base.Update();
            if(Scene is global::Celeste.Level level) {
                bool flagsCurrentlyActive = global::Celeste.Mod.ReflectingPool.Utils.FlagHelper.FlagCheck(level, this.flags);
                // Acting only on a change avoids rewriting the static colours every frame.
                if(flagsCurrentlyActive != isActive) {
                    isActive = flagsCurrentlyActive;
                    if(isActive) {
                        ApplyColors();
                    } else {
                        RestoreColors(Scene);
                    }
                }
            }
        }

        private void ApplyColors() {
            // Color and Color2 of each type both get the same custom RGB, but each keeps its own
            // alpha from the snapshot.
            global::Celeste.Player.P_DashA.Color = PreserveAlpha(customDashA, prevDashA);
            global::Celeste.Player.P_DashA.Color2 = PreserveAlpha(customDashA, prevDashA2);
            
            global::Celeste.Player.P_DashB.Color = PreserveAlpha(customDashB, prevDashB);
            global::Celeste.Player.P_DashB.Color2 = PreserveAlpha(customDashB, prevDashB2);
            
            global::Celeste.Player.P_DashBadB.Color = PreserveAlpha(customDashB, prevDashBadB);
            global::Celeste.Player.P_DashBadB.Color2 = PreserveAlpha(customDashB, prevDashBadB2);
        }

        /// <summary>
        /// Takes RGB from custom and alpha from original; for example, custom (10, 20, 30, 255)
        /// with original alpha 128 gives (10, 20, 30, 128).
        /// </summary>
        private Microsoft.Xna.Framework.Color PreserveAlpha(Microsoft.Xna.Framework.Color custom, Microsoft.Xna.Framework.Color original) {
            return new Microsoft.Xna.Framework.Color(custom.R, custom.G, custom.B, original.A);
        }

        public override void Removed(Monocle.Scene scene) {
            // RestoreColors clears isActive, so if Removed and SceneEnd both run, the second call
            // does nothing.
            if (isActive) RestoreColors(scene);
            base.Removed(scene);
        }

        public override void SceneEnd(Monocle.Scene scene) {
            if (isActive) RestoreColors(scene);
            base.SceneEnd(scene);
        }
        
        private void RestoreColors(Monocle.Scene scene) {
            // No longer active, so a controller restoring after this one does not hand back to it.
            isActive = false;
            bool otherControllerActive = false;
            
            // When another active controller remains, it inherits this one's snapshot, which holds
            // the colors from before any controller applied, so the last one restores the
            // originals; its colors show, since it still holds.
            foreach (DashColorController controller in scene.Tracker.GetEntities<DashColorController>()) {
                if (controller != this && controller.isActive) {
                    otherControllerActive = true;
                    controller.prevDashA = this.prevDashA;
                    controller.prevDashA2 = this.prevDashA2;
                    controller.prevDashB = this.prevDashB;
                    controller.prevDashB2 = this.prevDashB2;
                    controller.prevDashBadB = this.prevDashBadB;
                    controller.prevDashBadB2 = this.prevDashBadB2;
                    // The heir reapplies its own custom colours, with alphas taken from the
                    // inherited snapshot.
                    controller.ApplyColors();
                    break;
                }
            }

            // The snapshot is written back only when no other active controller took over.
            if(!otherControllerActive) {
                global::Celeste.Player.P_DashA.Color = prevDashA;
                global::Celeste.Player.P_DashA.Color2 = prevDashA2;
                global::Celeste.Player.P_DashB.Color = prevDashB;
                global::Celeste.Player.P_DashB.Color2 = prevDashB2;
                global::Celeste.Player.P_DashBadB.Color = prevDashBadB;
                global::Celeste.Player.P_DashBadB.Color2 = prevDashBadB2;
            }
        }

        /// <summary>
        /// Attaches the hook through the On namespace; each Load needs a matching Unload.
        /// </summary>
        internal static void Load() {
            On.Celeste.Player.CreateTrail += Player_CreateTrail;
        }

        internal static void Unload() {
            On.Celeste.Player.CreateTrail -= Player_CreateTrail;
        }

        private static void Player_CreateTrail(On.Celeste.Player.orig_CreateTrail orig, global::Celeste.Player self) {
            // GetEntity returns a single tracked controller, and only that one's isActive and
            // colours decide whether the trail is tinted.
            global::Celeste.Mod.ReflectingPool.Controllers.DashColorController ctrl = self.Scene?.Tracker.GetEntity<global::Celeste.Mod.ReflectingPool.Controllers.DashColorController>();
            if(ctrl != null && ctrl.isActive) {
                // DynData gives access to Player's private wasDashB field by name.
                MonoMod.Utils.DynData<global::Celeste.Player> dyn = new MonoMod.Utils.DynData<global::Celeste.Player>(self);
                bool wasDashB = dyn.Get<bool>("wasDashB");
                
                Color customColor = wasDashB ? ctrl.customDashB : ctrl.customDashA;
                
                // While orig runs, the hair colour, the sprite colour and the five static hair
                // colours are all set to the custom colour. They are put back afterwards, so
                // whatever orig reads from them yields the custom colour, and the change lasts
                // only for this call.
                Color savedHairColor = self.Hair.Color;
                Color savedSpriteColor = self.Sprite.Color;
                self.Hair.Color = customColor;
                self.Sprite.Color = customColor;
                
                Color savedNormalHairColor = global::Celeste.Player.NormalHairColor;
                Color savedUsedHairColor = global::Celeste.Player.UsedHairColor;
                Color savedNormalBadelineHairColor = global::Celeste.Player.NormalBadelineHairColor;
                Color savedUsedBadelineHairColor = global::Celeste.Player.UsedBadelineHairColor;
                Color savedTwoDashesHairColor = global::Celeste.Player.TwoDashesHairColor;

                global::Celeste.Player.NormalHairColor = customColor;
                global::Celeste.Player.UsedHairColor = customColor;
                global::Celeste.Player.NormalBadelineHairColor = customColor;
                global::Celeste.Player.UsedBadelineHairColor = customColor;
                global::Celeste.Player.TwoDashesHairColor = customColor;
                
                orig(self);
                
                self.Hair.Color = savedHairColor;
                self.Sprite.Color = savedSpriteColor;
                
                global::Celeste.Player.NormalHairColor = savedNormalHairColor;
                global::Celeste.Player.UsedHairColor = savedUsedHairColor;
                global::Celeste.Player.NormalBadelineHairColor = savedNormalBadelineHairColor;
                global::Celeste.Player.UsedBadelineHairColor = savedUsedBadelineHairColor;
                global::Celeste.Player.TwoDashesHairColor = savedTwoDashesHairColor;
            } else {
                orig(self);
            }
        }
    }
}
