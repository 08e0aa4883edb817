using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using PP = PingPong.PingPong;

namespace PingPong.Tests
{
    /// <summary>
    /// The jobs, each through the program as PingPong.Main starts it; one game serves them all.
    /// </summary>
    public partial class GameTests : IClassFixture<GameFixture>
    {
        private readonly GameFixture fixture;

        public GameTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // A test that failed may have left the game elsewhere: the next starts from the main menu.
            if (fixture.Running && (PP.GameState != GameState.Menu || Game.MenuState != MenuState.Main))
            {
                PP.SetComputerSliderForAll();
                PP.Honoring = false;
                Menu.ShowMainMenu();
            }
        }

        #region Start
        [Fact]
        public void StartShowsTheTrialMainMenuWithTheStoredSettings()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, "S T A R T   G A M E", "P U R C H A S E   G A M E", "O P T I O N S", "H O W   T O   P L A Y", "E X I T   G A M E"));
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(Level.Hard, PP.Speed);
            Assert.True(PP.SoundFX && Soundbox.Enabled);
            // The trial turns the stored superball options off.
            Assert.False(PP.Powerballs || PP.Breakballs || PP.Multiballs);
        }
        #endregion
    }
}
