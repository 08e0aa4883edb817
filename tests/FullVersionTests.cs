/*
 * The full version's jobs are tested against the running program by clearing Guide.IsTrialMode
 * from the test thread, which the game then reads and answers by rebuilding its main menu and
 * turning the superballs on. Later tests in this file rely on that state, since tests run in
 * declaration order and the program's static state carries over. Matches are driven through the
 * virtual pad, with Put and Park placing the ball and reflection reading private meters. The last
 * test sets the trial back and waits for the trial menu, so the files after it start from the
 * trial again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using Axis = PingPong.Tests.Pad.Axis;
using Button = PingPong.Tests.Pad.Button;
using PP = PingPong.PingPong;

namespace PingPong.Tests
{
    /// <summary>
    /// The full version's jobs: the tests' own call switches the stand-in out of the trial, and back.
    /// </summary>
    public partial class GameTests
    {
        /// <summary>
        /// Game.Shows compares these to the menu's texts in order, so any changed or reordered
        /// entry keeps a wait from ever ending.
        /// </summary>
        private static readonly string[] fullmain = { "S T A R T   G A M E", "O P T I O N S", "H O W   T O   P L A Y", "T E L L   A   F R I E N D", "E X I T   G A M E" };

        #region Upgrade while running
        [Fact]
        public void LeavingTheTrialSwitchesSuperballsOnOnceAndRebuildsTheMenu()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Assert.False(PP.Powerballs || PP.Breakballs);
            // Only the game thread acts on this switch, so the wait polls until both the menu and
            // the superball flags show it.
            Guide.IsTrialMode = false;
            Game.WaitUntil(() => Game.Shows(MenuState.Main, fullmain) && PP.Powerballs && PP.Breakballs);
            Assert.False(PP.Multiballs);

            // Once only: switched off again, they stay off.
            PP.SetPowerballs(false);
            // The pause gives the game many updates, in which a second switch-on would have shown;
            // the flag is then restored for later tests.
            System.Threading.Thread.Sleep(300);
            Assert.False(PP.Powerballs);
            PP.SetPowerballs(true);
        }
        #endregion

        #region Full modes
        [Fact]
        public void ElevenAndTwentyOnePointModesStartInTheFullVersion()
        {
            // Mode entries count from zero: 1 picks the 11-point mode, 2 the 21-point mode, as the
            // Goal asserts check.
            StartMatch(1);
            Assert.Equal(11, PP.Goal);
            LeaveMatch();
            StartMatch(2);
            Assert.Equal(21, PP.Goal);
            LeaveMatch();
        }
        #endregion

        #region Powerballs and breakballs
        [Fact]
        public void TriggersDrainTheMetersAndPowerballsSpeedUpAndBreakballsSlowDownTheBall()
        {
            Slider bottom = JoinMatch();
            Pad.Press(Button.Start);
            Ball ball = PP.Balls[0];
            Game.WaitUntil(() => ball.Enabled);

            // The right trigger drains the power meter, the ball standing still; a return with it
            // held fires a powerball.
            Park(ball);
            // The ball is parked first, so no return refills the meter while the held trigger
            // drains it.
            Pad.Set(Axis.TriggerRight, 1f);
            Game.WaitUntil(() => Game.Field<float>(bottom, "ppower") < 12);
            Assert.True(Game.Playing("loading"));
            // Read before the return, so the comparison measures that one return's effect.
            float velocity = ball.Velocity;
            Put(ball, bottom.Position - new Vector2(0, 60), new Vector2(0, 1));
            Game.WaitUntil(() => ball.LastSliderID == bottom.ID);
            Pad.Set(Axis.TriggerRight, 0f);
            Assert.True(ball.Velocity > velocity);
            Assert.True(Game.Playing("powerball"));

            // A return refills the meter by one.
            Park(ball);
            // Reading the meter only after ispreparing clears keeps a drain still in progress from
            // mixing into the one-point refill.
            Game.WaitUntil(() => !Game.Field<bool>(bottom, "ispreparing"));
            float power = Game.Field<float>(bottom, "ppower");
            Put(ball, bottom.Position - new Vector2(0, 60), new Vector2(0, 1));
            Game.WaitUntil(() => ball.LastSliderID == bottom.ID && ball.Direction.Y < 0);
            // A meter at 9 before the return reads 10 after it.
            Assert.Equal(power + 1, Game.Field<float>(bottom, "ppower"));

            // The left trigger fires a breakball.
            Park(ball);
            Pad.Set(Axis.TriggerLeft, 1f);
            Game.WaitUntil(() => Game.Field<float>(bottom, "pbreak") < 12);
            velocity = ball.Velocity;
            Put(ball, bottom.Position - new Vector2(0, 60), new Vector2(0, 1));
            Game.WaitUntil(() => ball.LastSliderID == bottom.ID && ball.Direction.Y < 0);
            Pad.Set(Axis.TriggerLeft, 0f);
            Assert.True(ball.Velocity < velocity);
            Assert.True(Game.Playing("breakball"));
            LeaveMatch();
        }

        [Fact]
        public void TheComputerFiresAtRandomAndItsMeterFloorsAtZero()
        {
            Ball ball = ServeComputerMatch();
            Slider top = PP.GetSlider(SliderType.Top);
            // Impossible gives the slider speed 15 in the levels test, enough to meet each ball
            // that Put sends it.
            PP.SetSliderDifficulty(Level.Impossible);

            // Until it fires, each return adds one; a shot of 3 to 5 leaves 0, and the return 1.
            for (int i = 0; i < 200 && Game.Field<float>(top, "ppower") > 1; i++)
            {
                // Each turn starts the meter at 2: a return with no shot makes 3 and the loop goes
                // on, a shot floors it at 0 and the return adds 1, which ends the loop. 200 turns
                // bound the wait for the random shot.
                Game.FieldOf(top, "ppower").SetValue(top, 2f);
                Put(ball, top.Position + new Vector2(0, 60), new Vector2(0, -1));
                Game.WaitUntil(() => ball.LastSliderID == top.ID && ball.Direction.Y > 0);
                // Cleared so the next wait needs a fresh return, not the one just seen.
                ball.LastSliderID = -1;
            }
            Assert.Equal(1f, Game.Field<float>(top, "ppower"));
            // Restores the difficulty chosen in the settings for the later tests.
            PP.SetSliderDifficulty(PP.Difficulty);
            LeaveMatch();
        }

        [Fact]
        public void ReloadingCapsTheMetersAt15()
        {
            Slider slider = PP.GetSlider(SliderType.Left);
            Game.FieldOf(slider, "ppower").SetValue(slider, 14.5f);
            // From 14.5, a reload ends at 15 for both meters, not above.
            slider.ReloadPower();
            Assert.Equal(15f, Game.Field<float>(slider, "ppower"));
            Assert.Equal(15f, Game.Field<float>(slider, "pbreak"));
        }

        [Fact]
        public void TheBallSpeedIsClampedBetweenItsLimits()
        {
            Ball ball = ServeComputerMatch();
            Park(ball);
            // Set outside the limits while the ball is parked; the game brings 10 down to 3.35 and
            // 0.5 up to 1.1, and the waits compare these exactly.
            ball.Velocity = 10f;
            Game.WaitUntil(() => ball.Velocity == 3.35f);
            ball.Velocity = 0.5f;
            Game.WaitUntil(() => ball.Velocity == 1.1f);
            LeaveMatch();
        }
        #endregion

        #region Multiball
        [Fact]
        public void MultiballsServesBallsInWavesThatBounceOffEachOther()
        {
            // MULTIBALLS: ON in the options.
            Game.WaitUntil(() => Game.Shows(MenuState.Main, fullmain));
            // OPTIONS is entry 1 of the main menu, and MULTIBALLS is entry 6 of the options.
            Pad.Choose(1);
            Game.WaitUntil(() => Game.MenuState == MenuState.Options);
            Pad.Choose(6);
            Game.WaitUntil(() => PP.Multiballs);
            Pad.Press(Button.B);

            JoinMatch();
            Pad.Press(Button.Start);

            // The wave's first ball waits aside, off the serving spot, until the next is served.
            Ball first = PP.Balls[0], second = PP.Balls[1];
            // Longer timeouts, since the wave's balls are served one after another.
            Game.WaitUntil(() => first.Enabled, 90);
            // Moving the first ball off the serving spot lets the second one be served.
            Put(first, new Vector2(800, 400), Vector2.Zero);
            Game.WaitUntil(() => second.Enabled, 90);

            // Two balls head on bounce off each other, once.
            Put(first, new Vector2(800, 400), Vector2.Zero);
            Put(second, new Vector2(900, 400), Vector2.Zero);
            first.Direction = new Vector2(1, 0);
            second.Direction = new Vector2(-1, 0);
            // Each ball's LastID naming the other shows that the pair bounced.
            Game.WaitUntil(() => first.LastID == second.ID && second.LastID == first.ID);
            LeaveMatch();
        }

        [Fact]
        public void ABallPairDoesNotBounceTwiceInARow()
        {
            Ball first = PP.Balls[1], second = PP.Balls[2];
            // These balls are reset and bounced on the test thread, with no match running.
            first.Reset();
            second.Reset();
            first.Direction = new Vector2(1, 0);
            second.Direction = new Vector2(-1, 0);
            first.ReflectBall(second);
            Vector2 bounced = first.Direction;
            Assert.Equal(new Vector2(-1, 0), bounced);
            // Repeating the bounce in either order leaves the direction as it is, since the pair
            // has just bounced off each other.
            first.ReflectBall(second);
            second.ReflectBall(first);
            Assert.Equal(bounced, first.Direction);
        }
        #endregion

        #region Tell a friend
        [Fact]
        public void TellAFriendWithNobodySignedInShowsTheSignInPrompt()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, fullmain));
            // The answer is queued before the box opens. "2" picks Continue and closes the box.
            Game.Answer("2\n");
            Pad.Choose(3);
            Game.WaitForBox("2. Continue");
            Assert.Contains("1. Sign-In", Game.Printed);

            // Back to the trial for the tests after these.
            Guide.IsTrialMode = true;
            // In the trial menu this index opens HOW TO PLAY; backing out with B returns to a main
            // menu that the wait checks against the trial entries.
            Pad.Choose(3);
            Game.WaitUntil(() => Game.MenuState == MenuState.Howto);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }
        #endregion
    }
}
