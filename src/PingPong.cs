/*
 * Hosts the four-player pong game and holds its shared state in static fields: the balls, the four
 * sliders, the edges, the extra-life pickup and the menu options. Other classes reach that state
 * through the static properties and helpers. Update advances three tick counters, turns gamepad
 * buttons into joining, starting and pausing, and resolves ball-against-ball hits. Draw renders
 * the texts, and it also runs the get-ready countdown and the serving of balls. Main must assign
 * the static game before Run, because LoadContent, SetFramerate and the Game property read it.
 * Initialize must build the arrays before Reset, Update or the Set helpers touch them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace PingPong
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class PingPong : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Number of ball slots. Initialize sizes both balls and cballs from it, so multiball play
        /// never has more than this many balls in flight.
        /// </summary>
        private const int nballs = 3;
        private SpriteBatch batch;
        private GraphicsDeviceManager graphics;
        /// <summary>
        /// Uniform scale applied to every sprite through the SpriteBatch transform in Draw. It is
        /// computed once, in the first Update after Initialize, from the display mode.
        /// </summary>
        public static Vector3 Scale;

        /// <summary>
        /// Makes sure the trial-to-full unlock in Update runs at most once.
        /// </summary>
        private static bool switched;
        /// <summary>
        /// Latches true the first time the game is seen running in trial mode, and is never
        /// cleared.
        /// </summary>
        private static bool wastrial;
        /// <summary>
        /// True from the end of Initialize until the first Update has chosen Scale, which then
        /// clears it.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// The instance Main runs. It is kept static so SetFramerate, LoadContent and the Game
        /// property can reach it, and it stays null until Main assigns it.
        /// </summary>
        private static Game game;

        private static Storage storage;
        private static GameState state;
        private static bool started;
        private static bool honoring;
        /// <summary>
        /// Winner slot from 0 to 3, set by Honor. Draw maps it to a colour and a winner text.
        /// </summary>
        private static int honorto;
        private static int goal;
        /// <summary>
        /// Counts every Update call whatever the state, and wraps to 0 after int.MaxValue. It is
        /// the clock behind Gametime and both flash timers.
        /// </summary>
        private static int ctime;
        private static int ptime; // playtime
        private static int dtime; // delaytime for multiball
        private static Point resolution;

        private static Rectangle playfield;
        private static Texture2D gfxplayfield;

        private static Live xtralive;
        private static int dxtralive; // delaytime for new xtralive
        private static int txtralive; // creation time for xtralive

        private static SpriteFont fcopy20;
        private static SpriteFont fcopy22;
        private static SpriteFont fcopy25;

        private static Level optspeed;
        private static Level optsize;
        private static Level optlength;
        private static Level optdifficulty;
        private static bool optpowerball;
        private static bool optbreakball;
        private static bool optmultiball;
        private static bool optvibration;
        private static bool optsoundfx;
        private static int optmusic;

        /// <summary>
        /// cballs is scratch space. Tools.CopyBallArray fills it from balls each playing frame for
        /// the pairwise hit test, and Update nulls its entries as the loop advances.
        /// </summary>
        private static Ball[] balls;
        private static Ball[] cballs;    // copy of balls array
        private static Slider[] sliders;
        private static Edge[] edges;

        private static PlayerIndex pindex;

        private static bool isready; // if true => flash "get ready !"
        private static int ready = -1; // counter for "get ready !"
        private int tstart1; // timer for readyflash
        private int tstart2; // timer for honorflash
        private bool tflash1 = true; // readyflash
        private bool tflash2 = true; // honorflash

        private bool istitlesafe;
        private Rectangle titlesafe;
        private Texture2D gfxtitlesafe;


        /// <summary>
        /// Stores the resolution in the static field that Draw uses for centring text, and asks for
        /// a back buffer of that size.
        /// </summary>
        public PingPong(Point presolution)
        {
            resolution = presolution;
            
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = resolution.X;
            graphics.PreferredBackBufferHeight = resolution.Y;

            // RootDirectory is set before the ContentManager is handed to Soundbox.Create, so any
            // asset loaded through it resolves against this folder.
            Content.RootDirectory = "Content";
            Soundbox.Create(Content);
        }
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Components added here are initialized, updated and drawn by the base Game calls
            // alongside this class.
            Components.Add(Menu.Create());
            Components.Add(new GamerServicesComponent(this));
            storage = new Storage();
            storage.SelectDevice();

            // A 721 by 721 square. Its centre lands at about (959, 539), the middle of the
            // 1920x1080 resolution that Main passes.
            playfield = new Rectangle(599, 179, 721, 721);

            // Only balls gets objects here. The cballs entries stay null until Tools.CopyBallArray
            // fills them in Update.
            balls = new Ball[nballs];
            cballs = new Ball[nballs];
            for (int i=0; i<balls.Length; i++)
            {
                balls[i] = new Ball();
            }

            // The slider order is fixed: 0 Top, 1 Bottom, 2 Left, 3 Right. GetSlider(SliderType)
            // and the face-button mapping in Update index by these positions.
            sliders = new Slider[4];
            sliders[0] = new Slider(SliderType.Top, true);
            sliders[1] = new Slider(SliderType.Bottom, true);
            sliders[2] = new Slider(SliderType.Left, true);
            sliders[3] = new Slider(SliderType.Right, true);

            edges = new Edge[4];
            edges[0] = new Edge(EdgeType.TopLeft);
            edges[1] = new Edge(EdgeType.TopRight);
            edges[2] = new Edge(EdgeType.BottomLeft);
            edges[3] = new Edge(EdgeType.BottomRight);

            xtralive = new Live();
            // Drawn once, with Tools.RandomBetween and these bounds.
            dxtralive = Tools.RandomBetween(10240, 30720);

            // Default winning score, which the Goal property can change.
            goal = 21;
            
            // base.Initialize initializes the components and calls LoadContent. The initialized
            // flag is raised only afterwards, so the first Update reads a ready GraphicsDevice for
            // Scale.
            base.Initialize();

            initialized = true;
        }
        /// <summary>
        /// Returns every ball and slider to its start state, clears the get-ready countdown and
        /// requires a new Start press. In multiball mode every ball is also marked used, which
        /// feeds the all-used check in Draw's serving logic. The extra-life timer restarts from the
        /// current playtime.
        /// </summary>
        public static void Reset()
        {
            // Balls
            foreach(Ball ball in balls)
            {
                ball.Reset();
            }
            // Sliders
            foreach(Slider slider in sliders)
            {
                slider.Reset();
            }
            if (Multiballs)
                Ball.SetAllUsed();
            isready = false;
            ready = -1;
            txtralive = Playtime;

            HasStarted = false;
            RemoveExtraLive();
        }
        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            batch = new SpriteBatch(GraphicsDevice);

            // The fonts are exposed through FontCopy20, FontCopy22 and FontCopy25, so other
            // classes draw with the same fonts as Draw.
            gfxplayfield = Content.Load<Texture2D>("images/playfield");

            fcopy20 = Content.Load<SpriteFont>("fonts/copy_20");
            fcopy22 = Content.Load<SpriteFont>("fonts/copy_22");
            fcopy25 = Content.Load<SpriteFont>("fonts/copy_25");

            // TitleSafe-Rect
            titlesafe = GraphicsDevice.Viewport.TitleSafeArea;
            // This reads Content through the static Game property, so it relies on Main having
            // assigned game before Run started.
            gfxtitlesafe = Game.Content.Load<Texture2D>("images/pixel");
        }
        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="time">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime time)
        {
            // Processing everytime!
            if (ctime > 100)
            {
                // After the first 100 ticks, watches the licence state. Once trial mode has been
                // seen and the game later reports as full, powerballs and breakballs are turned
                // on. Each Switch call flips its flag, so it is made only while that flag is off.
                // The switched flag stops this from repeating.
                if (Guide.IsTrialMode)
                {
                    wastrial = true;
                }
                if (wastrial && !Guide.IsTrialMode && !switched)
                {
                    if (!optpowerball)
                    {
                        SwitchPowerballs();
                    }
                    if (!optbreakball)
                    {
                        SwitchBreakballs();
                    }
                    switched = true;
                }
            }
            // Wraps to 0 after int.MaxValue rather than overflowing.
            if (ctime < int.MaxValue)
                ctime++;
            else
                ctime = 0;
            // playtime increased if PLAYING only !
            if (state == GameState.Playing)
            {
                // Play time advances only while Playing, and wraps to 0 once it reaches
                // int.MaxValue - 1. Reset and RemoveExtraLive copy it as the extra-life baseline.
                if (ptime < (int.MaxValue - 1))
                    ptime++;
                else
                    ptime = 0;
            }
            // delaytime for multiball ! increased if PLAYING only !
            if (state == GameState.Playing)
            {
                // Draw serves another multiball ball whenever this counter is a multiple of 90,
                // for example at 90, 180 and 270. It sets the counter back to 0 when a new
                // multiball round begins.
                if (dtime < (int.MaxValue - 1))
                    dtime++;
                else
                    dtime = 0;
            }

            // Controller?
            if (state == GameState.Playing)
            {
                // Each button branch below returns from Update after acting. So at most one join,
                // start or pause happens per frame, and on those frames both the ball hit test and
                // base.Update are skipped. START yields an index only before the round has
                // started, and only a pad that already controls a slider can start it.
                PlayerIndex? index;
                START(out index);
                if (index.HasValue && IsIndexInvolved(index.Value) && !HasStarted)
                {
                    HasStarted = true;
                    return;
                }
                // While humans are playing, only a pad that controls a slider opens the pause
                // menu. When every slider is computer-driven, Back on any pad opens it.
                BACK(out index);
                if (index.HasValue)
                {
                    if (IsAnyIndexInvolved())
                    {
                        if (IsIndexInvolved(index.Value))
                        {
                            Menu.ShowGameMenu();
                            return;
                        }
                    }
                    else
                    {
                        // No active players, assume all players are watching
                        Menu.ShowGameMenu();
                        return;
                    }
                }
                // The face buttons claim a free computer slider: A takes Bottom (1), B takes Right
                // (3), Y takes Top (0) and X takes Left (2). IsIndexAvailable stops a pad that
                // already controls a slider from taking a second one. The helpers poll pads One to
                // Four and stop at the first press, so if two pads press the same button in one
                // frame, only the lower-numbered pad is seen.
                A(out index);
                if (index.HasValue && IsIndexAvailable(index.Value) && sliders[1].IsComputer)
                {
                    sliders[1].SetHuman(index.Value);
                    return;
                }
                B(out index);
                if (index.HasValue && IsIndexAvailable(index.Value) && sliders[3].IsComputer)
                {
                    sliders[3].SetHuman(index.Value);
                    return;
                }
                Y(out index);
                if (index.HasValue && IsIndexAvailable(index.Value) && sliders[0].IsComputer)
                {
                    sliders[0].SetHuman(index.Value);
                    return;
                }
                X(out index);
                if (index.HasValue && IsIndexAvailable(index.Value) && sliders[2].IsComputer)
                {
                    sliders[2].SetHuman(index.Value);
                    return;
                }

                // Ball-collisions
                if (Tools.CopyBallArray(ref balls, ref cballs))
                {
                    for (int i=0; i<balls.Length; i++)
                    {
                        for (int i2=0; i2<cballs.Length; i2++)
                        {
                            if (balls[i] != cballs[i2] && balls[i] != null && cballs[i2] != null && balls[i].Enabled && cballs[i2].Enabled)
                            {
                                if (Tools.Distance2D(balls[i].Position, cballs[i2].Position) <= Ball.Diameter)
                                {
                                    // Ball collided, has to handle reflecting etc
                                    balls[i].ReflectBall(cballs[i2]);
                                }
                            }
                        }
                        // Once ball i has been tested against every copy, its own copy is removed,
                        // so later balls skip it. Each colliding pair is therefore handled once,
                        // by ReflectBall on the lower index with the copy of the higher one as
                        // argument.
                        cballs[i] = null;
                    }
                }
            }

            // Flash?
            if (Gametime - tstart1 > 270)
            {
                tflash1 = !tflash1;
                tstart1 = Gametime;
                if (isready)
                    ready++;
            }
            // (512 - 452) / 2 evaluates to 30, so the winner text flips every 31 ticks, far faster
            // than the ready flash.
            if (Gametime - tstart2 > ((512 - 452) / 2))
            {
                tflash2 = !tflash2;
                tstart2 = Gametime;
            }
            // Outside a countdown the counter is pinned at -1, so every countdown starts from the
            // same point.
            if (!isready)
                ready = -1;

            // If the system Guide overlay opens while humans are playing, the pause menu is
            // brought up.
            if (state == GameState.Playing && IsAnyIndexInvolved() && Guide.IsVisible)
            {
                Menu.ShowGameMenu();
            }

            // fullscreen aspectratio fix
            if (initialized)
            {
                // A 640x480 display mode scales the layout by two thirds, so 1920x1080 becomes
                // about 1280x720. Any other mode draws at scale 1.
                if (GraphicsDevice.DisplayMode.Width == 640 && GraphicsDevice.DisplayMode.Height == 480)
                {
                    Scale = new Vector3(0.66666f, 0.66666f, 1);
                }
                else
                {
                    Scale = Vector3.One;
                }
                initialized = false;
            }

            // Updates the game components. The early returns above skip this, so components get no
            // update on those frames.
            base.Update(time);
        }
        /// <summary>
        /// Polls pads One to Four in order and reports the first one holding A, or null. The bool
        /// result always equals index.HasValue, and Update reads only index. B, X, Y and BACK below
        /// work the same way for their buttons.
        /// </summary>
        private static bool A(out PlayerIndex? index)
        {
            var Player1 = GamePad.GetState(PlayerIndex.One);
            if (Player1.Buttons.A == ButtonState.Pressed)
            {
                index = PlayerIndex.One;
                return true;
            }
            var Player2 = GamePad.GetState(PlayerIndex.Two);
            if (Player2.Buttons.A == ButtonState.Pressed)
            {
                index = PlayerIndex.Two;
                return true;
            }
            var Player3 = GamePad.GetState(PlayerIndex.Three);
            if (Player3.Buttons.A == ButtonState.Pressed)
            {
                index = PlayerIndex.Three;
                return true;
            }
            var Player4 = GamePad.GetState(PlayerIndex.Four);
            if (Player4.Buttons.A == ButtonState.Pressed)
            {
                index = PlayerIndex.Four;
                return true;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// Same scan as A, for the B button.
        /// </summary>
        private static bool B(out PlayerIndex? index)
        {
            var Player1 = GamePad.GetState(PlayerIndex.One);
            if (Player1.Buttons.B == ButtonState.Pressed)
            {
                index = PlayerIndex.One;
                return true;
            }
            var Player2 = GamePad.GetState(PlayerIndex.Two);
            if (Player2.Buttons.B == ButtonState.Pressed)
            {
                index = PlayerIndex.Two;
                return true;
            }
            var Player3 = GamePad.GetState(PlayerIndex.Three);
            if (Player3.Buttons.B == ButtonState.Pressed)
            {
                index = PlayerIndex.Three;
                return true;
            }
            var Player4 = GamePad.GetState(PlayerIndex.Four);
            if (Player4.Buttons.B == ButtonState.Pressed)
            {
                index = PlayerIndex.Four;
                return true;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// Same scan as A, for the X button.
        /// </summary>
        private static bool X(out PlayerIndex? index)
        {
            var Player1 = GamePad.GetState(PlayerIndex.One);
            if (Player1.Buttons.X == ButtonState.Pressed)
            {
                index = PlayerIndex.One;
                return true;
            }
            var Player2 = GamePad.GetState(PlayerIndex.Two);
            if (Player2.Buttons.X == ButtonState.Pressed)
            {
                index = PlayerIndex.Two;
                return true;
            }
            var Player3 = GamePad.GetState(PlayerIndex.Three);
            if (Player3.Buttons.X == ButtonState.Pressed)
            {
                index = PlayerIndex.Three;
                return true;
            }
            var Player4 = GamePad.GetState(PlayerIndex.Four);
            if (Player4.Buttons.X == ButtonState.Pressed)
            {
                index = PlayerIndex.Four;
                return true;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// Same scan as A, for the Y button.
        /// </summary>
        private static bool Y(out PlayerIndex? index)
        {
            var Player1 = GamePad.GetState(PlayerIndex.One);
            if (Player1.Buttons.Y == ButtonState.Pressed)
            {
                index = PlayerIndex.One;
                return true;
            }
            var Player2 = GamePad.GetState(PlayerIndex.Two);
            if (Player2.Buttons.Y == ButtonState.Pressed)
            {
                index = PlayerIndex.Two;
                return true;
            }
            var Player3 = GamePad.GetState(PlayerIndex.Three);
            if (Player3.Buttons.Y == ButtonState.Pressed)
            {
                index = PlayerIndex.Three;
                return true;
            }
            var Player4 = GamePad.GetState(PlayerIndex.Four);
            if (Player4.Buttons.Y == ButtonState.Pressed)
            {
                index = PlayerIndex.Four;
                return true;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// Once HasStarted is true this reports no press at all, so Start cannot restart a round in
        /// progress.
        /// </summary>
        private static bool START(out PlayerIndex? index)
        {
            if (!HasStarted)
            {
                var Player1 = GamePad.GetState(PlayerIndex.One);
                if (Player1.Buttons.Start == ButtonState.Pressed)
                {
                    index = PlayerIndex.One;
                    return true;
                }
                var Player2 = GamePad.GetState(PlayerIndex.Two);
                if (Player2.Buttons.Start == ButtonState.Pressed)
                {
                    index = PlayerIndex.Two;
                    return true;
                }
                var Player3 = GamePad.GetState(PlayerIndex.Three);
                if (Player3.Buttons.Start == ButtonState.Pressed)
                {
                    index = PlayerIndex.Three;
                    return true;
                }
                var Player4 = GamePad.GetState(PlayerIndex.Four);
                if (Player4.Buttons.Start == ButtonState.Pressed)
                {
                    index = PlayerIndex.Four;
                    return true;
                }
                index = null;
                return false;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// Same scan as A, for the Back button. Unlike START, it stays active for the whole round.
        /// </summary>
        private static bool BACK(out PlayerIndex? index)
        {
            var Player1 = GamePad.GetState(PlayerIndex.One);
            if (Player1.Buttons.Back == ButtonState.Pressed)
            {
                index = PlayerIndex.One;
                return true;
            }
            var Player2 = GamePad.GetState(PlayerIndex.Two);
            if (Player2.Buttons.Back == ButtonState.Pressed)
            {
                index = PlayerIndex.Two;
                return true;
            }
            var Player3 = GamePad.GetState(PlayerIndex.Three);
            if (Player3.Buttons.Back == ButtonState.Pressed)
            {
                index = PlayerIndex.Three;
                return true;
            }
            var Player4 = GamePad.GetState(PlayerIndex.Four);
            if (Player4.Buttons.Back == ButtonState.Pressed)
            {
                index = PlayerIndex.Four;
                return true;
            }
            index = null;
            return false;
        }
        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="time">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime time)
        {
            // Clear screen
            GraphicsDevice.Clear(Color.Black);

            // Begin
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, null, Matrix.CreateScale(Scale));

            // Highres playfield!
            batch.Draw(gfxplayfield, Vector2.Zero, Color.White);

            // Headline font
            batch.DrawString(FontCopy25, "4 P   P I N G - P O N G", new Vector2(213, 120), Color.White);

            // All positions here are in the 1920x1080 layout, and the Scale matrix passed to Begin
            // shrinks them on a 640x480 display. The pause hint appears only during play.
            if (state == GameState.Playing)
            {
                batch.DrawString(FontCopy20, "P R E S S   B A C K", new Vector2(1488, 835), Color.LightGray);
                batch.DrawString(FontCopy20, "F O R   P A U S E   M E N U", new Vector2(1449, 870), Color.LightGray);
            }

            // These two labels are drawn in every state.
            batch.DrawString(FontCopy22, "P O W E R B A L L S", new Vector2(233, 250), Color.White);
            batch.DrawString(FontCopy22, "B R E A K B A L L S", new Vector2(236, 550), Color.White);

            if (state == GameState.Playing)
            {
                // With no human slider, SELECT SLIDER blinks. With humans joined but no Start
                // pressed, PRESS START blinks. Both are centred by subtracting half the measured
                // width from resolution.X / 2, which is 960 at 1920 wide.
                if (!IsAnyIndexInvolved() && !HasStarted)
                {
                    if (tflash1)
                    {
                        batch.DrawString(FontCopy22, "S E L E C T   S L I D E R", new Vector2(resolution.X / 2 - FontCopy22.MeasureString("S E L E C T   S L I D E R").X * 0.5f, resolution.Y / 2), Color.White);
                    }
                }
                else if (!HasStarted)
                {
                    if (tflash1)
                    {
                        batch.DrawString(FontCopy22, "P R E S S   S T A R T", new Vector2(resolution.X / 2 - FontCopy22.MeasureString("P R E S S   S T A R T").X * 0.5f, resolution.Y / 2), Color.White);
                    }
                }
                // The test is false at -1, because -1 % 2 is -1 in C#. The text therefore shows
                // only at counts 0 and 2 and is hidden at 1 and 3.
                if (isready && ready < 3 && ready % 2 == 0)
                {
                    batch.DrawString(FontCopy22, "G E T   R E A D Y   !", new Vector2(resolution.X / 2 - FontCopy22.MeasureString("G E T   R E A D Y   !").X * 0.5f, resolution.Y / 2), Color.White);
                }
            }

            // Serving is driven from Draw, once per Draw call, using the ready count that Update
            // advances.
            if (state == GameState.Playing && HasStarted)
            {
                // Serve balls
                if (Multiballs)
                {
                    // When every ball has been used and none is in play, the round of balls is
                    // over. The countdown runs first, and then the used flags are cleared and the
                    // first new ball is served.
                    if (Ball.AreAllUsed && Ball.AreAllDisabled)
                    {
                        if (ready < 4)
                        {
                            isready = true;
                            // The extra-life pickup is withdrawn while the countdown runs.
                            RemoveExtraLive();
                        }
                        else
                        {
                            // for the sake of symmetry
                            Ball.SetAllUnused();
                            StartMultiBall();
                            // Restarts the 90-tick spacing for the rest of the balls in this
                            // round.
                            dtime = 0;
                            isready = false;
                        }
                    }
                    else if (Ball.IsAnyUsed && dtime % 90 == 0) // delaytime
                    {
                        // Between rounds, each multiple of 90 on dtime tries to bring in one more
                        // unused ball. StartMultiBall may decline if the spot is occupied.
                        StartMultiBall();
                    }
                }
                else
                {
                    // Single-ball mode looks only at balls[0]. When it is out of play, the same
                    // countdown runs before StartSingleBall serves it again.
                    if (!balls[0].Enabled)
                    {
                        if (ready < 4)
                        {
                            isready = true;
                            RemoveExtraLive();
                        }
                        else
                        {
                            StartSingleBall();
                            isready = false;
                        }
                    }
                }
            }

            // Honoring winners
            if (state != GameState.Playing && honoring)
            {
                string winner = "";
                Color color = Color.White;
                // honorto values 0 to 3 match the Bottom, Right, Top and Left sliders as chosen in
                // Honor.
                switch (honorto)
                {
                    case 0:
                        winner = "P L A Y E R   G R E E N   W O N   !";
                        color = new Color(0, 215, 0);
                        break;
                    case 1:
                        winner = "P L A Y E R   R E D   W O N   !";
                        color = new Color(255, 70, 0);
                        break;
                    case 2:
                        winner = "P L A Y E R   Y E L L O W   W O N   !";
                        color = new Color(255, 255, 0);
                        break;
                    case 3:
                        winner = "P L A Y E R   B L U E   W O N   !";
                        color = new Color(47, 124, 255);
                        break;
                    default:
                        break;
                }
                // The text is drawn centred horizontally, at 30% of the screen height, blinking
                // with tflash2. It shows only when Honoring is true and the state is not Playing.
                if (tflash2)
                {
                    batch.DrawString(FontCopy25, winner, new Vector2(resolution.X/2 - FontCopy25.MeasureString(winner).X * 0.5f, resolution.Y * 0.3f), color);
                }
            }

            // End
            batch.End();

            // The components draw after this batch has ended, so their output follows everything
            // above.
            base.Draw(time);
        }
        /// <summary>
        /// Records which side won, plays that side's winner sound and opens the ended menu. It does
        /// not set Honoring, and Draw shows the winner text only once Honoring is true.
        /// </summary>
        public static void Honor(Slider slider)
        {
            switch (slider.Type)
            {
                case SliderType.Bottom:
                    honorto = 0;
                    Soundbox.Play("winner_green", 1f, 0f, 0f);
                    break;
                case SliderType.Right:
                    honorto = 1;
                    Soundbox.Play("winner_red", 1f, 0f, 0f);
                    break;
                case SliderType.Top:
                    honorto = 2;
                    Soundbox.Play("winner_yellow", 1f, 0f, 0f);
                    break;
                case SliderType.Left:
                    honorto = 3;
                    Soundbox.Play("winner_blue", 1f, 0f, 0f);
                    break;
            }
            Menu.ShowEndedMenu();
        }
        // Returns true if index is not used yet
        public static bool IsIndexAvailable(PlayerIndex index)
        {
            // Only human sliders are checked. A computer slider is skipped whatever its Index
            // holds, which makes this the exact opposite of IsIndexInvolved.
            foreach (Slider slider in sliders)
            {
                if (!slider.IsComputer)
                {
                    if (slider.Index == index)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        // Returns true if one slider uses index
        public static bool IsIndexInvolved(PlayerIndex index)
        {
            foreach (Slider slider in sliders)
            {
                if (!slider.IsComputer)
                {
                    if (slider.Index == index)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        // Returns true if any not computer controlled slider is active
        public static bool IsAnyIndexInvolved()
        {
            foreach (Slider slider in sliders)
            {
                if (!slider.IsComputer)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every slider counts, computer ones too. A single slider below 5 lives makes this false.
        /// </summary>
        public static bool HaveAllMaxLifes()
        {
            foreach (Slider slider in sliders)
            {
                if (slider.Lives < 5)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Computer sliders are ignored, so this is false whenever no human has joined.
        /// </summary>
        public static bool HasAnyHumanLifes()
        {
            foreach (Slider slider in sliders)
            {
                if (!slider.IsComputer)
                {
                    if (slider.Lives > 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static bool IsAnyBallEnabled()
        {
            foreach (Ball ball in balls)
            {
                if (ball.Enabled)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the static game, so it works only after Main has assigned it. Low asks for 60
        /// Updates per second and High for 512. The tick counters count Update calls, so tick-based
        /// delays shrink in real time at High: 90 ticks last 1.5 s at 60 but about 0.18 s at 512.
        /// </summary>
        public static void SetFramerate(Framerate framerate)
        {
            switch (framerate)
            {
                case Framerate.Low:
                    game.IsFixedTimeStep = true;
                    game.TargetElapsedTime = TimeSpan.FromSeconds(1/60.0);
                    break;
                case Framerate.High:
                    game.IsFixedTimeStep = true;
                    game.TargetElapsedTime = TimeSpan.FromSeconds(1/512.0);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Applies the level to each non-null ball. The option is recorded inside the loop, so it
        /// is stored only if at least one ball exists.
        /// </summary>
        public static void SetBallSpeed(Level plevel)
        {
            foreach (Ball ball in balls)
            {
                if (ball != null)
                {
                    ball.Speed = plevel;
                    optspeed = plevel;
                }
            }
        }
        public static void SetBallSize(Level plevel)
        {
            foreach (Ball ball in balls)
            {
                if (ball != null)
                {
                    ball.Size = plevel;
                    optsize = plevel;
                }
            }
        }
        /// <summary>
        /// The level is applied to each existing slider, and the choice is stored only when the
        /// slider array exists.
        /// </summary>
        public static void SetSliderLength(Level plevel)
        {
            if (sliders != null)
            {
                foreach (Slider slider in sliders)
                {
                    if (slider != null)
                    {
                        slider.SetLength(plevel);
                    }
                }
                optlength = plevel;
            }
        }
        public static void SetSliderDifficulty(Level plevel)
        {
            if (sliders != null)
            {
                foreach (Slider slider in sliders)
                {
                    if (slider != null)
                    {
                        slider.SetDifficulty(plevel);
                    }
                }
                optdifficulty = plevel;
            }
        }
        public static void SetPowerballs(bool enabled)
        {
            optpowerball = enabled;
        }
        public static void SetBreakballs(bool enabled)
        {
            optbreakball = enabled;
        }
        public static void SetMultiballs(bool enabled)
        {
            optmultiball = enabled;
        }
        public static void SetVibration(bool enabled)
        {
            optvibration = enabled;
        }
        public static void SetSoundFX(bool enabled)
        {
            Soundbox.Enabled = enabled;
            optsoundfx = enabled;
        }
        /// <summary>
        /// Matches sliders by pad index and hands back to the computer only those still under human
        /// control.
        /// </summary>
        public static void SetComputerSlider(PlayerIndex index)
        {
            foreach (Slider slider in sliders)
            {
                if (slider.Index == index)
                {
                    if (!slider.IsComputer)
                    {
                        slider.SetComputer();
                    }
                }
            }
        }
        public static void SetComputerSliderForAll()
        {
            foreach (Slider slider in sliders)
            {
                if (!slider.IsComputer)
                {
                    slider.SetComputer();
                }
            }
        }
        /// <summary>
        /// Cycles the stored option, wrapping to Level.Easy once its numeric value reaches 3. It
        /// only changes the stored value, so SetBallSpeed must be called to reach the balls.
        /// SwitchSize, SwitchLength and SwitchDifficulty behave the same way for their options.
        /// </summary>
        public static Level SwitchSpeed()
        {
            if ((int)optspeed < 3)
                optspeed++;
            else
                optspeed = Level.Easy;
            return optspeed;
        }
        public static Level SwitchSize()
        {
            if ((int)optsize < 3)
                optsize++;
            else
                optsize = Level.Easy;
            return optsize;
        }
        public static Level SwitchLength()
        {
            if ((int)optlength < 3)
                optlength++;
            else
                optlength = Level.Easy;
            return optlength;
        }
        public static Level SwitchDifficulty()
        {
            if ((int)optdifficulty < 3)
                optdifficulty++;
            else
                optdifficulty = Level.Easy;
            return optdifficulty;
        }
        /// <summary>
        /// Flips only the stored flag and returns the new value. The same holds for the other bool
        /// Switch methods below.
        /// </summary>
        public static bool SwitchPowerballs()
        {
            optpowerball = !optpowerball;
            return optpowerball;
        }
        public static bool SwitchBreakballs()
        {
            optbreakball = !optbreakball;
            return optbreakball;
        }
        public static bool SwitchMultiballs()
        {
            optmultiball = !optmultiball;
            return optmultiball;
        }
        public static bool SwitchVibration()
        {
            optvibration = !optvibration;
            return optvibration;
        }
        /// <summary>
        /// Flips only optsoundfx. Soundbox.Enabled changes only through SetSoundFX.
        /// </summary>
        public static bool SwitchSoundFX()
        {
            optsoundfx = !optsoundfx;
            return optsoundfx;
        }
        // Returns true if ball collides with any enabled ball in balls-array
        private static bool TestBallCollision(Ball ball)
        {
            // Used by StartMultiBall so a new ball is not served on top of one already in play.
            // The ball passed in is skipped by reference, and disabled balls are ignored.
            for (int i=0; i<balls.Length; i++)
            {
                if (ball != null)
                {
                    if (balls[i] != null)
                    {
                        if (balls[i] != ball)
                        {
                            if (balls[i].Enabled)
                            {
                                if (Tools.Distance2D(ball.Position, balls[i].Position) <= Ball.Diameter)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Computer sliders are included in this check.
        /// </summary>
        public static bool HasAnybodyLessLivesThan(int lives)
        {
            foreach (Slider slider in sliders)
            {
                if (slider.Lives < lives)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing if the pickup is already off. Otherwise it hides and disables the pickup
        /// and restarts its timer from the current playtime.
        /// </summary>
        public static void RemoveExtraLive()
        {
            if (xtralive != null)
            {
                if (xtralive.Enabled)
                {
                    xtralive.Enabled = false;
                    xtralive.Visible = false;
                    txtralive = Playtime;
                }
            }
        }



        public static Game Game
        {
            get { return game; }
        }
        public static bool HasStarted
        {
            get { return started; }
            set { started = value; }
        }
        public static Storage Storage
        {
            get { return storage; }
        }
        /// <summary>
        /// Update and Draw branch on this value to decide what runs and what is shown.
        /// </summary>
        public static GameState GameState
        {
            get { return state; }
            set { state = value; }
        }
        public static Point Resolution
        {
            get { return resolution; }
        }
        public static Rectangle Playfield
        {
            get { return playfield; }
        }
        public static Ball[] Balls
        {
            get { return balls; }
        }
        /// <summary>
        /// Does nothing in multiball mode. Ball 0 is switched on only if it is off. The others are
        /// hidden and disabled with WasEnabled cleared, so SetBallsEnabled(true) will not bring
        /// them back, and they are marked used.
        /// </summary>
        public static void StartSingleBall()
        {
            if (!optmultiball)
            {
                for (int i=0; i<balls.Length; i++)
                {
                    if (i == 0)
                    {
                        if (!balls[i].Enabled)
                        {
                            balls[i].Visible = true;
                            balls[i].Enabled = true;
                            balls[i].WasEnabled = true;
                            balls[i].IsUsed = true;
                        }
                    }
                    else
                    {
                        balls[i].Visible = false;
                        balls[i].Enabled = false;
                        balls[i].WasEnabled = false;
                        balls[i].IsUsed = true;
                    }
                }
            }
        }
        /// <summary>
        /// Serves at most one ball per call: the first in array order that is disabled, unused and
        /// not overlapping an enabled ball. If none qualifies, nothing changes.
        /// </summary>
        public static void StartMultiBall()
        {
            if (optmultiball)
            {
                foreach (Ball ball in balls)
                {
                    // Serve unused and disabled ball if no other ball is there
                    if (!ball.Enabled && !ball.IsUsed && !TestBallCollision(ball))
                    {
                        ball.Visible = true;
                        ball.Enabled = true;
                        ball.WasEnabled = true;
                        ball.IsUsed = true;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Used as a pause and resume pair. False records each ball's Enabled into WasEnabled and
        /// hides it, and true restores from that record. Calling false twice in a row records false
        /// for every ball, so nothing comes back on resume.
        /// </summary>
        public static void SetBallsEnabled(bool enabled)
        {
            if (enabled)
            {
                foreach (Ball ball in balls)
                {
                    ball.Enabled = ball.WasEnabled;
                    ball.Visible = ball.WasEnabled;
                }
            }
            else
            {
                foreach (Ball ball in balls)
                {
                    ball.WasEnabled = ball.Enabled;
                    ball.Enabled = false;
                    ball.Visible = false;
                }
            }
        }
        public static Edge[] Edges
        {
            get { return edges; }
        }
        public static Slider[] Sliders
        {
            get { return sliders; }
        }
        // Find Slider by ID
        public static Slider GetSlider(int id)
        {
            // Returns null when no slider has that ID.
            foreach (Slider slider in sliders)
            {
                if (slider.ID == id)
                {
                    return slider;
                }
            }
            return null;
        }
        public static Slider GetSlider(SliderType type)
        {
            // Mirrors the order built in Initialize. Any other enum value returns null.
            switch(type)
            {
                case SliderType.Top:
                    return sliders[0];
                case SliderType.Bottom:
                    return sliders[1];
                case SliderType.Left:
                    return sliders[2];
                case SliderType.Right:
                    return sliders[3];
            }
            return null;
        }
        public static int Goal
        {
            get { return goal; }
            set { goal = value; }
        }
        public static Level Speed
        {
            get { return optspeed; }
            set { optspeed = value; }
        }
        public static Level Size
        {
            get { return optsize; }
            set { optsize = value; }
        }
        public static Level Length
        {
            get { return optlength; }
            set { optlength = value; }
        }
        public static Level Difficulty
        {
            get { return optdifficulty; }
            set { optdifficulty = value; }
        }
        public static bool Powerballs
        {
            get { return optpowerball; }
            set { optpowerball = value; }
        }
        public static bool Breakballs
        {
            get { return optbreakball; }
            set { optbreakball = value; }
        }
        public static bool Multiballs
        {
            get { return optmultiball; }
            set { optmultiball = value; }
        }
        public static bool Vibration
        {
            get { return optvibration; }
            set { optvibration = value; }
        }
        public static bool Honoring
        {
            get { return honoring; }
            set { honoring = value; }
        }
        public static bool SoundFX
        {
            get { return optsoundfx; }
            set { optsoundfx = value; }
        }
        /// <summary>
        /// The pad that Purchase passes to Tools.Purchase, so it must be set before Purchase is
        /// called.
        /// </summary>
        public static PlayerIndex PurchaseIndex
        {
            get { return pindex; }
            set { pindex = value; }
        }
        /// <summary>
        /// Raw Update-call count. It wraps to 0 and keeps running in every state.
        /// </summary>
        public static int Gametime
        {
            get { return ctime; }
        }
        public static int Playtime
        {
            get { return ptime; }
        }
        public static Live ExtraLive
        {
            get { return xtralive; }
        }
        public static SpriteFont FontCopy20
        {
            get { return fcopy20; }
        }
        public static SpriteFont FontCopy22
        {
            get { return fcopy22; }
        }
        public static SpriteFont FontCopy25
        {
            get { return fcopy25; }
        }
        public static void SetDebugString(int index, string str)
        {
        }
        /// <summary>
        /// Delegates to Tools.Purchase with the pad stored in PurchaseIndex.
        /// </summary>
        public static void Purchase()
        {
            Tools.Purchase(pindex);
        }

        /// <summary>
        /// Assigns the static game before Run, because LoadContent, SetFramerate and the Game
        /// property read it. The using block disposes the game once Run returns.
        /// </summary>
        public static void Main(string[] args)
        {
            // The positions in Draw and the playfield rectangle are laid out for this 1920x1080
            // size.
            using (PingPong pp = new PingPong(new Point(1920,1080))) // HD display (1080x1920)
            {
                game = pp;
                game.Run();
            }
        }
    }
}
