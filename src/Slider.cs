/*
 * Runs one paddle on one of the four sides of the playfield. The paddle is steered either by the
 * computer, through Tools.PredictMove toward a chosen ball, or by a gamepad player's thumbsticks.
 * Each Update picks a target ball, moves and clamps the paddle, and spends power or break charge
 * from the triggers. It then tests overlap with every ball to apply ball effects and reflection,
 * records trail positions, and advances the vibration, blink and flash timers, all measured
 * against PingPong.Gametime. Draw renders the charge bars and point squares in one sprite batch,
 * then the paddle and its faded trail in a second. Nothing in the constructor sets speed, ipower
 * or intensity, so SetDifficulty or the Speed setter has to run before the computer paddle moves
 * or scores effects with them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PingPong
{
    #region XnaSlider
    public class Slider : Component
    {
        #region Variables
        /// <summary>
        /// Texture loaded from images/pixel in LoadContent; Draw stretches it with a scale vector
        /// to the paddle's size, so the paddle's size on screen comes from the scale alone.
        /// </summary>
        private Texture2D gfxslider;
        /// <summary>
        /// True while the computer steers this paddle. SetHuman clears it and SetComputer sets it
        /// again; Update, Draw and the ball-interaction code branch on it.
        /// </summary>
        private bool computer;
        /// <summary>
        /// Per-difficulty tracking speed from SetDifficulty, copied into cspeed for PredictMove
        /// whenever the target ball is not new.
        /// </summary>
        private float speed;
        /// <summary>
        /// Speed actually passed to PredictMove this update: 2.5 for a ball flagged IsNew,
        /// otherwise speed.
        /// </summary>
        private float cspeed;
        /// <summary>
        /// Stick-movement base rate for human play, set by SetLength; the step per update also adds
        /// half of Ball.FastestSpeedRatio.
        /// </summary>
        private float hspeed;
        /// <summary>
        /// Colour the paddle is drawn with. While charging it alternates between color1 and color2;
        /// otherwise Update resets it to color1.
        /// </summary>
        private Color ccolor;
        private Color color1;
        private Color color2;
        private SliderType type;
        /// <summary>
        /// Gamepad that SetHuman assigned; every GamePad read and vibration call in this class goes
        /// through it.
        /// </summary>
        private PlayerIndex index;
        /// <summary>
        /// Random offset handed to PredictMove so the computer does not hit the ball dead centre.
        /// SetVariance replaces it after each computer return and on any length or difficulty
        /// change.
        /// </summary>
        private Vector2 hvariance;
        /// <summary>
        /// Copy of the side's centre position taken at the end of every Setup.
        /// </summary>
        private Vector2 startposition;
        /// <summary>
        /// Per-ball distance tables indexed by ball.ID: current, previous, and previous minus
        /// current. They stay null until GetHottestBall's first call, and Reset nulls them again so
        /// they are rebuilt.
        /// </summary>
        private float[] cballdistances;
        private float[] pballdistances;
        private float[] dballdistances;
        private Ball hottestball;
        /// <summary>
        /// Points scored so far, raised by AddPoint and never above PingPong.Goal; exposed as Lives
        /// and drawn as squares.
        /// </summary>
        private int points;
        /// <summary>
        /// Power and break charges, each capped at 15 by ReloadPower and Reset. They are floats
        /// because human triggers drain them by fractions each update.
        /// </summary>
        private float ppower;
        private float pbreak;
        /// <summary>
        /// Chance control for computer effects: a hit fires a powerball when Tools.RandomBetween(0,
        /// ipower) returns 0, so smaller values mean more frequent effects.
        /// </summary>
        private int ipower;
        /// <summary>
        /// Strength the computer passes to Powerball and Breakball; human players pass their
        /// trigger pressure instead.
        /// </summary>
        private float intensity;
        private int width;
        private int height;
        /// <summary>
        /// Gametime stamp and state for the join-prompt blink.
        /// </summary>
        private int tshowjoin;
        private bool showjoin;
        /// <summary>
        /// Gametime stamps and state for the flash effect, the throttled loading feedback and the
        /// colour alternation while charging.
        /// </summary>
        private int tshowflash;
        private bool drawslider;
        private bool flashslider;
        private int flashcount;
        private int tpreparing;
        private bool ispreparing;
        private int tprepareball;
        /// <summary>
        /// Pending vibration: magnitude for both motors and remaining duration in milliseconds,
        /// consumed by Update for human paddles only.
        /// </summary>
        private bool vibrate;
        private float magnitude;
        private float duration;
        private Level length; 
        #endregion

        #region Constructors
        /// <summary>
        /// Setup runs first so bounds and colours exist. Reset then calls SetLength, which calls
        /// Setup again with a width taken from PingPong.Length, so the 150 here is always replaced
        /// before the constructor returns. Adding itself to Game.Components lets the framework call
        /// Update and Draw each frame.
        /// </summary>
        public Slider(SliderType type, bool computer)
        {
            this.type = type;
            this.computer = computer;
            this.drawslider = true;
            this.Setup(150, 15);
            this.Reset();
            PingPong.Game.Components.Add(this);
        }

        #endregion

        #region Methods
        /// <summary>
        /// Places the paddle at the centre of its side and builds bounds around that centre. Top
        /// and Bottom lie flat (width × height), while Left and Right swap the two so the paddle
        /// stands upright. With width 150 and height 15 on Top, bounds start at position.X − 75 and
        /// position.Y − 7, because the halving uses integer division. Every call re-centres the
        /// paddle, so changing length mid-game also moves it back to the middle.
        /// </summary>
        public void Setup(int width, int height)
        {
            this.width = width;
            this.height = height;
            switch (this.type)
            {
                case SliderType.Top:
                    this.color1 = new Color(255, 255, 0);
                    this.color2 = new Color(255, 195, 0);
                    this.position = new Vector2(
                        PingPong.Playfield.X + PingPong.Playfield.Width / 2,
                        PingPong.Playfield.Y + 5);
                    this.bounds = new Rectangle(
                        (int)(position.X - width / 2),
                        (int)(position.Y - height / 2),
                        width, height);
                    break;
                case SliderType.Bottom:
                    this.color1 = new Color(0, 215, 0);
                    this.color2 = new Color(0, 155, 0);
                    this.position = new Vector2(
                        PingPong.Playfield.X + PingPong.Playfield.Width / 2,
                        PingPong.Playfield.Y + PingPong.Playfield.Height + 4);
                    this.bounds = new Rectangle(
                        (int)(position.X - width / 2),
                        (int)(position.Y - height / 2),
                        width, height);
                    break;
                case SliderType.Left:
                    this.color1 = new Color(47, 124, 255);
                    this.color2 = new Color(47, 104, 212);
                    this.position = new Vector2(
                        PingPong.Playfield.X + 5,
                        PingPong.Playfield.Y + PingPong.Playfield.Height / 2);
                    this.bounds = new Rectangle(
                        (int)(position.X - height / 2),
                        (int)(position.Y - width / 2),
                        height, width);
                    break;
                case SliderType.Right:
                    this.color1 = new Color(255, 70, 0);
                    this.color2 = new Color(190, 30, 0);
                    this.position = new Vector2(
                        PingPong.Playfield.X + PingPong.Playfield.Width + 4,
                        PingPong.Playfield.Y + PingPong.Playfield.Height / 2);
                    this.bounds = new Rectangle(
                        (int)(position.X - height / 2),
                        (int)(position.Y - width / 2),
                        height, width);
                    break;
            }
            this.startposition = this.position;
        }

        protected override void LoadContent()
        {
            this.batch = new SpriteBatch(GraphicsDevice);
            this.gfxslider = PingPong.Game.Content.Load<Texture2D>(@"images/pixel");
        }

        /// <summary>
        /// Uses two batches: the first, with non-premultiplied blending, draws the join prompt and
        /// HUD; the second, with alpha blending, draws the trail and paddle. Both are scaled by
        /// PingPong.Scale, so all coordinates here are in the unscaled layout space.
        /// </summary>
        public override void Draw(GameTime time)
        {
            this.batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null,
                Matrix.CreateScale(PingPong.Scale));

            switch (this.type)
            {
                case SliderType.Bottom:
                    // The join prompt shows only during play, only while the computer holds this
                    // side, and only on the half of the blink cycle where showjoin is true.
                    // Right's text is rotated a quarter turn and Left's three quarters, so each
                    // reads along its own edge.
                    if (PingPong.GameState == GameState.Playing && this.computer && this.showjoin)
                        batch.DrawString(PingPong.FontCopy22, "P R E S S   A   T O   J O I N", new Vector2(808, 928), color1);
                    DrawLeftUI(new Vector2(250, 305));
                    DrawRightUI(new Vector2(225, 225));
                    break;
                case SliderType.Right:
                    if (PingPong.GameState == GameState.Playing && this.computer && this.showjoin)
                        batch.DrawString(PingPong.FontCopy22, "P R E S S   B   T O   J O I N", new Vector2(1385, 386), color1,
                            (float)Math.PI / 2, Vector2.Zero, 1, SpriteEffects.None, 0);
                    DrawLeftUI(new Vector2(250, 350));
                    DrawRightUI(new Vector2(225, 390));
                    break;
                case SliderType.Left:
                    if (PingPong.GameState == GameState.Playing && this.computer && this.showjoin)
                        batch.DrawString(PingPong.FontCopy22, "P R E S S   X   T O   J O I N", new Vector2(546, 670), color1,
                           (float)Math.PI * 1.5f, Vector2.Zero, 1, SpriteEffects.None, 0);
                    DrawLeftUI(new Vector2(250, 395));
                    DrawRightUI(new Vector2(225, 555)); 
                    break;
                case SliderType.Top:
                    if (PingPong.GameState == GameState.Playing && this.computer && this.showjoin)
                        batch.DrawString(PingPong.FontCopy22, "P R E S S   Y   T O   J O I N", new Vector2(808, 126), color1);
                    DrawLeftUI(new Vector2(250, 440));
                    DrawRightUI(new Vector2(225, 720));
                    break;

            }

            this.batch.End();
            this.batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null,
                Matrix.CreateScale(PingPong.Scale));
            switch (this.type)
            {
                case SliderType.Bottom:
                    if (this.drawslider)
                    {
                        // The 1×1 pixel is scaled by (width, height) for horizontal sides and by
                        // (height, width) for vertical ones, matching the rectangle built in
                        // Setup.
                        this.batch.Draw(this.gfxslider, new Vector2(bounds.X, bounds.Y), null,
                            this.ccolor, 0f, Vector2.Zero,
                            new Vector2(this.width, this.height), SpriteEffects.None, 0);
                        // Draws every stored trail position at one tenth of color1's channels;
                        // GetBounds converts each stored centre into the top-left corner that Draw
                        // expects.
                        for (int a = 0; a < this.ppositions.Length; a++)
                        {
                            this.batch.Draw(this.gfxslider, GetBounds(ref ppositions[a]), null,
                                GetColor(ref color1), 0f, Vector2.Zero,
                                new Vector2(this.width, this.height), SpriteEffects.None, 0);
                        }
                    }
                    break;
                case SliderType.Right:
                    if (this.drawslider)
                    {
                        this.batch.Draw(this.gfxslider, new Vector2(bounds.X, bounds.Y), null,
                            this.ccolor, 0f, Vector2.Zero,
                            new Vector2(this.height, this.width), SpriteEffects.None, 0);
                        for (int a = 0; a < this.ppositions.Length; a++)
                        {
                            this.batch.Draw(this.gfxslider, GetBounds(ref ppositions[a]), null,
                                GetColor(ref color1), 0f, Vector2.Zero,
                                new Vector2(this.height, this.width), SpriteEffects.None, 0);
                        }
                    }
                    break;
                case SliderType.Left:
                    if (this.drawslider)
                    {
                        this.batch.Draw(this.gfxslider, new Vector2(bounds.X, bounds.Y), null,
                            this.ccolor, 0f, Vector2.Zero,
                            new Vector2(this.height, this.width), SpriteEffects.None, 0);
                        for (int a = 0; a < this.ppositions.Length; a++)
                        {
                            this.batch.Draw(this.gfxslider, GetBounds(ref ppositions[a]), null,
                                GetColor(ref color1), 0f, Vector2.Zero,
                                new Vector2(this.height, this.width), SpriteEffects.None, 0);
                        }
                    }
                    break;
                case SliderType.Top:
                    if (this.drawslider)
                    {
                        this.batch.Draw(this.gfxslider, new Vector2(bounds.X, bounds.Y), null,
                            this.ccolor, 0f, Vector2.Zero,
                            new Vector2(this.width, this.height), SpriteEffects.None, 0);
                        for (int a = 0; a < this.ppositions.Length; a++)
                        {
                            this.batch.Draw(this.gfxslider, GetBounds(ref ppositions[a]), null,
                                GetColor(ref color1), 0f, Vector2.Zero,
                                new Vector2(this.width, this.height), SpriteEffects.None, 0);
                        }
                    }
                    break;
            }
            this.batch.End();
            base.Draw(time);
        }

        /// <summary>
        /// Each bar is 15 gray marks with the current charge drawn in color1 over them, truncated
        /// to whole marks; for example, ppower 9.7 colours 9 of 15. The break bar sits 300 units
        /// below the power bar, and each coloured part appears only when its game option is on.
        /// </summary>
        private void DrawLeftUI(Vector2 position)
        {
            this.batch.DrawString(PingPong.FontCopy22, Tools.GetLines(15), position, Color.Gray);
            if (PingPong.Powerballs)
                this.batch.DrawString(PingPong.FontCopy22, Tools.GetLines((int)this.ppower), position, color1);
            this.batch.DrawString(PingPong.FontCopy22, Tools.GetLines(15), new Vector2(position.X, position.Y + 300), Color.Gray);
            if (PingPong.Breakballs)
                this.batch.DrawString(PingPong.FontCopy22, Tools.GetLines((int)this.pbreak), new Vector2(position.X, position.Y + 300), color1);
        }

        /// <summary>
        /// Shows scored points as rows of up to seven squares at a fixed X of 1450; only position.Y
        /// is used. Goals other than 7, 11 or 21 draw nothing.
        /// </summary>
        private void DrawRightUI(Vector2 position)
        {
            switch (PingPong.Goal)
            {
                #region 7 Lives
                case 7:
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y), Color.Gray);
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points), new Vector2(1450, position.Y), color1);
                    break; 
                #endregion
                #region 11 Lives
                // Eleven points use a row of 7 above a row of 4. With 9 points, the upper row is
                // fully coloured and 9 − 7 = 2 squares are coloured on the lower row.
                case 11:
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y - 45), Color.Gray);
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(4), new Vector2(1450, position.Y), Color.Gray);
                    if (this.points >= 0 && this.points <= 7)
                    {
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points), new Vector2(1450, position.Y - 45), color1);
                    }
                    else if (this.points >= 8 && this.points <= 11)
                    {
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y - 45), color1);
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points - 7), new Vector2(1450, position.Y), color1);
                    }
                    break; 
                #endregion
                #region 21 Lives
                // Twenty-one points use three rows of 7. With 16 points, the first two rows are
                // full and 16 − 14 = 2 squares are coloured on the third.
                case 21:
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y - 45), Color.Gray);
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y), Color.Gray);
                    this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y + 45), Color.Gray);
                    if (this.points >= 0 && this.points <= 7)
                    {
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points), new Vector2(1450, position.Y - 45), color1);
                    }
                    else if (this.points >= 8 && this.points <= 14)
                    {
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y - 45), color1);
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points - 7), new Vector2(1450, position.Y), color1);
                    }
                    else if (this.points >= 15 && this.points <= 21)
                    {
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y - 45), color1);
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(7), new Vector2(1450, position.Y), color1);
                        this.batch.DrawString(PingPong.FontCopy22, Tools.GetSquares(this.points - 14), new Vector2(1450, position.Y + 45), color1);
                    }
                    break; 
                #endregion
            }
        }

        /// <summary>
        /// The order matters. The target ball is chosen before movement, movement comes before the
        /// overlap test so collisions use this update's bounds, and the timers run last.
        /// </summary>
        public override void Update(GameTime time)
        {
            // With multiple balls the target is the nearest live ball. GetHottestBall returns null
            // on its first call while it fills its tables, so the computer paddle stands still for
            // that one update.
            if (PingPong.Multiballs)
            {
                this.hottestball = GetHottestBall();
            }
            else
            {
                this.hottestball = PingPong.Balls[0];
            }
            #region Computer
            if (this.hottestball != null && this.computer)
            {
                // A freshly served ball is tracked at a fixed 2.5 regardless of difficulty;
                // afterwards the difficulty speed applies.
                if (this.hottestball.IsNew)
                {
                    this.cspeed = 2.5f;
                }
                else
                {
                    this.cspeed = speed;
                }
                switch (this.type)
                {
                    case SliderType.Top:
                        // The final argument is true for horizontal paddles and false for vertical
                        // ones. The clamp keeps the whole paddle between margins of 46 and 38
                        // units from the playfield edges, and only the moving axis of bounds is
                        // updated to match.
                        Tools.PredictMove(ref this.hottestball, ref this.position, ref this.hvariance, ref this.cspeed, true);
                        this.position.X = MathHelper.Clamp(this.position.X,
                            PingPong.Playfield.X + width / 2 + 46,
                            PingPong.Playfield.X + PingPong.Playfield.Width - width / 2 - 38);
                        this.bounds.X = (int)this.position.X - this.bounds.Width / 2;
                        break;
                    case SliderType.Bottom:
                        Tools.PredictMove(ref this.hottestball, ref this.position, ref this.hvariance, ref this.cspeed, true);
                        this.position.X = MathHelper.Clamp(this.position.X,
                            PingPong.Playfield.X + width / 2 + 46,
                            PingPong.Playfield.X + PingPong.Playfield.Width - width / 2 - 38);
                        this.bounds.X = (int)this.position.X - this.bounds.Width / 2;
                        break;
                    case SliderType.Left:
                        Tools.PredictMove(ref this.hottestball, ref this.position, ref this.hvariance, ref this.cspeed, false);
                        // Vertical paddles clamp on Y, still using width / 2, because width is
                        // always the paddle's length along its movement axis.
                        this.position.Y = MathHelper.Clamp(this.position.Y,
                            PingPong.Playfield.Y + width / 2 + 46,
                            PingPong.Playfield.Y + PingPong.Playfield.Height - width / 2 - 38);
                        this.bounds.Y = (int)this.position.Y - this.bounds.Height / 2;
                        break;
                    case SliderType.Right:
                        Tools.PredictMove(ref this.hottestball, ref this.position, ref this.hvariance, ref this.cspeed, false);
                        this.position.Y = MathHelper.Clamp(this.position.Y,
                            PingPong.Playfield.Y + width / 2 + 46,
                            PingPong.Playfield.Y + PingPong.Playfield.Height - width / 2 - 38);
                        this.bounds.Y = (int)this.position.Y - this.bounds.Height / 2;
                        break;
                }
            } 
            #endregion
            #region Human
            // Human movement applies only during play. The left stick wins over the right, and
            // deflections of 0.05 or less are ignored. Each update moves stick × (hspeed +
            // FastestSpeedRatio × 0.5); with hspeed 2.5, ratio 1 and the stick at 0.8, that is 0.8
            // × 3.0 = 2.4 units. The margins here are 47 and 37, one unit narrower on the near
            // side than the computer's.
            if (PingPong.GameState == GameState.Playing && !this.computer)
            {
                switch (this.type)
                {
                    case SliderType.Top:
                        if (Math.Abs(GamePad.GetState(index).ThumbSticks.Left.X) > 0.05f)
                            this.position.X += (GamePad.GetState(index).ThumbSticks.Left.X) * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        else if (Math.Abs(GamePad.GetState(index).ThumbSticks.Right.X) > 0.05f)
                            this.position.X += (GamePad.GetState(index).ThumbSticks.Right.X) * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        this.position.X = MathHelper.Clamp(this.position.X,
                            PingPong.Playfield.X + width / 2 + 47,
                            PingPong.Playfield.X + PingPong.Playfield.Width - width / 2 - 37);
                        this.bounds.X = (int)this.position.X - this.bounds.Width / 2;
                        break;
                    case SliderType.Bottom:
                        if (Math.Abs(GamePad.GetState(index).ThumbSticks.Left.X) > 0.05f)
                            this.position.X += (GamePad.GetState(index).ThumbSticks.Left.X) * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        else if (Math.Abs(GamePad.GetState(index).ThumbSticks.Right.X) > 0.05f)
                            this.position.X += (GamePad.GetState(index).ThumbSticks.Right.X) * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        this.position.X = MathHelper.Clamp(this.position.X,
                            PingPong.Playfield.X + width / 2 + 47,
                            PingPong.Playfield.X + PingPong.Playfield.Width - width / 2 - 37);
                        this.bounds.X = (int)this.position.X - this.bounds.Width / 2;
                        break;
                    case SliderType.Left:
                        // Vertical paddles subtract the stick's Y because pushing the stick up
                        // gives a positive value while screen Y grows downward.
                        if (Math.Abs(GamePad.GetState(index).ThumbSticks.Left.Y) > 0.05f)
                            this.position.Y -= GamePad.GetState(index).ThumbSticks.Left.Y * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        else if (Math.Abs(GamePad.GetState(index).ThumbSticks.Right.Y) > 0.05f)
                            this.position.Y -= GamePad.GetState(index).ThumbSticks.Right.Y * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        this.position.Y = MathHelper.Clamp(this.position.Y,
                            PingPong.Playfield.Y + width / 2 + 47,
                            PingPong.Playfield.Y + PingPong.Playfield.Height - width / 2 - 37);
                        this.bounds.Y = (int)this.position.Y - this.bounds.Height / 2;
                        break;
                    case SliderType.Right:
                        if (Math.Abs(GamePad.GetState(index).ThumbSticks.Left.Y) > 0.05f)
                            this.position.Y -= GamePad.GetState(index).ThumbSticks.Left.Y * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        else if (Math.Abs(GamePad.GetState(index).ThumbSticks.Right.Y) > 0.05f)
                            this.position.Y -= GamePad.GetState(index).ThumbSticks.Right.Y * (this.hspeed + Ball.FastestSpeedRatio * 0.5f);
                        this.position.Y = MathHelper.Clamp(this.position.Y,
                            PingPong.Playfield.Y + width / 2 + 47,
                            PingPong.Playfield.Y + PingPong.Playfield.Height - width / 2 - 37);
                        this.bounds.Y = (int)this.position.Y - this.bounds.Height / 2;
                        break;
                }
            }
            #endregion
            #region Power and Break
            // Holding a trigger drains its charge at a difficulty-scaled rate times pressure, and
            // the right trigger takes precedence. At Hard with full pressure the drain is 0.025
            // per update, so a full 15 lasts 600 updates. The positive-charge check comes before
            // the subtraction, so the final step can leave a value slightly below zero. Either
            // branch marks the paddle as preparing, which drives the colour alternation.
            if (!this.computer)
            {
                if (PingPong.Powerballs && GamePad.GetState(index).Triggers.Right > 0.05f && this.ppower > 0)
                {
                    switch (PingPong.Difficulty)
                    {
                        case Level.Easy:
                            this.ppower -= 0.015f *
                                GamePad.GetState(index).Triggers.Right;
                            break;
                        case Level.Medium:
                            this.ppower -= 0.02f *
                                GamePad.GetState(index).Triggers.Right;
                            break;
                        case Level.Hard:
                            this.ppower -= 0.025f *
                                GamePad.GetState(index).Triggers.Right;
                            break;
                        case Level.Impossible:
                            this.ppower -= 0.04f *
                                GamePad.GetState(index).Triggers.Right;
                            break;
                    }
                    this.Loading(GamePad.GetState(index).Triggers.Right);
                    this.ispreparing = true;
                }
                else if (PingPong.Breakballs && GamePad.GetState(index).Triggers.Left > 0.05f && this.pbreak > 0)
                {
                    switch (PingPong.Difficulty)
                    {
                        case Level.Easy:
                            this.pbreak -= 0.015f *
                               GamePad.GetState(index).Triggers.Left;
                            break;
                        case Level.Medium:
                            this.pbreak -= 0.02f *
                               GamePad.GetState(index).Triggers.Left;
                            break;
                        case Level.Hard:
                            this.pbreak -= 0.025f *
                               GamePad.GetState(index).Triggers.Left;
                            break;
                        case Level.Impossible:
                            this.pbreak -= 0.04f *
                               GamePad.GetState(index).Triggers.Left;
                            break;
                    }
                    this.Loading(GamePad.GetState(index).Triggers.Left);
                    this.ispreparing = true;
                }
                else
                {
                    this.ispreparing = false;
                }
            }
            #endregion
            #region Balls Interaction
            // Overlap uses an inclusive axis-aligned test between the ball's and paddle's bounds,
            // so merely touching edges already counts as contact.
            foreach (Ball ball in PingPong.Balls)
            {
                if (ball != null && ball.Enabled && !ball.IsOut &&
                    ball.Bounds.X <= this.bounds.X + this.bounds.Width &&
                    ball.Bounds.Y <= this.bounds.Y + this.bounds.Height &&
                    ball.Bounds.X + ball.Bounds.Width >= this.bounds.X &&
                    ball.Bounds.Y + ball.Bounds.Height >= this.bounds.Y)
                {
                    if (ball.Enabled)
                    {
                        if (this.computer)
                        {
                            // The break effect rolls over twice the range, so it fires less often
                            // than power. Each effect costs a random amount from
                            // Tools.RandomBetween(3, 6), reduced to whatever charge remains so the
                            // charge stops at zero.
                            if (PingPong.Powerballs && Tools.RandomBetween(0, ipower) == 0 && this.ppower > 0)
                            {
                                ball.Powerball(this, intensity);
                                int dpower = Tools.RandomBetween(3, 6);
                                if (this.ppower >= dpower)
                                {
                                    this.ppower -= dpower;
                                }
                                else
                                {
                                    this.ppower -= this.ppower;
                                }
                            }
                            if (PingPong.Breakballs && Tools.RandomBetween(0, ipower * 2) == 0 && this.pbreak > 0)
                            {
                                ball.Breakball(this, intensity);
                                int dbreak = Tools.RandomBetween(3, 6);
                                if (this.pbreak >= dbreak)
                                {
                                    this.pbreak -= dbreak;
                                }
                                else
                                {
                                    this.pbreak -= this.pbreak;
                                }
                            }
                        }
                        else
                        {
                            // A human triggers an effect only while holding the trigger during
                            // contact and with at least one full unit of charge; trigger pressure
                            // becomes the effect's intensity.
                            if (PingPong.Powerballs 
                                && GamePad.GetState(index).Triggers.Right > 0.05f &&
                                 this.ppower >= 1)
                            {
                                ball.Powerball(this, GamePad.GetState(index).Triggers.Right);
                            }
                            if (PingPong.Breakballs 
                                && GamePad.GetState(index).Triggers.Left > 0.05f &&
                                 this.pbreak >= 1)
                            {
                                ball.Breakball(this, GamePad.GetState(index).Triggers.Left);
                            }
                        }
                    }
                    // On a successful reflection the computer picks a fresh aim offset. A human
                    // gets a 175 ms rumble of 0.65 + 0.35 × SpeedRatio, for example 1.0 at
                    // SpeedRatio 1. Both then regain one unit of each charge.
                    if (ball.ReflectSlider(this))
                    {
                        if (this.computer)
                        {
                            this.SetVariance();
                        }
                        else
                        {
                            this.SetVibration(0.65f + ball.SpeedRatio * 0.35f, 175);
                        }
                        ReloadPower();
                    }
                }
            }
            // Records the paddle centre into the trail on every eleventh Gametime tick, which
            // spaces the trail images apart.
            if (PingPong.Gametime % 11 == 0)
                Tools.InsertArray(ref ppositions, ref position);

            // Without braces the else pairs with the inner if, so a human paddle's motors are
            // switched off whenever play is not running or no vibration is pending. Duration
            // counts down in real milliseconds and the motors stop once it runs out.
            if (!this.computer)
                if (PingPong.GameState == GameState.Playing && this.vibrate)
                {
                    if (this.duration > 0)
                    {
                        this.duration -= time.ElapsedGameTime.Milliseconds;
                        GamePad.SetVibration(index, this.magnitude, this.magnitude);
                    }
                    else
                    {
                        GamePad.SetVibration(index, 0, 0);
                        this.vibrate = false;
                    }
                }
                else
                {
                    GamePad.SetVibration(index, 0, 0);
                }
            #endregion

            #region Blinking
            // The join prompt flips visibility each time more than 360 Gametime ticks have passed.
            if (PingPong.Gametime - this.tshowjoin > 360)
            {
                this.showjoin = !this.showjoin;
                this.tshowjoin = PingPong.Gametime;
            }
            // While charging, the paddle colour swaps between color1 and color2 every 90-odd
            // ticks; a colour matching neither restarts at color1.
            if (this.ispreparing)
            {
                if (PingPong.Gametime - this.tprepareball > 90)
                {
                    if (this.ccolor == this.color1)
                    {
                        this.ccolor = this.color2;
                    }
                    else if (this.ccolor == this.color2)
                    {
                        this.ccolor = this.color1;
                    }
                    else
                    {
                        this.ccolor = this.color1;
                    }
                    this.tprepareball = PingPong.Gametime;
                }
            }
            else
            {
                this.ccolor = this.color1;
            }
            #endregion
            #region Flash
            // Flash runs six visibility toggles, one each time more than 120 ticks pass: three
            // hide/show cycles ending visible, with a full-strength rumble on each reappearance.
            // The tick after the sixth toggle clears the flag and count and forces the paddle
            // visible.
            if (PingPong.Gametime - this.tshowflash > 120)
            {
                if (this.flashslider && this.flashcount < 6)
                {
                    this.flashcount++;
                    this.drawslider = !this.drawslider;
                    if (this.drawslider)
                        this.SetVibration(1, 175);
                }
                else
                {
                    this.flashslider = false;
                    this.flashcount = 0;
                    this.drawslider = true;
                }
                this.tshowflash = PingPong.Gametime;
            } 
            #endregion

            base.Update(time);
        }
        #region Set metods
        /// <summary>
        /// Ignored while Menu.Locked is set or when a human already controls this side; otherwise
        /// it binds the gamepad and plays the join sound.
        /// </summary>
        public void SetHuman(PlayerIndex pindex)
        {
            if (!Menu.Locked)
                if (this.computer)
                {
                    this.index = pindex;
                    this.computer = false;
                    Soundbox.Play("join", 1f, 0, 0);
                }
        }

        /// <summary>
        /// Stops any pending rumble on the released gamepad immediately, since Update only drives
        /// vibration for human paddles.
        /// </summary>
        public void SetComputer()
        {
            if (!this.computer)
            {
                this.vibrate = false;
                GamePad.SetVibration(index, 0, 0);
                this.computer = true;
            }
        }

        /// <summary>
        /// Adds one unit to each charge up to the cap of 15. Values of 14 or more snap to exactly
        /// 15: 13.4 becomes 14.4, while 14.2 becomes 15.
        /// </summary>
        public void ReloadPower()
        {
            if (this.ppower < 14)
            {
                this.ppower++;
            }
            else
            {
                this.ppower = 15;
            }
            if (this.pbreak < 14)
            {
                this.pbreak++;
            }
            else
            {
                this.pbreak = 15;
            }
        }

        public void Flash()
        {
            this.flashslider = true;
        }

        /// <summary>
        /// Returns false once points equal PingPong.Goal and true otherwise. Points never pass the
        /// goal, and calls made at the goal return false without playing the sound.
        /// </summary>
        public bool AddPoint()
        {
            if (this.points < PingPong.Goal)
            {
                this.points++;
                Soundbox.Play("beep", 1, 0, 0);
            }
            if (this.points == PingPong.Goal)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Clears score and refills both charges. Nulling the distance tables makes GetHottestBall
        /// rebuild them for the current ball set. SetLength then re-centres the paddle and resizes
        /// it.
        /// </summary>
        public void Reset()
        {
            this.points = 0;
            this.ppower = 15;
            this.pbreak = 15;
            this.cballdistances = null;
            this.pballdistances = null;
            this.dballdistances = null;
            SetLength(PingPong.Length);
        }

        /// <summary>
        /// Gives charging feedback at most once every 9 Gametime ticks, so holding a trigger does
        /// not restart the sound every update. It passes power × 0.75 to Soundbox.Play and rumbles
        /// at 0.35 + 0.25 × power for 50 ms.
        /// </summary>
        public void Loading(float power)
        {
            if (this.Enabled && !this.computer && PingPong.Gametime - this.tpreparing >= 9)
            {
                Soundbox.Play("loading", 1, power * 0.75f, 0);
                this.tpreparing = PingPong.Gametime;
                this.SetVibration(0.35f + power * 0.25f, 50);
            }
        }

        /// <summary>
        /// Each axis of the offset is drawn between 0 and a ceiling that rises with difficulty,
        /// from 130 on Easy to 145 on Impossible. Unlisted levels use 140.
        /// </summary>
        private void SetVariance()
        {
            switch (PingPong.Difficulty)
            {
                case Level.Easy:
                    this.hvariance = new Vector2(
                        Tools.RandomBetween(0f, 130f),
                        Tools.RandomBetween(0f, 130f));
                    break;
                case Level.Medium:
                    this.hvariance = new Vector2(
                        Tools.RandomBetween(0f, 135f),
                        Tools.RandomBetween(0f, 135f));
                    break;
                case Level.Hard:
                    this.hvariance = new Vector2(
                        Tools.RandomBetween(0f, 140f),
                        Tools.RandomBetween(0f, 140f));
                    break;
                case Level.Impossible:
                    this.hvariance = new Vector2(
                        Tools.RandomBetween(0f, 145f),
                        Tools.RandomBetween(0f, 145f));
                    break;
                default:
                    this.hvariance = new Vector2(
                       Tools.RandomBetween(0f, 140f),
                       Tools.RandomBetween(0f, 140f));
                    break;
            }
        }

        /// <summary>
        /// Does nothing when PingPong.Vibration is off. Otherwise it replaces any pending rumble
        /// rather than adding to it.
        /// </summary>
        private void SetVibration(float magnitude, int duration)
        {
            if (PingPong.Vibration)
            {
                this.duration = duration;
                this.magnitude = magnitude;
                this.vibrate = true;
            }
        }
        #endregion
        #region Get Methods
        /// <summary>
        /// The first call sizes the tables to PingPong.Balls.Length, records starting distances by
        /// ball.ID, and returns null. Later calls refresh current distances and the
        /// previous-minus-current differences, then copy current into previous. The returned ball
        /// is the nearest enabled, in-play ball by straight-line distance; strict less-than keeps
        /// the earlier ball on a tie, and null comes back when no ball is live.
        /// </summary>
        private Ball GetHottestBall()
        {
            Ball hottestball = null;
            if (this.pballdistances == null)
            {
                this.cballdistances = new float[PingPong.Balls.Length];
                this.pballdistances = new float[PingPong.Balls.Length];
                this.dballdistances = new float[PingPong.Balls.Length];
                foreach (Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled && !ball.IsOut)
                        this.pballdistances[ball.ID] = Tools.Distance2D(this.position, ball.Position);
                }
            }
            else
            {
                foreach (Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled && !ball.IsOut)
                        this.cballdistances[ball.ID] = Tools.Distance2D(this.position, ball.Position);
                }

                foreach (Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled && !ball.IsOut)
                        this.dballdistances[ball.ID] = this.pballdistances[ball.ID] - this.cballdistances[ball.ID];
                }

                bool started = false;
                float disthot = float.MinValue;
                foreach (Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled && !ball.IsOut)
                    {
                        if (!started)
                        {
                            disthot = this.dballdistances[ball.ID];
                            started = true;
                        }
                        else
                        {
                            if (disthot <= this.dballdistances[ball.ID])
                            {
                                disthot = this.dballdistances[ball.ID];
                            }
                        }
                    }
                }

                Tools.CopyFloatArray(ref this.cballdistances, ref this.pballdistances);
                foreach (Ball ball in PingPong.Balls)
                {
                    if (ball.Enabled && !ball.IsOut)
                    {
                        if (hottestball == null)
                        {
                            hottestball = ball;
                        }
                        else
                        {
                            if (Tools.Distance2D(this.position, ball.Position) <
                               Tools.Distance2D(this.position, hottestball.Position))
                            {
                                hottestball = ball;
                            }
                        }
                    }
                }
                return hottestball;
            }
            return null;
        }
        /// <summary>
        /// Converts a stored centre into a top-left corner, swapping width and height for vertical
        /// sides exactly as Setup does. The int casts snap the result to whole units.
        /// </summary>
        private Vector2 GetBounds(ref Vector2 cposition)
        {
            switch (this.type)
            {
                case SliderType.Top:
                    return new Vector2((int)(cposition.X - width / 2), (int)(cposition.Y - height / 2));
                case SliderType.Bottom:
                    return new Vector2((int)(cposition.X - width / 2), (int)(cposition.Y - height / 2));
                case SliderType.Left:
                    return new Vector2((int)(cposition.X - height / 2), (int)(cposition.Y - width / 2));
                case SliderType.Right:
                    return new Vector2((int)(cposition.X - height / 2), (int)(cposition.Y - width / 2));
                default:
                    return new Vector2((int)(cposition.X - width / 2), (int)(cposition.Y - height / 2));
            }
        }

        /// <summary>
        /// Scales every channel, alpha included, to a tenth; for example color1 (255, 255, 0, 255)
        /// becomes (25, 25, 0, 25), a faint trail image.
        /// </summary>
        private Color GetColor(ref Color ccolor)
        {
            Color tcolor = Color.White;
            tcolor.R = (byte)(ccolor.R * 0.1f);
            tcolor.G = (byte)(ccolor.G * 0.1f);
            tcolor.B = (byte)(ccolor.B * 0.1f);
            tcolor.A = (byte)(ccolor.A * 0.1f);
            return tcolor;
        } 
        #endregion
        
        #region Properties
        public SliderType Type { get { return type; } }
        public int Lives { get { return this.points; } }
        public float Speed { get { return speed; } set { speed = value; } }
        public bool IsComputer { get { return computer; } }
        /// <summary>
        /// Always holds a value, because the field is a non-nullable PlayerIndex; before SetHuman
        /// it is the enum's default.
        /// </summary>
        public PlayerIndex? Index { get { return this.index; } }
        /// <summary>
        /// Longer settings give a wider but slower human paddle: Easy is 250 wide at rate 2,
        /// Impossible 125 wide at rate 3. Because Setup re-centres the paddle, calling this
        /// mid-game snaps it back to the middle of its side. A new aim offset is also drawn.
        /// </summary>
        public void SetLength(Level level)
        {
            this.length = level;
            switch (level)
            {
                case Level.Easy:
                    this.hspeed = 2f;
                    Setup(250, 15);
                    break;
                case Level.Medium:
                    this.hspeed = 2.25f;
                    Setup(200, 15);
                    break;
                case Level.Hard:
                    this.hspeed = 2.5f;
                    Setup(150, 15);
                    break;
                case Level.Impossible:
                    this.hspeed = 3f;
                    Setup(125, 15);
                    break;
                default:
                    this.hspeed = 2.25f;
                    Setup(200, 15);
                    break;
            }
            SetVariance();
        }
        /// <summary>
        /// Sets the computer's tracking speed, effect chance and effect strength; for example Hard
        /// gives speed 1.25, a 1-in-ipower roll with ipower 8, and intensity 0.7. Impossible's
        /// speed of 15 is far above the others. Unlisted levels fall back to the Medium values.
        /// </summary>
        public void SetDifficulty(Level level)
        {
            switch (level)
            {
                case Level.Easy:
                    this.speed = 0.5f;
                    this.ipower = 15;
                    this.intensity = 0.35f;
                    break;
                case Level.Medium:
                    this.speed = 0.75f;
                    this.ipower = 12;
                    this.intensity = 0.45f;
                    break;
                case Level.Hard:
                    this.speed = 1.25f;
                    this.ipower = 8;
                    this.intensity = 0.7f;
                    break;
                case Level.Impossible:
                    this.speed = 15f;
                    this.ipower = 5;
                    this.intensity = 0.9f;
                    break;
                default:
                    this.speed = 0.75f;
                    this.ipower = 12;
                    this.intensity = 0.45f;
                    break;
            }
            this.SetVariance();
        }
        /// <summary>
        /// The setter changes only the centre; bounds are not recomputed until the next Update
        /// moves the paddle along its axis.
        /// </summary>
        public Vector2 Position { get { return position; } set { position = value; } }
        public Rectangle Bounds { get { return bounds; } }
        public float Width { get { return width; } }
        public float Height { get { return height; } }
        public Level Length { get { return length; } }
        #endregion

        #endregion
    }
    #endregion
}
