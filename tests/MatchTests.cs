using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using Axis = PingPong.Tests.Pad.Axis;
using Button = PingPong.Tests.Pad.Button;
using PP = PingPong.PingPong;

namespace PingPong.Tests
{
    public partial class GameTests
    {
        /// <summary>
        /// START GAME, then a mode: 7, 11 or 21 - POINT MODE.
        /// </summary>
        private static void StartMatch(int mode = 0)
        {
            Game.WaitUntil(() => PP.GameState == GameState.Menu && Game.MenuState == MenuState.Main);
            Pad.Choose(0);
            Game.WaitUntil(() => Game.MenuState == MenuState.Mode);
            Pad.Choose(mode);
            Game.WaitUntil(() => PP.GameState == GameState.Playing);
        }

        /// <summary>
        /// A match that the pad joined with A, on the bottom slider.
        /// </summary>
        private static Slider JoinMatch()
        {
            StartMatch();
            Slider bottom = PP.GetSlider(SliderType.Bottom);
            Pad.Press(Button.A);
            Game.WaitUntil(() => !bottom.IsComputer);
            return bottom;
        }

        /// <summary>
        /// A match of four computer sliders, started through the game's public setter, once its
        /// ball is served.
        /// </summary>
        private static Ball ServeComputerMatch()
        {
            StartMatch();
            PP.HasStarted = true;
            Game.WaitUntil(() => PP.Balls[0].Enabled);
            return PP.Balls[0];
        }

        /// <summary>
        /// Back, until the pause menu shows.
        /// </summary>
        private static void Pause()
        {
            Pad.Press(Button.Back);
            Game.WaitUntil(() => PP.GameState == GameState.Menu && Game.MenuState == MenuState.Game);
        }

        /// <summary>
        /// Back, then the pause menu's last entry, MAIN MENU.
        /// </summary>
        private static void LeaveMatch()
        {
            Pause();
            Pad.Choose(Game.Texts.Length - 1);
            Game.WaitUntil(() => Game.MenuState == MenuState.Main);
        }

        /// <summary>
        /// Sends the ball, standing still, to a spot. The game thread moves the ball, and reflects
        /// it off bounds not yet moved with it, so the spot is written again until a whole update
        /// kept it.
        /// </summary>
        private static void Put(Ball ball, Vector2 position, Vector2 direction)
        {
            do
            {
                ball.Direction = Vector2.Zero;
                ball.LastID = -1;
                ball.Position = position;
                Game.Updated();
            }
            while (ball.Position != position || ball.Direction != Vector2.Zero);
            ball.Direction = direction;
        }

        /// <summary>
        /// Stops the ball in the field's middle at the level's speed, with no slider's return on
        /// it, so that only the next return changes them.
        /// </summary>
        private static void Park(Ball ball)
        {
            Put(ball, PP.Playfield.Center.ToVector2(), Vector2.Zero);
            ball.Speed = PP.Speed;
            ball.LastSliderID = -1;
        }

        #region Start a match
        [Fact]
        public void SevenPointModeStartsAMatchOfFourComputerSliders()
        {
            StartMatch();
            Assert.Equal(7, PP.Goal);
            Assert.All(PP.Sliders, s => Assert.True(s.IsComputer && s.Lives == 0));
            // SELECT SLIDER flashes until somebody joins and starts.
            Assert.False(PP.IsAnyIndexInvolved() || PP.HasStarted);
            LeaveMatch();
        }
        #endregion

        #region Computer play and scoring
        [Fact]
        public void ComputerSlidersFollowTheBallWhichBouncesAndScoresForTheLastSliderThatHitIt()
        {
            Ball ball = ServeComputerMatch();
            Slider bottom = PP.GetSlider(SliderType.Bottom), top = PP.GetSlider(SliderType.Top);

            // The bottom slider follows a ball left of the field's middle to its left end.
            Put(ball, new Vector2(650, 700), Vector2.Zero);
            Game.WaitUntil(() => bottom.Position.X <= PP.Playfield.X + bottom.Width / 2 + 47);

            // The ball bounces off the slider and off a corner.
            Put(ball, bottom.Position - new Vector2(0, 60), new Vector2(0, 1));
            Game.WaitUntil(() => ball.Direction.Y < 0);
            Assert.Equal(bottom.ID, ball.LastSliderID);
            Put(ball, new Vector2(680, 260), Vector2.Normalize(new Vector2(-1, -1)));
            Game.WaitUntil(() => ball.LastID == PP.Edges[0].ID);
            Assert.True(ball.Direction.X > 0 && ball.Direction.Y > 0);

            // Out through the bottom border, the ball scores for the top slider that hit it last.
            ball.LastSliderID = top.ID;
            Put(ball, new Vector2(960, 940), new Vector2(0, 1));
            Game.WaitUntil(() => top.Lives == 1);
            Assert.True(Game.Playing("beep"));
            Assert.Equal(0, bottom.Lives);
            LeaveMatch();
        }
        #endregion

        #region Join and serve
        [Fact]
        public void AJoinsTheBottomSliderAndStartServesAfterGetReady()
        {
            StartMatch();
            Slider bottom = PP.GetSlider(SliderType.Bottom);
            Pad.Press(Button.A);
            Game.WaitUntil(() => !bottom.IsComputer);
            Assert.Equal(PlayerIndex.One, bottom.Index);
            Assert.True(Game.Playing("join"));
            // PRESS START shows until Start is pressed.
            Assert.False(PP.HasStarted);
            Pad.Press(Button.Start);
            Game.WaitUntil(() => PP.HasStarted);
            Game.WaitUntil(() => Game.Field<bool>(typeof(PP), "isready"));
            Game.WaitUntil(() => PP.Balls[0].Enabled);
            LeaveMatch();
        }
        #endregion

        #region Human control
        [Fact]
        public void TheLeftStickMovesAHumanSliderWithinTheFieldAndAReturnVibrates()
        {
            Slider bottom = JoinMatch();

            // The stick moves the slider to either end of its border and no further.
            Pad.Set(Axis.LeftX, 1f);
            Game.WaitUntil(() => bottom.Position.X == PP.Playfield.Right - bottom.Width / 2 - 37);
            Pad.Set(Axis.LeftX, -1f);
            Game.WaitUntil(() => bottom.Position.X == PP.Playfield.X + bottom.Width / 2 + 47);
            Pad.Set(Axis.LeftX, 0f);

            // A return rumbles the pad while VIBRATIONS is on.
            Assert.True(PP.Vibration);
            Pad.Press(Button.Start);
            Ball ball = PP.Balls[0];
            Game.WaitUntil(() => ball.Enabled);
            Put(ball, bottom.Position - new Vector2(0, 60), new Vector2(0, 1));
            Game.WaitUntil(() => Game.Field<bool>(bottom, "vibrate"));
            Assert.Equal(bottom.ID, ball.LastSliderID);
            LeaveMatch();
        }
        #endregion

        #region Pause menu
        [Fact]
        public void PauseMenuContinuesRestartsLeavesOffersThePurchaseAndGoesToTheMainMenu()
        {
            Slider bottom = JoinMatch();

            // Back pauses, B resumes; so does CONTINUE.
            Pad.Press(Button.Back);
            Game.WaitUntil(() => Game.Shows(MenuState.Game, "C O N T I N U E", "R E S T A R T", "L E A V E", "P U R C H A S E", "M A I N   M E N U"));
            Pad.Press(Button.B);
            Game.WaitUntil(() => PP.GameState == GameState.Playing);
            Pause();
            Pad.Choose(0);
            Game.WaitUntil(() => PP.GameState == GameState.Playing);

            // RESTART clears the points and plays on.
            bottom.AddPoint();
            Pause();
            Pad.Choose(1);
            Game.WaitUntil(() => PP.GameState == GameState.Playing && bottom.Lives == 0);

            // LEAVE hands the slider to the computer.
            Pause();
            Pad.Choose(2);
            Game.WaitUntil(() => PP.GameState == GameState.Playing && bottom.IsComputer);

            // With nobody in, any pad pauses; PURCHASE shows the sign-in prompt and stays paused.
            Pad.Press(Button.Back);
            Game.WaitUntil(() => Game.Shows(MenuState.Game, "C O N T I N U E", "R E S T A R T", "P U R C H A S E", "M A I N   M E N U"));
            Game.Answer("2\n");
            Pad.Choose(2);
            Game.WaitForBox("Your controller does not have a profile signed-in");
            Assert.Equal(MenuState.Game, Game.MenuState);
            Pad.Choose(3);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }

        [Fact]
        public void APadThatIsNotPlayingCannotResumeOrMoveThePauseMenu()
        {
            StartMatch();
            Game.WaitUntil(() => !Menu.Locked);
            PP.GetSlider(SliderType.Bottom).SetHuman(PlayerIndex.Two);
            Menu.ShowGameMenu();
            Game.WaitUntil(() => Game.MenuState == MenuState.Game);
            Pad.Press(Button.B);
            Pad.Press(Button.DPadDown);
            Assert.Equal(GameState.Menu, PP.GameState);
            Assert.Equal(0, Game.Selection);
            PP.SetComputerSliderForAll();
            Pad.Press(Button.B);
            Game.WaitUntil(() => PP.GameState == GameState.Playing);
            LeaveMatch();
        }
        #endregion

        #region Match end
        [Fact]
        public void ASliderReachingTheGoalWinsAndTheEndMenuRestartsOrGoesToTheMainMenu()
        {
            Ball ball = ServeComputerMatch();
            Slider top = PP.GetSlider(SliderType.Top);
            for (int i = 0; i < 6; i++) top.AddPoint();

            // The seventh point wins: PLAYER YELLOW WON !
            ball.LastSliderID = top.ID;
            Put(ball, new Vector2(960, 940), new Vector2(0, 1));
            Game.WaitUntil(() => Game.Shows(MenuState.Ended, "R E S T A R T", "M A I N   M E N U"));
            Assert.True(PP.Honoring);
            Assert.Equal(2, Game.Field<int>(typeof(PP), "honorto"));
            Assert.True(Game.Playing("winner_yellow"));

            // RESTART plays a new match.
            Pad.Choose(0);
            Game.WaitUntil(() => PP.GameState == GameState.Playing);
            Assert.False(PP.Honoring);
            Assert.Equal(0, top.Lives);

            // MAIN MENU after the next win.
            PP.Honor(PP.GetSlider(SliderType.Left));
            Game.WaitUntil(() => Game.MenuState == MenuState.Ended);
            Assert.Equal(3, Game.Field<int>(typeof(PP), "honorto"));
            Pad.Choose(1);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Assert.False(PP.Honoring);
        }
        #endregion

        #region Rules of play
        [Fact]
        public void AReflectionAlwaysLeavesTheSurface()
        {
            Vector2 before = new Vector2(3, 2), towards = new Vector2(1, 4), away = new Vector2(1, -4);
            Assert.Equal(new Vector2(1, -4), Tools.ValidateDirection(ref before, ref towards, true));
            Assert.Equal(away, Tools.ValidateDirection(ref before, ref away, true));
            Assert.Equal(new Vector2(-1, 4), Tools.ValidateDirection(ref before, ref towards, false));
        }

        [Fact]
        public void AnOutBallScoresOnceAndNeverForTheSliderOfItsOwnBorder()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Ball ball = PP.Balls[1];
            Slider top = PP.GetSlider(SliderType.Top), bottom = PP.GetSlider(SliderType.Bottom);
            top.Reset();
            bottom.Reset();
            ball.Reset();
            ball.LastSliderID = top.ID;
            ball.SetOut(SliderType.Bottom);
            ball.SetOut(SliderType.Bottom);
            Assert.Equal(1, top.Lives);

            ball.Reset();
            ball.LastSliderID = bottom.ID;
            ball.SetOut(SliderType.Bottom);
            Assert.Equal(0, bottom.Lives);
        }

        [Fact]
        public void AddPointStopsAtTheGoal()
        {
            Slider slider = PP.GetSlider(SliderType.Right);
            slider.Reset();
            PP.Goal = 7;
            Assert.All(Enumerable.Range(0, 6), i => Assert.True(slider.AddPoint()));
            Assert.False(slider.AddPoint());
            Assert.False(slider.AddPoint());
            Assert.Equal(7, slider.Lives);
            slider.Reset();
        }

        [Fact]
        public void LevelsSetTheBallSpeedAndSizeAndTheSliderLengthAndDifficulty()
        {
            Level speed = PP.Speed, size = PP.Size, length = PP.Length, difficulty = PP.Difficulty;
            Level[] levels = { Level.Easy, Level.Medium, Level.Hard, Level.Impossible };
            Assert.Equal(new[] { 1.25f, 1.45f, 1.75f, 2.15f }, levels.Select(l => { PP.SetBallSpeed(l); return PP.Balls[0].Velocity; }));
            Assert.Equal(new[] { 15, 25, 35, 75 }, levels.Select(l => { PP.SetBallSize(l); return Ball.Diameter; }));
            Assert.Equal(new[] { 250f, 200f, 150f, 125f }, levels.Select(l => { PP.SetSliderLength(l); return PP.Sliders[0].Width; }));
            Assert.Equal(new[] { 0.5f, 0.75f, 1.25f, 15f }, levels.Select(l => { PP.SetSliderDifficulty(l); return PP.Sliders[0].Speed; }));
            PP.SetBallSpeed(speed);
            PP.SetBallSize(size);
            PP.SetSliderLength(length);
            PP.SetSliderDifficulty(difficulty);
        }
        #endregion
    }
}
