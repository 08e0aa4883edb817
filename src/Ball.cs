using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PingPong
{
    /// <summary>
    /// Class that holds data and manages a ball in the game it's being constructed.
    /// </summary>
    public class Ball : Component
    {
        #region Variables
        /// <summary>
        /// Static: all balls share one diameter, so the Size setter on one ball resizes every ball.
        /// </summary>
        private static int diameter; // Diameter of ball.

        private Texture2D
            gfxball; // Ball texture.

        private Color color; // Ball drawing color.

        private float
            dx, // Reflection with top/bottom sliders.
            dy, // Reflection with left/right sliders.
            velocity; // Current speed of ball.

        private Vector2
            limit, // Set speed limit for the ball. x-slowest, y-fastest.
            direction, // Directional vector of the ball.
            reflection; // Directional vector for the ball to rebound to.

        /// <summary>
        /// lastid stops the ball from reflecting off the same object twice in a row; -1 means none.
        /// </summary>
        private int
            lastid, // Last reflected ball/edge/slider unique id.
            tlastid, // Last time reflected ball/edge/slider in playtime.
            lastsliderid; // Last slider that reflected ball's unique id.

        private bool
            isnew, // Ball has not yet reflected since reset.
            isout, // Ball is currently out of a border.
            isused, // Ball is used by PingPong.
            accounted, // Ball has added a point to the last reflected slider.
            wasenabled; // Ball has once been enabled since reset.
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new ball.
        /// </summary>
        public Ball()
        {
            // Initialize.
            color = Color.White;
            lastid = -1;
            lastsliderid = -1;
            // X is the slowest and Y the fastest velocity; Update clamps velocity to this range
            // each cycle.
            limit = new Vector2(1.1f, 3.35f);
            // Reset runs before Size, which sets position and bounds using the diameter.
            Reset();
            Size = PingPong.Size;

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
            gfxball = PingPong.Game.Content.Load<Texture2D>("images/ball");
        }
        #endregion
        #region Management
        /// <summary>
        /// Draws images and text.
        /// </summary>
        /// <param name="time">Speed of time.</param>
        public override void Draw(GameTime time)
        {
            if (PingPong.GameState == GameState.Playing)
            {
                // Draw ball.
                batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateScale(PingPong.Scale));
                // Earlier tail positions are drawn darker and more transparent: index 10 gives
                // 0.25 for each channel.
                for(int i = 0; i < ppositions.Length; i++)
                {
                    batch.Draw(
                        gfxball, 
                        new Vector2(ppositions[i].X - diameter/2, ppositions[i].Y - diameter/2), 
                        null, 
                        new Color(i*0.025f, i*0.025f, i*0.025f, i*0.025f), 
                        0.0f, 
                        Vector2.Zero, 
                        new Vector2(diameter/100f,diameter/100f),
                        SpriteEffects.None, 
                        0);
                }
                batch.Draw(
                    gfxball, 
                    new Vector2(position.X - diameter/2, position.Y - diameter/2), 
                    null, 
                    color,
                    0.0f,
                    Vector2.Zero, 
                    new Vector2(diameter/100f,diameter/100f), 
                    SpriteEffects.None, 
                    0);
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
            // Move around.
            position += direction * velocity;

            // Update bounds.
            bounds.X = (int)position.X - diameter / 2;
            bounds.Y = (int)position.Y - diameter / 2;

            // Collect positions for fancy tail.
            int ppfactor = (int)(SpeedRatio * 12f);
            // SpeedRatio 0.5 gives ppfactor 6, so a position is recorded every 6th game tick;
            // below about 0.083 it is 0 and one is recorded every tick.
            if(ppfactor > 0)
            {
                if ((PingPong.Gametime % ppfactor) == 0) Tools.InsertArray(ref ppositions, ref position); // Collect less often at higher speed.
            }
            else
            {
                Tools.InsertArray(ref ppositions, ref position); // Collect every cycle.
            }

            // Clamp velocity within limits.
            velocity = MathHelper.Clamp(velocity, limit.X, limit.Y);

            // Lets the ball travel 15 units past a border before it counts as out.
            int overreflect = 15;
            // Out of borders.
            if (position.X < PingPong.Playfield.X - overreflect) // Out of left border?
            {
                SetOut(SliderType.Left);
            }
            if (position.X > PingPong.Playfield.X + PingPong.Playfield.Width + overreflect) // Out of right border?
            {
                SetOut(SliderType.Right);
            }
            if (position.Y < PingPong.Playfield.Y - overreflect) // Out of top border?
            {
                SetOut(SliderType.Top);
            }
            if (position.Y > PingPong.Playfield.Y + PingPong.Playfield.Height + overreflect) // Out of bottom border?
            {
                SetOut(SliderType.Bottom);
            }

            // Check if not out in any border.
            if(!isout)
            {
                // Edges are checked only while the ball is in play, so an out ball passes corners
                // without bouncing.
                foreach (Edge edge in PingPong.Edges)
                {
                    // Check if ball collides to this edge.
                    if (Tools.Distance2D(position, edge.Position) < (Edge.Diameter + Diameter)/2)
                    {
                        // Yes. Reflect it.
                        ReflectEdge(edge);
                    }
                }    
            }

            // Reset ball if not within playfield after over reflecting range.
            if(position.X < PingPong.Playfield.X - 100 || position.X > PingPong.Playfield.X + PingPong.Playfield.Width + 100 || position.Y < PingPong.Playfield.Y - 100 || position.Y > PingPong.Playfield.Y + PingPong.Playfield.Height + 100)
            {
                // At 100 units past any border the ball returns to the centre and is disabled.
                Reset();
            }

            // Update handler.
            base.Update(time);
        }
        #endregion
        #region Reflections
        /// <summary>
        /// Reflects this ball with another ball.
        /// Used in multiball mode only!
        /// </summary>
        /// <param name="ball">Ball to reflect from/to.</param>
        public void ReflectBall(Ball ball)
        {
            // Check if can reflect with ball/another ball.
            if (lastid != ball.ID && ball.LastID != ID)
            {
                // Yes. Reflect it.
                Vector2 tmpdir = direction;
                // The old direction is kept in tmpdir so the second reflection uses this ball's
                // direction from before the bounce.
                direction = Vector2.Normalize(Vector2.Reflect(direction, ball.direction));
                ball.Direction = Vector2.Normalize(Vector2.Reflect(ball.direction, tmpdir));

                // Set reflection times.
                if (PingPong.Playtime - tlastid > 16) Soundbox.Play("dong", 1.00f, 0.75f);
                tlastid = PingPong.Playtime;
                lastid = ball.ID;
                // Both balls record each other, so the pair cannot bounce again until either hits
                // something else.
                ball.LastID = ID;
            }
        }

        /// <summary>
        /// Reflects this ball to a slider.
        /// </summary>
        /// <param name="slider">Slider to reflect to.</param>
        /// <returns>True/false of success.</returns>
        public bool ReflectSlider(Slider slider)
        {
            // Check if ball is able to reflect this slider.
            if (lastid != slider.ID)
            {
                // Yes. Reflect.
                switch (slider.Type)
                {
                    // dx is the offset from the slider centre scaled by half its width: -1 at the
                    // left end, 0 at the centre, 1 at the right end.
                    case SliderType.Top:
                        // Calculate reflection.
                        dx = (position.X - slider.Position.X) / (slider.Width / 2f);
                        // The vertical part is kept, and ValidateDirection decides the final
                        // direction from the old one and this one.
                        reflection = Vector2.Normalize(new Vector2(dx + Tolerance(0.1f), direction.Y));

                        // Validate reflection.
                        direction = Tools.ValidateDirection(ref direction, ref reflection, true);

                        break;
                    case SliderType.Bottom:
                        // Calculate reflection.
                        dx = (position.X - slider.Position.X) / (slider.Width / 2f);
                        reflection = Vector2.Normalize(new Vector2(dx + Tolerance(0.1f), direction.Y));

                        // Validate reflection.
                        direction = Tools.ValidateDirection(ref direction, ref reflection, true);

                        break;
                    case SliderType.Left:
                        // Calculate reflection.
                        dy = (position.Y - slider.Position.Y) / (slider.Width / 2f);
                        reflection = Vector2.Normalize(new Vector2(direction.X, dy + Tolerance(0.1f)));

                        // Validate reflection,
                        direction = Tools.ValidateDirection(ref direction, ref reflection, false);

                        break;
                    case SliderType.Right:
                        // Calcuate reflection.
                        dy = (position.Y - slider.Position.Y) / (slider.Width / 2f);
                        reflection = Vector2.Normalize(new Vector2(direction.X, dy + Tolerance(0.1f)));

                        // Validate reflection.
                        direction = Tools.ValidateDirection(ref direction, ref reflection, false);

                        break;
                }

                // Disable new state.
                isnew = false;

                // Set reflection times.
                if (PingPong.Playtime - tlastid > 16) Soundbox.Play("dong", 1.00f, ((SpeedRatio - 0.5f) * 0.5f));
                // The sound plays only when more than 16 playtime units have passed since the last
                // reflection, so fast repeated bounces stay quiet.
                tlastid = PingPong.Playtime;
                lastid = slider.ID;
                // lastsliderid is credited with the point in SetOut, while lastid may later change
                // to an edge or ball.
                lastsliderid = slider.ID;

                // Success.
                return true;
            }

            // Not able to reflect.
            return false;
        }

        /// <summary>
        /// Reflects this ball to an edge.
        /// </summary>
        /// <param name="edge">Edge to reflect to.</param>
        public void ReflectEdge(Edge edge)
        {
            // Check if ball is able to reflect this edge.
            if (lastid != edge.ID)
            {
                // Yes. Reflect it.
                switch (edge.Type)
                {
                    case EdgeType.TopLeft:
                        // The normal points diagonally, with up to 0.1 random offset per axis, so
                        // corner bounces vary.
                        direction = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(Tolerance(0.1f) + 1, Tolerance(0.1f) + 1)));
                        break;
                    case EdgeType.TopRight:
                        direction = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(Tolerance(0.1f) - 1, Tolerance(0.1f) + 1)));
                        break;
                    case EdgeType.BottomLeft:
                        direction = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(Tolerance(0.1f) + 1, Tolerance(0.1f) - 1)));
                        break;
                    case EdgeType.BottomRight:
                        direction = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(Tolerance(0.1f) - 1, Tolerance(0.1f) - 1)));
                        break;
                }

                // Check if ball keeps reflecting on edges quickly.
                if (PingPong.Playtime - tlastid > 16) Soundbox.Play("dong", 1.00f, 0.25f);
                // Reflections closer than 8 playtime units replace the direction with a random
                // diagonal out of the corner, so the ball cannot stay trapped.
                if (PingPong.Playtime - tlastid < 8) // Keeps reflecting edges. Take a 45 degree by random course.
                {
                    switch(edge.Type)
                    {
                        case EdgeType.TopLeft:
                            direction = Vector2.Normalize(new Vector2(Tolerance(0.35f) + 1, Tolerance(0.35f) + 1));
                            break;
                        case EdgeType.TopRight:
                            direction = Vector2.Normalize(new Vector2(Tolerance(0.35f) - 1, Tolerance(0.35f) + 1));
                            break;
                        case EdgeType.BottomLeft:
                            direction = Vector2.Normalize(new Vector2(Tolerance(0.35f) + 1, Tolerance(0.35f) - 1));
                            break;
                        case EdgeType.BottomRight:
                            direction = Vector2.Normalize(new Vector2(Tolerance(0.35f) - 1, Tolerance(0.35f) - 1));
                            break;
                    }
                }
                tlastid = PingPong.Playtime;

                lastid = edge.ID;
            }
        }

        /// <summary>
        /// Calculates a random offset.
        /// </summary>
        /// <param name="tolerance">Tolerance of offset.</param>
        /// <returns>Random offset value.</returns>
        private float Tolerance(float tolerance)
        {
            // The range is symmetric, so Tolerance(0.1f) returns a value between -0.1 and 0.1.
            return Tools.RandomBetween(-tolerance, tolerance);
        }

        /// <summary>
        /// Reflects this ball to a border.
        /// </summary>
        /// <param name="type">Type of border to reflect to.</param>
        public void ReflectBorder(SliderType type)
        {
            // Yes. Reflect it.
            switch (type)
            {
                case SliderType.Top:
                    // Calcuate reflection.
                    reflection = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(0.0f, 1.0f)));

                    // Validate reflection.
                    direction = Tools.ValidateDirection(ref direction, ref reflection, true);

                    break;
                case SliderType.Bottom:
                    // Calculate reflection.
                    reflection = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(0.0f, -1.0f)));

                    // Validate reflection.
                    direction = Tools.ValidateDirection(ref direction, ref reflection, true);

                    break;
                case SliderType.Left:
                    // Calculate reflection,
                    reflection = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(1.0f, 0.0f)));

                    // Validate reflection.
                    direction = Tools.ValidateDirection(ref direction, ref reflection, false);

                    break;
                case SliderType.Right:
                    // Calculate reflection.
                    reflection = Vector2.Normalize(Vector2.Reflect(direction, new Vector2(-1.0f, 0.0f)));

                    // Validate reflection.
                    direction = Tools.ValidateDirection(ref direction, ref reflection, false);

                    break;
            }

            // Set reflection times.
            if (PingPong.Playtime - tlastid > 16) Soundbox.Play("dong", 0.50f, 0.0f);
            tlastid = PingPong.Playtime;
            // Recording the border's slider ID stops an immediate second reflection by that
            // slider.
            lastid = PingPong.GetSlider(type).ID;
        }
        #endregion

        #region Superballs
        /// <summary>
        /// Activates breakball mode on this ball.
        /// </summary>
        /// <param name="slider">Slider hitting the breakball.</param>
        /// <param name="power">Breakball's power.</param>
        public void Breakball(Slider slider, float power)
        {
            // Check if can activate and slider is not the same as last breakball reflected.
            if (Enabled && lastid != slider.ID)
            {
                // Yes.

                // Slow down the ball factoring in the powerize factor.
                velocity /= (1.0f + power * 0.35f);

                // Play sound.
                Soundbox.Play("breakball", 1.00f, power * 0.75f);
            }
        }

        /// <summary>
        /// Activates powerball mode on this ball.
        /// </summary>
        /// <param name="slider">Slider hitting the powerball.</param>
        /// <param name="power">Powerball's power.</param>
        public void Powerball(Slider slider, float power)
        {
            // Check if can activate and slider is not the same as last powerball reflected.
            if (Enabled && lastid != slider.ID)
            {
                // Yes.

                // Speed up the ball factoring in the powerize factor.
                velocity *= (1.0f + power * 0.35f);

                // Play sound.
                Soundbox.Play("powerball", 1.00f, power * 0.75f);
            }
        }
        #endregion

        #region Utilities
        /// <summary>
        /// Resets the ball to center and sets direction of random within 45 degree.
        /// </summary>
        public void Reset()
        {
            // Reset states.
            WasEnabled = false;
            // Balls wait disabled and hidden at the centre until enabled again.
            Enabled = false;
            Visible = false;
            accounted = false;
            isnew = true;
            isout = false;
            lastid = -1;
            lastsliderid = -1;

            // Set position in the middle.
            position = new Vector2(PingPong.Playfield.X + PingPong.Playfield.Width / 2, PingPong.Playfield.Y + PingPong.Playfield.Height / 2);

            // Fill positions.
            for(int i = 0; i < ppositions.Length; i++)
            {
                ppositions[i] = position;
            }

            // Set direction.
            direction = Vector2.Normalize(new Vector2(Tools.RandomBetween(0.0f, 0.25f) * Tools.RandomSign(), Tools.RandomBetween(0.0f, 0.25f) * Tools.RandomSign()));
            // Velocity comes back to the base level speed, so powerball and breakball changes are
            // lost.
            Speed = PingPong.Speed;
        }

        /// <summary>
        /// Sets the ball out of play in a border.
        /// </summary>
        /// <param name="type">Type of border.</param>
        public void SetOut(SliderType type)
        {
            // Check if slider still does not count point.
            if (!accounted)
            {
                // Yes.
                Slider slider = PingPong.Sliders[(int)type];
                // Gets the last slider that hit the ball; with -1 after reset, no point is given
                // if that returns null.
                Slider lastslider = PingPong.GetSlider(lastsliderid);

                // Check if null.
                if (lastslider != null)
                {
                    // Check if hit was she own's slider.
                    if (slider != lastslider)
                    {
                        // Add point to last slider that deflected the ball.
                        if (lastslider.AddPoint())
                        {
                            // Slider flash.
                            lastslider.Flash();
                        }
                        else
                        {
                            // Add honor to last slider.
                            PingPong.Honor(lastslider);
                        }
                    }
                }

                // Disabled not to to add score points again since this is still the same ball.
                accounted = true;
                // accounted keeps one ball from scoring more than once before Reset.
                isout = true;
            }
        }
        #endregion
        #region Get/Set
        /// <summary>
        /// Gets or sets whether ball was once enabled since reset.
        /// </summary>
        public bool WasEnabled
        {
            get { return wasenabled; }
            set { wasenabled = value; }
        }

        /// <summary>
        /// Gets or sets velocity of this ball. Velocity is constantly changing during the game by pixels per milliseconds.
        /// </summary>
        public float Velocity
        {
            get { return velocity; }
            set { velocity = value; }
        }

        /// <summary>
        /// Gets or sets directional vector of this ball.
        /// </summary>
        public Vector2 Direction
        {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Gets or sets position of this ball.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Gets bounds of this ball.
        /// </summary>
        public Rectangle Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// Gets diameter of this ball.
        /// </summary>
        public static int Diameter
        {
            get { return diameter; }
        }

        /// <summary>
        /// Sets speed of this ball.
        /// </summary>
        public Level Speed
        {
            set
            {
                // Calculate speed.
                switch (value)
                {
                    // Levels give 1.25, 1.45, 1.75 and 2.15, all inside the clamp range 1.1 to
                    // 3.35.
                    case Level.Easy:
                        velocity = 1.25f;
                        break;
                    case Level.Medium:
                        velocity = 1.45f;
                        break;
                    case Level.Hard:
                        velocity = 1.75f;
                        break;
                    case Level.Impossible:
                        velocity = 2.15f;
                        break;
                    default:
                        velocity = 1.45f;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets size of this ball. This can only be set from the beginning of a new game.
        /// </summary>
        public Level Size
        {
            set
            {
                // Set center.
                position = new Vector2(PingPong.Playfield.X + PingPong.Playfield.Width / 2, PingPong.Playfield.Y + PingPong.Playfield.Height / 2);

                // Set size.
                switch (value)
                {
                    case Level.Easy:
                        diameter = 15;
                        break;
                    case Level.Medium:
                        diameter = 25;
                        break;
                    case Level.Hard:
                        diameter = 35;
                        break;
                    case Level.Impossible:
                        // Any other Level value falls to the default of 25, the same as Medium.
                        diameter = 75;
                        break;
                    default:
                        diameter = 25;
                        break;
                }

                // Update bounds.
                bounds = new Rectangle((int)position.X, (int)position.Y, diameter, diameter);
            }
        }

        /// <summary>
        /// Gets speed ratio of this ball.
        /// </summary>
        public float SpeedRatio
        {
            // Maps velocity into 0 to 1 over the limits: 1.1 gives 0, 3.35 gives 1, and 2.225
            // gives 0.5.
            get { return (velocity - limit.X) / (limit.Y - limit.X); }
        }

        /// <summary>
        /// Gets speed ratio of fastest ball of any existing.
        /// </summary>
        public static float FastestSpeedRatio
        {
            // Balls[0] is the starting value even when disabled, so its ratio is returned if no
            // enabled ball is faster.
            get
            {
                // Get a ball to compare with.
                Ball result = PingPong.Balls[0];
                foreach(Ball ball in PingPong.Balls)
                {
                    // Check if ball is enabled, not the same from comparisson reference and result is slower than comparisson reference.
                    if(ball.Enabled && (ball != result) && ball.SpeedRatio > result.SpeedRatio)
                    {
                        // Yes. Fastest ball found.
                        result = ball;
                    }
                }

                // Return fastest speed ratio that was found.
                return result.SpeedRatio;
            }
        }

        /// <summary>
        /// Gets or sets last reflected ball/slider/edge unique id.
        /// </summary>
        public int LastID
        {
            get { return lastid; }
            set { lastid = value; }
        }

        /// <summary>
        /// Gets or sets last reflected slider unique id.
        /// </summary>
        public int LastSliderID
        {
            get { return lastsliderid; }
            set { lastsliderid = value; }
        }

        /// <summary>
        /// Gets whether ball has not reflected since reset.
        /// </summary>
        public bool IsNew
        {
            get { return isnew; }
        }

        /// <summary>
        /// Gets or sets whether ball is used by PingPong component.
        /// </summary>
        public bool IsUsed
        {
            get { return isused; }
            set { isused = value; }
        }

        /// <summary>
        /// Gets whether ball is out of border and not yet reset.
        /// </summary>
        public bool IsOut
        {
            get { return isout; }
        }

        /// <summary>
        /// Gets whether any ball is currently used.
        /// </summary>
        public static bool IsAnyUsed
        {
            get
            {
                foreach(Ball ball in PingPong.Balls)
                {
                    if (ball.IsUsed) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets whether all balls are used.
        /// </summary>
        public static bool AreAllUsed
        {
            get
            {
                foreach(Ball ball in PingPong.Balls)
                {
                    if (!ball.IsUsed) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Gets whether all balls are disabled.
        /// </summary>
        public static bool AreAllDisabled
        {
            get
            {
                foreach(Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Sets all balls used.
        /// </summary>
        public static void SetAllUsed()
        {
            foreach(Ball ball in PingPong.Balls)
            {
                ball.IsUsed = true;
            }
        }

        /// <summary>
        /// Sets all balls unused.
        /// </summary>
        public static void SetAllUnused()
        {
            foreach(Ball ball in PingPong.Balls)
            {
                ball.IsUsed = false;
            }
        }
        #endregion
    }
}
