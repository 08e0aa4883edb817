using System.IO;
using Xunit;
using PP = PingPong.PingPong;

namespace PingPong.Tests
{
    /// <summary>
    /// Ends the program, so it runs last.
    /// </summary>
    public partial class GameTests
    {
        #region Exit
        [Fact]
        public void TrialExitOffersThePurchaseAndItsNoSavesTheSettingsAndEnds()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));

            // Yes runs the purchase: with nobody signed in, the sign-in prompt.
            Game.Answer("1\n2\n");
            Pad.Choose(4);
            Game.WaitForBox("Your controller does not have a profile signed-in");
            Assert.True(fixture.Running);

            // No saves the settings and ends the program, so A is held to the end.
            File.Delete(GameFixture.Config);
            Game.Answer("2\n");
            Pad.Hold(Pad.Button.A, true);
            Game.WaitUntil(() => !fixture.Running);
            Assert.Contains("Would you like to unlock these features", Game.Printed);
            Assert.Contains("1. Yes. Unlock the full game.", Game.Printed);
            Assert.Contains("2. No. Exit the demo game.", Game.Printed);
            Assert.Equal((int)PP.Speed, Stored().speed);
        }
        #endregion
    }
}
