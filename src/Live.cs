using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PingPong
{
    /// <summary>
    /// Live component that provides xbox live profile picture drawing information.
    /// </summary>
    public class Live : Component
    {
        #region Variables
        /// <summary>
        /// Loaded once in LoadContent and drawn centred on Position.
        /// </summary>
        private Texture2D
            gfxlive; // xbox live profile picture texture.

        private byte color; // Drawing color of the picture.

        private bool
            fade,  // Drawing color currently fading in or out.
            isused; // Live is currently used by a slider.

        /// <summary>
        /// Static, so every Live instance shares it and the constructor resets it to 28 for all of
        /// them.
        /// </summary>
        private static int size; // Drawing size of the picture.
        #endregion

        #region Construction
        /// <summary>
        /// Construction of live profile picture. This should only be constructed once.
        /// </summary>
        public Live()
        {
            // Kept at 28 so Bounds and the drawing origin agree; Position must be set after this
            // for Bounds to use it.
            size = 28;
            Enabled = false;
            Visible = false;

            // Initialize.
            PingPong.Game.Components.Add(this);
        }

        /// <summary>
        /// Loads any required content.
        /// </summary>
        protected override void LoadContent()
        {
            // Load sprite batch.
            batch = new SpriteBatch(GraphicsDevice);

            // Load textures.
            gfxlive = PingPong.Game.Content.Load<Texture2D>("images/xlive");
        }
        #endregion
        #region Management
        /// <summary>
        /// Draws images and text.
        /// </summary>
        /// <param name="time">Speed of time.</param>
        public override void Draw(GameTime time)
        {
            // Drawn only while playing, though Update still advances the fade in other states when
            // enabled.
            if (PingPong.GameState == GameState.Playing)
            {
                // Draw live picture.
                batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateScale(PingPong.Scale));
                // The origin is half the size, so position is the centre of the picture; with size
                // 28 the origin is (14, 14).
                batch.Draw(gfxlive, new Vector2(position.X, position.Y), null, new Color(color, color, color), 0.0f, new Vector2(size / 2, size / 2), Vector2.One, SpriteEffects.None, 0);
                batch.End();
            }

            // Draw handler.
            base.Draw(time);
        }

        /// <summary>
        /// Updates states.
        /// </summary>
        /// <param name="time">Speed of time.</param>
        public override void Update(GameTime time)
        {
            // Set fade color.
            if (fade)
            {
                // The fade value steps by one per update, so a full sweep from black to white or
                // back takes 255 updates; at the limit only the direction flips, and the value
                // moves again on the next update.
                if (color > 0) color--; else fade = !fade;
            }
            else
            {
                if (color < 255) color++; else fade = !fade;
            }

            // Update handler.
            base.Update(time);
        }
        #endregion
        #region Get/Set
        /// <summary>
        /// Gets or sets position of the picture.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                // Integer division of size gives the top-left corner; with size 28 and position
                // (100, 50) the bounds start at (86, 36).
                bounds.X = (int)(position.X - size / 2);
                bounds.Y = (int)(position.Y - size / 2);
                bounds.Width = size;
                bounds.Height = size;
            }
        }

        /// <summary>
        /// Gets bounds of the picture.
        /// </summary>
        public Rectangle Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// Gets or sets whether picture is used by a slider.
        /// </summary>
        public bool IsUsed
        {
            get { return isused; }
            set { isused = value; }
        }

        /// <summary>
        /// Gets diameter of picture.
        /// </summary>
        public static int Size
        {
            get { return size; }
        }
        #endregion
    }
}
