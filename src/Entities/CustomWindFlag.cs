/*
 * Animates a flag cut into one-pixel strips, columns for a horizontal flag and rows for a vertical
 * one, each moved on its own so the cloth waves. Wind strength comes from a fixed custom speed or
 * from the level's horizontal wind, mapped into 0 to 1. Added snaps every strip to its target.
 * Update advances a shared phase and eases each strip toward a new target through
 * SetFlagSegmentPosition. Render adds a small ripple across the flag's axis and draws the strips
 * with the tint.
 */
using Celeste;
using Celeste.Mod.Entities;
using Celeste.Mod.ReflectingPool;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;

namespace Celeste.Mod.ReflectingPool.Entities {
    [CustomEntity("ReflectingPool/CustomWindFlag")]
    public class CustomWindFlag : Entity
    {
        public enum Orientation
        {
            Horizontal,
            VerticalTop,
            VerticalBottom
        }

        private class Segment
        {
            public MTexture Texture;
            public Vector2 Offset;
        }

        private Segment[] segments;
        private float sine;
        private float random;
        /// <summary>
        /// This is the direction the horizontal flag streams in; it keeps its last value while wind
        /// is zero, so a calm flag does not flip.
        /// </summary>
        private int sign;
        private Orientation orientation;
        /// <summary>
        /// Maps wind speed magnitude 0–800 onto 0–1, so a level wind of 400 gives 0.5 and anything
        /// from 800 up gives 1.
        /// </summary>
        private float wind => Calc.ClampedMap(Math.Abs(useCustomWind ? customWindSpeed : (Scene as Level).Wind.X), 0f, 800f, 0f, 1f);
        private int WindSign => Math.Sign(useCustomWind ? customWindSpeed : (Scene as Level).Wind.X);

        private bool useCustomWind;
        private float customWindSpeed;
        private Color tintColor;
        private float speedMultiplier;
        private float distanceMultiplier;

        public CustomWindFlag(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.orientation = data.Enum<Orientation>("orientation", Orientation.Horizontal);
            string customTexturePath = data.Attr("customTexture", "");
            useCustomWind = data.Bool("useCustomWind", false);
            customWindSpeed = data.Float("customWindSpeed", 0f);
            tintColor = Calc.HexToColor(data.Attr("tintColor", "ffffff"));
            speedMultiplier = data.Float("speedMultiplier", 1f);
            distanceMultiplier = data.Float("distanceMultiplier", 1f);

            MTexture spriteSheet;
            if (!string.IsNullOrEmpty(customTexturePath)) {
                spriteSheet = GFX.Game[customTexturePath];
            } else {
                spriteSheet = GFX.Game.GetAtlasSubtexturesAt("scenery/cliffside/flag", data.Int("index", 0));
            }

            if (orientation == Orientation.Horizontal) {
                segments = new Segment[spriteSheet.Width];
                for (int i = 0; i < segments.Length; i++) {
                    segments[i] = new Segment {
                        Texture = spriteSheet.GetSubtexture(i, 0, 1, spriteSheet.Height),
                        Offset = new Vector2(i, 0)
                    };
                }
            } else {
                segments = new Segment[spriteSheet.Height];
                for (int i = 0; i < segments.Length; i++) {
                    // For VerticalBottom the last row gets offset 0 and earlier rows negative
                    // offsets; e.g. height 10 puts row 0 at -9. The flag's bottom edge then sits
                    // at the entity position and the image extends upward.
                    float offY = (orientation == Orientation.VerticalTop) ? i : (i - (spriteSheet.Height - 1));
                    segments[i] = new Segment {
                        Texture = spriteSheet.GetSubtexture(0, i, spriteSheet.Width, 1),
                        Offset = new Vector2(0, offY)
                    };
                }
            }

            // A random starting phase and a per-flag factor in [0, 1) keep several flags from
            // moving in step.
            sine = Calc.NextFloat(Calc.Random, (float)Math.PI * 2f);
            random = Calc.NextFloat(Calc.Random);
            base.Depth = 8999;
            // This keeps the flag updating during screen transitions.
            base.Tag = Tags.TransitionUpdate;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            sign = 1;
            // Sign defaults to 1, so a flag placed without wind faces the positive direction.
            if (wind != 0f) {
                sign = WindSign;
            }
            for (int i = 0; i < segments.Length; i++) {
                SetFlagSegmentPosition(i, snap: true);
            }
        }

        public override void Update()
        {
            base.Update();
            if (wind != 0f) {
                sign = WindSign;
            }
            // Apply speedMultiplier
            sine += Engine.DeltaTime * (4f + wind * 4f) * (0.8f + random * 0.2f) * speedMultiplier;

            for (int i = 0; i < segments.Length; i++) {
                SetFlagSegmentPosition(i, snap: false);
            }
        }

        private float Sin(float timer)
        {
            return (float)Math.Sin(-timer);
        }

        private void SetFlagSegmentPosition(int i, bool snap)
        {
            Segment segment = segments[i];

            if (orientation == Orientation.Horizontal) {
                // --- 横型ロジック ---
                float idealX = i * sign * (0.2f + wind * 0.8f * (0.8f + random * 0.2f)) * (0.9f + Sin(sine) * 0.1f) * distanceMultiplier;
                // Math.Ceiling(wind) is 0 only in calm and 1 for any wind above 0, so this picks
                // between two targets. One is a slack wobble that grows toward the tip. The other
                // is idealX, the streamed-out spread scaled by wind, the random factor and
                // distanceMultiplier.
                float targetX = Calc.LerpClamp(
                    Sin(sine * 0.5f - i * 0.1f) * ((float)i / segments.Length) * i * 0.2f,
                    idealX,
                    (float)Math.Ceiling(wind)
                );
                // The tip droops up to 16 px in calm, shrinking to 1.6 px at full wind because of
                // the 0.1 floor.
                float targetY = ((float)i / segments.Length) * Math.Max(0.1f, 1f - wind) * 16f;

                if (!snap) {
                    // Each strip moves at most 40 px per second toward its target, which smooths
                    // sudden wind changes; snap skips this for the first placement.
                    segment.Offset.X = Calc.Approach(segment.Offset.X, targetX, Engine.DeltaTime * 40f);
                    segment.Offset.Y = Calc.Approach(segment.Offset.Y, targetY, Engine.DeltaTime * 40f);
                } else {
                    segment.Offset.X = targetX;
                    segment.Offset.Y = targetY;
                }
            } else {
                // --- 縦型の共通ロジック ---
                // i=0 がポールに近い支点側、i=最大値 が先端
                float indexFromPole = (orientation == Orientation.VerticalTop) ? i : (segments.Length - 1 - i);
                
                // 位置計算用インデックス（Topは正、Bottomはポール側を原点とする）
                float idealIndex = (orientation == Orientation.VerticalTop) ? i : (i - (segments.Length - 1));

                // ① 画面の左右方向の揺れ（Pos X）：横型と全く同じ計算式
                float idealX = indexFromPole * WindSign * (0.2f + wind * 0.8f * (0.8f + random * 0.2f)) * (0.9f + Sin(sine) * 0.1f) * distanceMultiplier;
                // This makes the same choice as the horizontal case, measured from the pole, so
                // the strips nearest the pole move least.
                float targetX = Calc.LerpClamp(
                    Sin(sine * 0.5f - indexFromPole * 0.1f) * ((float)indexFromPole / segments.Length) * indexFromPole * 0.2f,
                    idealX,
                    (float)Math.Ceiling(wind)
                );

                // ② 旗の付け根の引っ張り（Pos Y）：縦方向の持続
                // Top : (0,0) → (0,-pull) に伸びる
                // Bottom: (0, (h-1)) → (0, (h-1)-pull) に伸びる
                // どちらも「支点側を固定し、先端側をpull分相対的に動かす」式になる
                float pull = ((float)indexFromPole / segments.Length) * wind * 4.0f;
                // Example: with 20 rows and full wind, the strip at indexFromPole 10 is pulled
                // 10/20 * 1 * 4 = 2 px.
                float targetY = idealIndex + (orientation == Orientation.VerticalTop ? -pull : pull);

                // ③ セグメントへの適用
                if (!snap) {
                    segment.Offset.X = Calc.Approach(segment.Offset.X, targetX, Engine.DeltaTime * 40f);
                    segment.Offset.Y = Calc.Approach(segment.Offset.Y, targetY, Engine.DeltaTime * 40f);
                } else {
                    segment.Offset.X = targetX;
                    segment.Offset.Y = targetY;
                }
            }
        }

        public override void Render()
        {
            base.Render();
            for (int i = 0; i < segments.Length; i++) {
                Segment segment = segments[i];

                if (orientation == Orientation.Horizontal) {
                    // The ripple reaches up to 2 px across the flag's axis, grows toward the tip
                    // and travels with the shared phase.
                    float offsetY = ((float)i / segments.Length) * Sin(-i * 0.1f + sine) * 2f;
                    segment.Texture.Draw(Position + segment.Offset + Vector2.UnitY * offsetY, Vector2.Zero, tintColor);
                } else {
                    // 縦型の場合も、先端に向かうほど大きく横に揺れる計算
                    float indexFromPole = (orientation == Orientation.VerticalTop) ? i : (segments.Length - 1 - i);
                    float offsetX = ((float)indexFromPole / segments.Length) * Sin(-indexFromPole * 0.1f + sine) * 2f;
                    segment.Texture.Draw(Position + segment.Offset + Vector2.UnitX * offsetX, Vector2.Zero, tintColor);
                }
            }
        }

    }
}
