/*
 * Draws a decal whose position, size and opacity react to how close the player is, with its own
 * parallax shift and an optional flag that hides it. Update decides visibility, records the
 * player's centre and can move the decal to follow the player. Render turns the distance into a
 * closeness value from 0 to 1. It then temporarily shifts Position for parallax and rise, sets
 * Scale and Color, draws through the base decal and restores Position. Scale and Color stay as
 * last set between frames, while Position is restored after each draw.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool.Utils;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;

namespace Celeste.Mod.ReflectingPool.Entities {
    [CustomEntity("ReflectingPool/AdvancedDecal")]
    public class AdvancedDecal : Decal {

        private Vector2 parallaxVector;
        private Vector2 baseScale;
        private Color baseColor;
        private float innerRadius;
        private float outerRadius;
        private Vector2 riseOffset;
        private int alphaSteps;
        private bool enableRise;
        private bool enableFade;
        private bool enableScale;
        private bool attachToPlayer;
        private Vector2 attachToPlayerOffset;
        /// <summary>
        /// 1 means fully close; Render reuses this value when no player is tracked and none has
        /// been seen yet.
        /// </summary>
        private float lastTValue = 1f;

        private Vector2 lastPlayerPosition;
        private bool playerWasFound;

        private string flag;

        public AdvancedDecal(EntityData data, Vector2 offset) : base(
                data.Attr("Path", ""), 
                data.Position + offset, 
                new Vector2(data.Float("ScaleX", 1f), data.Float("ScaleY", 1f)), // scaleX&Y
                data.Int("Depth", 9500) // depth
            ) {

            this.Rotation = MathHelper.ToRadians(data.Float("Rotation", 0f));
            this.baseColor = Calc.HexToColorWithAlpha(data.Attr("Color", "FFFFFFFF"));
            this.baseScale = new Vector2(data.Float("ScaleX", 1f), data.Float("ScaleY", 1f));

            this.Color = baseColor;
            this.Scale = baseScale;

            this.parallaxVector = new Vector2(data.Float("ParallaxX", 0.1f), data.Float("ParallaxY", 0.1f));
            // The base decal's parallax flag and wave are cleared; the parallax shift is computed
            // in Render from parallaxVector instead.
            this.parallax = false;
            this.wave = null;

            this.innerRadius = data.Float("InnerRadius", 64f);
            this.outerRadius = data.Float("OuterRadius", 128f);
            this.riseOffset = new Vector2(data.Float("RiseOffsetX", 0f), data.Float("RiseOffsetY", 32f));
            this.alphaSteps = data.Int("AlphaSteps", 0);
            this.enableRise = data.Bool("EnableRise", true);
            this.enableFade = data.Bool("EnableFade", true);
            this.enableScale = data.Bool("EnableScale", false);
            this.attachToPlayer = data.Bool("attachToPlayer", false);
            this.attachToPlayerOffset = new Vector2(data.Float("attachToPlayerOffsetX", 0f), data.Float("attachToPlayerOffsetY", 0f));
            this.flag = data.Attr("Flag", "");
        }

        public override void Update() {
            base.Update();

            // A hidden decal returns before the player is looked up, so the remembered player
            // position is not refreshed while the flag is off.
            if (!string.IsNullOrEmpty(flag) && !FlagHelper.FlagCheck(SceneAs<Level>(), flag)) {
                this.Visible = false;
                return;
            }

            this.Visible = true;


            var player = Scene.Tracker.GetEntity<Player>();
            if (player != null) {
                lastPlayerPosition = player.Center;
                playerWasFound = true;

                if (attachToPlayer) {
                    // This uses the player's Position, not the Center used for the distance
                    // checks, so the offset is measured from that point.
                    this.Position = player.Position + attachToPlayerOffset;
                }
            }
        }

        public override void Render() {
            if (!Visible) return;

            var player = Scene.Tracker.GetEntity<Player>();

            float tValue = this.lastTValue;

            if (player != null) {
                float distance = Vector2.Distance(Position, player.Center);
                float denominator = Math.Max(0.01f, outerRadius - innerRadius);
                // Closeness is 1 within innerRadius, 0 beyond outerRadius and linear between; e.g.
                // inner 64, outer 128 and distance 96 give 1 - 32/64 = 0.5. The 0.01 floor keeps a
                // zero or negative band from dividing by zero.
                tValue = 1f - MathHelper.Clamp((distance - innerRadius) / denominator, 0f, 1f);
                this.lastTValue = tValue;
            } else if (playerWasFound) {
                // Fall back to the last known player position so the decal doesn't pop in/out
                float distance = Vector2.Distance(Position, this.lastPlayerPosition);
                float denominator = Math.Max(0.01f, outerRadius - innerRadius);
                tValue = 1f - MathHelper.Clamp((distance - innerRadius) / denominator, 0f, 1f);
            }

            Vector2 origin = this.Position;

            // Adding (160, 90) to the camera position gives the screen centre. The decal is pushed
            // away from it by parallaxVector times its distance, e.g. factor 0.1 at 100 px right
            // of centre draws it 10 px further right.
            Vector2 camPos = SceneAs<Level>().Camera.Position + new Vector2(160f, 90f);
            Vector2 posDiff = Vector2.Multiply(this.parallaxVector, this.Position - camPos);

            this.Position += posDiff;
            if (enableRise) {
                // With the default (0, 32), closeness 0.5 moves it 16 px down; at full closeness
                // it stays at its parallax-shifted spot.
                this.Position += riseOffset * (1f - tValue);
            }

            if (enableScale) {
                this.Scale = baseScale * tValue;
            }

            if (enableFade) {
                float colorStep = tValue;
                if (alphaSteps > 0) {
                    // This quantises opacity; with 4 steps, closeness 0.6 gives 2.4, which rounds
                    // to 2, giving 0.5.
                    colorStep = MathF.Round(tValue * alphaSteps) / alphaSteps;
                }
                this.Color = baseColor * colorStep;
            }

            base.Render();

            // Restoring keeps the shifts from accumulating across frames and keeps Update and the
            // distance checks on the unshifted position.
            this.Position = origin;
        }
    }
}
