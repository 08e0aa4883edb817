/*
 * Drives the running game through its menus, option settings, message boxes and sounds from the
 * controller and console side, and checks what each step shows, stores or plays. The tests are
 * methods of the GameTests partial class, whose constructor puts the game back on the main menu.
 * Each one waits on the game through Game.WaitUntil, presses or picks entries with Pad, and queues
 * console answers with Game.Answer before the box that reads them opens. Stored reads the settings
 * file back, so the tests can compare what is on disk with the live values on PingPong.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using Button = PingPong.Tests.Pad.Button;
using PP = PingPong.PingPong;

namespace PingPong.Tests
{
    public partial class GameTests
    {
        /// <summary>
        /// The five main-menu entries the trial shows, in order. Several tests pass this to
        /// Game.Shows to confirm they are back on the trial's main menu.
        /// </summary>
        private static readonly string[] trialmain = { "S T A R T   G A M E", "P U R C H A S E   G A M E", "O P T I O N S", "H O W   T O   P L A Y", "E X I T   G A M E" };

        #region Menu navigation
        [Fact]
        public void MenuHighlightWrapsClicksAndAEntersAndBGoesBack()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));

            // Up from the first entry wraps to the last, with a click; down wraps back.
            Pad.Press(Button.DPadUp);
            // Five entries give indexes 0 to 4, so pressing up at index 0 wraps the highlight to
            // 4.
            Game.WaitUntil(() => Game.Selection == 4);
            Assert.True(Game.Playing("click"));
            Pad.Press(Button.DPadDown);
            Game.WaitUntil(() => Game.Selection == 0);

            // A enters START GAME's modes, B goes back.
            Pad.Press(Button.A);
            Game.WaitUntil(() => Game.MenuState == MenuState.Mode);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }

        [Fact]
        public void DownHeldShorterThanTheLockMovesTheHighlightOnce()
        {
            // Waiting for the lock to clear first means the hold below is read as a fresh move
            // rather than swallowed by a lock left by an earlier press.
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain) && !Menu.Locked);
            int selection = Game.Selection;

            // Held shorter than the lock, down moves one entry only.
            Pad.Hold(Button.DPadDown, true);
            // A single read during the hold must move the highlight one entry, and the assertion
            // follows the release without waiting.
            Pad.Read(Button.DPadDown);
            Pad.Hold(Button.DPadDown, false);
            Assert.Equal(selection + 1, Game.Selection);
            // The lock is still set after the release, because the hold ended before the lock's
            // time was up.
            Assert.True(Menu.Locked);
            // Moving back up restores the starting highlight.
            Pad.Press(Button.DPadUp);
            Game.WaitUntil(() => Game.Selection == selection);
        }
        #endregion

        #region Options and stored settings
        [Fact]
        public void OptionsCycleAndApplyAndTheTrialOffersThePurchaseForSuperballs()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            // Index 2 on the trial main menu is OPTIONS.
            Pad.Choose(2);
            Game.WaitUntil(() => Game.MenuState == MenuState.Options);

            // DIFFICULTY: MEDIUM to HARD, the sliders take its speed.
            Pad.Press(Button.A);
            Game.WaitUntil(() => PP.Difficulty == Level.Hard);
            Assert.Equal("D I F F I C U L T Y :   H A R D", Game.Texts[0]);
            // At Hard difficulty every slider's speed is expected to be 1.25.
            Assert.All(PP.Sliders, s => Assert.Equal(1.25f, s.Speed));

            // SPEED: HARD to LIGHT, the balls take it.
            Pad.Choose(1);
            Game.WaitUntil(() => PP.Speed == Level.Impossible);
            // At that speed every ball's velocity is expected to be 2.15.
            Assert.All(PP.Balls, b => Assert.Equal(2.15f, b.Velocity));

            // BALLS and SLIDERS: MEDIUM to HARD.
            Pad.Choose(2);
            // The wait also needs Ball.Diameter at 35, so the new size must reach the ball itself
            // and not just the stored level.
            Game.WaitUntil(() => PP.Size == Level.Hard && Ball.Diameter == 35);
            Pad.Choose(3);
            Game.WaitUntil(() => PP.Length == Level.Hard);
            // At Hard length every slider's width is expected to be 150.
            Assert.All(PP.Sliders, s => Assert.Equal(150f, s.Width));

            // POWERBALLS in the trial: the purchase prompt; Continue returns to the options.
            Game.Answer("2\n");
            // The answer is queued before the entry is picked, so the box that opens reads 2 and
            // takes Continue.
            Pad.Choose(4);
            Game.WaitForBox("Powerballs aren't available in the demo version.");
            Assert.Contains("1. Purchase", Game.Printed);
            Assert.Contains("2. Continue", Game.Printed);
            // Continuing leaves Powerballs off and the menu on the options.
            Assert.False(PP.Powerballs);
            Assert.Equal(MenuState.Options, Game.MenuState);

            // VIBRATIONS and SOUND-FX toggle off and on.
            Pad.Choose(7);
            Game.WaitUntil(() => !PP.Vibration);
            Pad.Press(Button.A);
            Game.WaitUntil(() => PP.Vibration);
            Pad.Choose(8);
            Game.WaitUntil(() => !PP.SoundFX && !Soundbox.Enabled);
            Pad.Press(Button.A);
            Game.WaitUntil(() => PP.SoundFX && Soundbox.Enabled);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }

        /// <summary>
        /// Reads the saved configuration file back through XmlSerializer. The assertions then
        /// compare what was written to disk, not the game's in-memory values.
        /// </summary>
        private static Gamedata Stored()
        {
            using (Stream stream = File.OpenRead(GameFixture.Config))
                return (Gamedata)new XmlSerializer(typeof(Gamedata)).Deserialize(stream);
        }

        [Fact]
        public void LeavingTheOptionsByBOrByMainMenuStoresTheSettings()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));

            // B leaves the options and stores them.
            Pad.Choose(2);
            Game.WaitUntil(() => Game.MenuState == MenuState.Options);
            // Changing the difficulty first gives the store a new value to prove it was written.
            Pad.Press(Button.A);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Assert.Equal((int)PP.Difficulty, Stored().difficulty);

            // So does the MAIN MENU entry.
            Pad.Choose(2);
            Game.WaitUntil(() => Game.MenuState == MenuState.Options);
            Pad.Press(Button.A);
            // Entry 9 of the options is MAIN MENU.
            Pad.Choose(9);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Gamedata stored = Stored();
            Assert.Equal((int)PP.Difficulty, stored.difficulty);
            Assert.Equal((int)PP.Speed, stored.speed);
            Assert.Equal(PP.SoundFX, stored.soundfx);
        }
        #endregion

        #region How to play
        [Fact]
        public void HowToPlayShowsTheTrialTextAndReturnsByMainMenuOrB()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Pad.Choose(3);
            Game.WaitUntil(() => Game.Shows(MenuState.Howto, "M A I N   M E N U"));
            Assert.Equal("F U L L   V E R S I O N   O F   T H E   G A M E .", Game.Field<string[]>(typeof(Menu), "howto")[11]);
            Pad.Press(Button.A);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
            Pad.Choose(3);
            Game.WaitUntil(() => Game.MenuState == MenuState.Howto);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }
        #endregion

        #region Purchase
        [Fact]
        public void PurchaseInTheTrialShowsTheSignInPromptAndTheTrialStays()
        {
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));

            // PURCHASE GAME: nobody is signed in, so the sign-in prompt shows; Sign-In signs nobody in.
            Game.Answer("1\n");
            Pad.Choose(1);
            Game.WaitForBox("Your controller does not have a profile signed-in");
            Assert.Contains("1. Sign-In", Game.Printed);
            Assert.True(Guide.IsTrialMode);

            // A locked mode offers the purchase; Purchase leads to the same sign-in prompt.
            Game.Answer("1\n2\n");
            Pad.Choose(0);
            Game.WaitUntil(() => Game.MenuState == MenuState.Mode);
            // Index 1 on the mode menu is a mode locked in the trial.
            Pad.Choose(1);
            Game.WaitForBox("Your controller does not have a profile signed-in");
            Assert.Contains("This mode isn't available in the demo version.", Game.Printed);
            Assert.True(Guide.IsTrialMode);
            Assert.Equal(MenuState.Mode, Game.MenuState);
            Pad.Press(Button.B);
            Game.WaitUntil(() => Game.Shows(MenuState.Main, trialmain));
        }
        #endregion

        #region Message boxes
        [Fact]
        public void MessageBoxRunsTheCallbackOfTheChosenOption()
        {
            string chosen = null;
            List<MessagingOption> options = new List<MessagingOption>();
            options.Add(new MessagingOption("One", () => chosen = "One"));
            options.Add(new MessagingOption("Two", () => chosen = "Two"));
            // Answer 2 picks the second option, so the callback of "Two" must run.
            Game.Answer("2\n");
            Messaging.Show(MessageBoxIcon.Alert, "Which one?", options);
            Game.WaitUntil(() => chosen != null);
            Assert.Equal("Two", chosen);
            Assert.Contains("[Alert] Which one?", Game.Printed);

            // A second box asked for while one is open leaves the open box its own options.
            chosen = null;
            List<MessagingOption> others = new List<MessagingOption>();
            others.Add(new MessagingOption("Other", () => chosen = "Other"));
            // Console input is switched to an empty pipe, so the first box is still waiting for a
            // line when the second Show call arrives. Writing "1" afterwards answers the open box,
            // and "One" proves it kept its own options. Disposing the server end closes the pipe.
            using (AnonymousPipeServerStream pipe = new AnonymousPipeServerStream(PipeDirection.Out))
            {
                Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, pipe.ClientSafePipeHandle)));
                Messaging.Show(MessageBoxIcon.Alert, "Which one?", options);
                Messaging.Show(MessageBoxIcon.Alert, "Another?", others);
                pipe.Write(new byte[] { (byte)'1', (byte)'\n' });
            }
            Game.WaitUntil(() => chosen != null);
            Assert.Equal("One", chosen);
        }

        [Fact]
        public void MessageBoxTextIsCutAt255AndDismissingRunsCancel()
        {
            bool cancelled = false;
            List<MessagingOption> options = new List<MessagingOption>();
            options.Add(new MessagingOption("Okay", null));
            // An empty line picks no option and dismisses the box, which runs the cancel callback
            // passed as the last argument.
            Game.Answer("\n");
            Messaging.Show(MessageBoxIcon.Warning, new string('x', 300), options, () => cancelled = true);
            Game.WaitUntil(() => cancelled);
            // The 300-character text must appear as exactly 255 characters followed by a line
            // break. Removing carriage returns makes the check work with either line ending.
            Assert.Contains("[Warning] " + new string('x', 255) + "\n", Game.Printed.Replace("\r", ""));

            // The one-button box is titled by its icon too.
            Game.Answer("1\n");
            // A call with no options still gives a box with a single "1. Okay" choice.
            Messaging.Show(MessageBoxIcon.Error, "Broken");
            Game.WaitForBox("[Error] Broken");
            Assert.Contains("1. Okay", Game.Printed);
        }
        #endregion

        #region Sounds
        [Fact]
        public void NamedEffectsPlayOnlyWithSoundFxOnAndASoundPlaysPausesAndClamps()
        {
            // The test relies on the start state with sound effects on.
            Assert.True(PP.SoundFX);
            Soundbox.Play("gameover", 1f, 0f);
            Assert.True(Game.Playing("gameover"));
            // With sound effects off, Soundbox.Play must not start a named effect.
            PP.SetSoundFX(false);
            Soundbox.Play("xtralive", 1f, 0f);
            Assert.False(Game.Playing("xtralive"));
            PP.SetSoundFX(true);

            Sound sound = Soundbox.CreateSound("loading");
            sound.Play(true, 0.5f, 0f, 0f);
            Assert.True(sound.Playing);
            sound.Pause();
            Assert.False(sound.Playing);
            sound.Resume();
            Assert.True(sound.Playing);
            // Out-of-range values are clamped: volume 3 becomes 1, pitch -2 becomes -1 and pan 2
            // becomes 1.
            sound.Volume = 3f;
            sound.Pitch = -2f;
            sound.Pan = 2f;
            Assert.Equal(new[] { 1f, -1f, 1f }, new[] { sound.Volume, sound.Pitch, sound.Pan });
            // Volume 0 mutes and pauses.
            sound.Volume = 0f;
            Assert.False(sound.Playing);
            sound.Stop();
            // Remove disposes the sound, which IsDisposed confirms.
            sound.Remove();
            Assert.True(sound.IsDisposed);
        }
        #endregion
    }
}
