/*
 * Screen wipe that grows a 16 by 9 grid of squares, starting at the screen center and spreading
 * outward. BeforeRender draws each cell's quad into the shared wipe target. Each quad is sized by
 * how far Percent has moved past that cell's start time, which depends on its distance from the
 * center. Render then subtracts the target from the screen. Colors swap with the wipe direction,
 * so the same growth covers the screen when wiping out and reveals it when wiping in.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Celeste.Mod.ReflectingPool.Wipes {
    public class CheckerboardWaveWipe : ScreenWipe {
        public CheckerboardWaveWipe(Scene scene, bool wipeIn, Action onComplete = null) : base(scene, wipeIn, onComplete) {
            // Quads are black when wiping in and white when wiping out, the opposite of the
            // background cleared in BeforeRender.
            for (int i = 0; i < vertex.Length; i++) {
                vertex[i].Color = (WipeIn ? Color.Black : Color.White);
            }
        }

        public override void BeforeRender(Scene scene) {
            hasDrawn = true;
            Engine.Graphics.GraphicsDevice.SetRenderTarget(Celeste.WipeTarget);
            Engine.Graphics.GraphicsDevice.Clear(WipeIn ? Color.White : Color.Black);

            Vector2 center = new Vector2(Engine.Width / 2f, Engine.Height / 2f);
            // The distance from the center to a corner, used to scale cell distances to the range
            // 0 to 1.
            float maxDist = center.Length();

            int idx = 0;
            for (int col = 0; col < Cols; col++) {
                for (int row = 0; row < Rows; row++) {
                    Vector2 cellCenter = new Vector2((col + 0.5f) * CellWidth, (row + 0.5f) * CellHeight);

                    float cellDist = Vector2.Distance(cellCenter, center) / maxDist;
                    // Farther cells start later: a cell begins growing at half its scaled distance
                    // and grows for half the wipe. A cell at distance 0.6 grows while Percent goes
                    // from 0.3 to 0.8, and corner cells finish exactly at 1.
                    float waveT = cellDist * 0.5f;
                    float localT = Calc.ClampedMap(Percent, waveT, waveT + 0.5f, 0f, 1f);
                    // Squaring makes each cell start slowly and then speed up.
                    float eased = (float)Math.Pow(localT, 2);

                    // Half-extents, so a fully grown quad fills its whole cell and meets its
                    // neighbours edge to edge.
                    float scaledW = CellWidth * eased * 0.5f;
                    float scaledH = CellHeight * eased * 0.5f;

                    Vector3 p1 = new Vector3(cellCenter.X - scaledW, cellCenter.Y - scaledH, 0f);
                    Vector3 p2 = new Vector3(cellCenter.X + scaledW, cellCenter.Y - scaledH, 0f);
                    Vector3 p3 = new Vector3(cellCenter.X - scaledW, cellCenter.Y + scaledH, 0f);
                    Vector3 p4 = new Vector3(cellCenter.X + scaledW, cellCenter.Y + scaledH, 0f);

                    // Two triangles per cell, six vertices in all, which matches the array size of
                    // Cols * Rows * 6.
                    vertex[idx++].Position = p1;
                    vertex[idx++].Position = p2;
                    vertex[idx++].Position = p3;
                    vertex[idx++].Position = p2;
                    vertex[idx++].Position = p4;
                    vertex[idx++].Position = p3;
                }
            }

            GFX.DrawVertices(Matrix.Identity, vertex, vertex.Length);
        }

        public override void Render(Scene scene) {
            Draw.SpriteBatch.Begin(SpriteSortMode.Deferred, SubtractBlendmode, SamplerState.LinearClamp, null, null, null, Engine.ScreenMatrix);

            // Near the ends, a full white rectangle is subtracted instead, which blacks out the
            // whole screen at the start of a wipe-in and the end of a wipe-out.
            if ((WipeIn && Percent <= 0.01f) || (!WipeIn && Percent >= 0.99f)) {
                Draw.Rect(-1, -1, Engine.Width + 2, Engine.Height + 2, Color.White);
            } else if (hasDrawn) {
                Draw.SpriteBatch.Draw(Celeste.WipeTarget, new Vector2(-1, -1), Color.White);
            }

            Draw.SpriteBatch.End();
        }

        private bool hasDrawn;
        private const int Cols = 16;
        private const int Rows = 9;
        /// <summary>
        /// 16 by 9 cells of 120 pixels span 1920 by 1080.
        /// </summary>
        private const float CellWidth = 120f;
        private const float CellHeight = 120f;
        private readonly VertexPositionColor[] vertex = new VertexPositionColor[Cols * Rows * 6];
        /// <summary>
        /// ReverseSubtract computes destination minus source. White in the target darkens the
        /// screen to black, and black leaves it unchanged.
        /// </summary>
        public static readonly BlendState SubtractBlendmode = new BlendState {
            ColorSourceBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
            AlphaBlendFunction = BlendFunction.Add,
        };
    }
}
