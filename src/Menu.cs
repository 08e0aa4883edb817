/*
 * Builds, draws and drives every screen of the game's menu while the game is in its Menu state,
 * and switches the game into and out of play. One instance is made through Create, but the menu
 * state lives in static fields, so the static Show*, Start, Continue and Lock helpers can be
 * called from elsewhere without that instance. SetMenuState rebuilds the label and greying arrays
 * for the chosen screen and resets the selection to 0. Each frame, Update reads all four gamepads,
 * moves the selection or acts on A or B, and then calls Lock so one press gives one action. Draw
 * renders the current labels centred on screen. Trial mode changes the label lists and turns paid
 * features into purchase prompts.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace PingPong
{
    /// <summary>
    /// Update and Draw are the framework's per-frame hooks. Draw needs the sprite batch that
    /// LoadContent creates, so it cannot draw before content is loaded.
    /// </summary>
    public class Menu : DrawableGameComponent
    {
        /// <summary>
        /// Created in LoadContent and used only by Draw.
        /// </summary>
        private SpriteBatch batch;

        /// <summary>
        /// The single instance handed out by Create.
        /// </summary>
        private static Menu menu;
        /// <summary>
        /// The screen currently shown. Update and Draw both branch on it, and only SetMenuState
        /// assigns it, so the labels, greying flags and selection always match it.
        /// </summary>
        private static MenuState state;

        /// <summary>
        /// The trial flag as seen at the end of the previous Update. Update compares it with the
        /// current flag to notice when the game leaves trial mode.
        /// </summary>
        private static bool wastrial;
        /// <summary>
        /// Index of the highlighted entry in texts. Update keeps it between 0 and texts.Length - 1
        /// by wrapping around, and SetMenuState resets it to 0 whenever the screen changes.
        /// </summary>
        private static int cselection;
        /// <summary>
        /// Lines of the help screen. InitHowto fills them once, from the constructor, so their
        /// trial or full wording matches the mode at creation time.
        /// </summary>
        private static string[] howto;
        /// <summary>
        /// Labels of the current screen, in the order the A-button switch in Update expects their
        /// indices.
        /// </summary>
        private static string[] texts;
        /// <summary>
        /// Parallel to texts and always recreated with it, so both have the same length. A true
        /// entry draws that label in gray while it is not selected, which marks features that trial
        /// mode locks.
        /// </summary>
        private static bool[] colors;

        /// <summary>
        /// Gametime value recorded by the last Lock call; the unlock check in Update measures from
        /// it.
        /// </summary>
        private static int timer;
        /// <summary>
        /// While true, Update reads no input at all. The flag is cleared once Gametime has moved
        /// more than 14 past timer.
        /// </summary>
        private static bool locked;

        /// <summary>
        /// The constructor is private, so Create is the only way to get an instance. ShowMainMenu
        /// puts the game into Menu state at low framerate and builds the main-menu labels before
        /// the help text is prepared. Seeding wastrial here keeps the first Update from treating
        /// the current mode as a change.
        /// </summary>
        private Menu() : base(PingPong.Game)
        {
            ShowMainMenu();
            InitHowto();
            wastrial = Guide.IsTrialMode;
        }

        /// <summary>
        /// Builds the menu on the first call; every later call returns the same instance.
        /// </summary>
        public static Menu Create()
        {
            if (menu == null) menu = new Menu();
            return menu;
        }

        protected override void LoadContent()
        {
            // Runs once the graphics device exists, which is why the batch is not created in the
            // constructor.
            batch = new SpriteBatch(GraphicsDevice);
        }

        /// <summary>
        /// Both branches build 12 lines that differ only in the last two. The trial wording says
        /// the ball features need the full version, while the full wording explains how they
        /// reload. Index 1 holds an empty string rather than null, so Draw still counts it as a
        /// line and it leaves a blank gap under the heading.
        /// </summary>
        private void InitHowto()
        {
            if (Guide.IsTrialMode)
            {
                howto = new string[12];
                howto[0] = "H O W   T O   P L A Y   4 D   P I N G - P O N G";
                howto[1] = "";
                howto[2] = "M O V E  Y O U R   S L I D E R   A L O N G    T H E";
                howto[3] = "B O R D E R S   B Y   U S I N G   T H E   L E F T";
                howto[4] = "T H U M B S T I C K   A N D   T R Y   T O   K E E P";
                howto[5] = "T H E   B A L L   I N S I D E   T H E   F I E L D .";
                howto[6] = "P O W E R B A L L S   A R E   T R I G G E R E D   B Y";
                howto[7] = "P R E S S I N G   R T   A N D   B R E A K B A L L S";
                howto[8] = "B Y   P R E S S I N G   L T .   P O W E R B A L L S";
                howto[9] = "A N D   B R E A K B A L L S   A R E   L I M I T E D";
                howto[10] = "A N D   O N L Y   A V A I L A B L E   I N   T H E";
                howto[11] = "F U L L   V E R S I O N   O F   T H E   G A M E .";
            }
            else
            {
                howto = new string[12];
                howto[0] = "H O W   T O   P L A Y   4 D   P I N G - P O N G";
                howto[1] = "";
                howto[2] = "M O V E  Y O U R   S L I D E R   A L O N G    T H E";
                howto[3] = "B O R D E R S   B Y   U S I N G   T H E   L E F T";
                howto[4] = "T H U M B S T I C K   A N D   T R Y   T O   K E E P";
                howto[5] = "T H E   B A L L   I N S I D E   T H E   F I E L D .";
                howto[6] = "P O W E R B A L L S   A R E   T R I G G E R E D   B Y";
                howto[7] = "P R E S S I N G   R T   A N D   B R E A K B A L L S";
                howto[8] = "B Y   P R E S S I N G   L T .   P O W E R B A L L S";
                howto[9] = "A N D   B R E A K B A L L S   A R E   L I M I T E D";
                howto[10] = "B U T   W I L L   B E   S L O W L Y   R E L O A D E D";
                howto[11] = "O N   E A C H   B A L L   C O N T A C T .";
            }
        }

        public override void Draw(GameTime time)
        {
            // The scale matrix lets every position below be given in unscaled layout units. Begin
            // and End run every frame even when nothing is drawn.
            batch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, null, Matrix.CreateScale(PingPong.Scale));

            // Outside the Menu state this component draws nothing.
            if (PingPong.GameState == GameState.Menu)
            {
                // The help screen puts its single button lower, around y 790, and draws the help
                // text above it.
                if (state == MenuState.Howto)
                {
                    // The button list is centred vertically on 790. Entries are 60 apart and the
                    // first sits at 790 - (n-1)*30, so the last sits at 790 + (n-1)*30. With the
                    // single help-screen button, it lands at exactly 790.
                    for (int i = 0; i < texts.Length; i++)
                    {
                        if (i == cselection)
                        {
                            // Subtracting half the measured string width from half the resolution
                            // width centres each label horizontally. The selected entry is drawn
                            // in dark orange.
                            batch.DrawString(PingPong.FontCopy22, texts[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(texts[i]).X * 0.5f, 790 - (texts.Length-1) * 30 + i * 60), Color.DarkOrange);
                        }
                        else
                        {
                            batch.DrawString(PingPong.FontCopy22, texts[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(texts[i]).X * 0.5f, 790 - (texts.Length - 1) * 30 + i * 60), Color.White);
                        }
                    }

                    for (int i = 0; i < howto.Length; i++)
                    {
                        if (howto[i] != null)
                        {
                            if (i == 0)
                            {
                                batch.DrawString(PingPong.FontCopy22, howto[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(howto[i]).X * 0.5f, 600 - (howto.Length-1) * 30 + i * 38), Color.White);
                            }
                            else
                            {
                                batch.DrawString(PingPong.FontCopy20, howto[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy20.MeasureString(howto[i]).X * 0.5f, 600 - (howto.Length-1) * 30 + i * 38), Color.LightGray);
                            }
                        }
                    }
                }
                else
                {
                    // Every other screen centres its list on 540 with the same 60-unit spacing.
                    // For example, the 10 Options entries run from 540 - 270 = 270 down to 540 +
                    // 270 = 810.
                    for (int i = 0; i < texts.Length; i++)
                    {
                        if (i == cselection)
                        {
                            batch.DrawString(PingPong.FontCopy22, texts[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(texts[i]).X * 0.5f, 540 - (texts.Length-1) * 30 + i * 60), Color.DarkOrange);
                        }
                        else
                        {
                            // The selected entry is orange even when it is greyed. Only unselected
                            // entries flagged in colors turn gray.
                            if (colors[i])
                            {
                                batch.DrawString(PingPong.FontCopy22, texts[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(texts[i]).X * 0.5f, 540 - (texts.Length - 1) * 30 + i * 60), Color.Gray);
                            }
                            else
                            {
                                batch.DrawString(PingPong.FontCopy22, texts[i], new Vector2(PingPong.Resolution.X / 2 - PingPong.FontCopy22.MeasureString(texts[i]).X * 0.5f, 540 - (texts.Length - 1) * 30 + i * 60), Color.White);
                            }
                        }
                    }
                }
            }

            batch.End();
            base.Draw(time);
        }

        public override void Update(GameTime time)
        {
            // Input is handled only in the Menu state. The unlock timer and the trial check after
            // this block run every frame regardless.
            if (PingPong.GameState == GameState.Menu)
            {
                // While locked, a held stick or button produces nothing. Once the lock expires, a
                // still-held input acts again, which gives a repeat rate of one step per lock
                // period.
                if (!locked)
                {
                    // Each helper returns the lowest-numbered pad showing that input, or null. The
                    // if-chain below then acts on at most one input per frame: up first, then
                    // down, then A, then B.
                    PlayerIndex? up = Up();
                    PlayerIndex? down = Down();
                    PlayerIndex? a = A();
                    PlayerIndex? b = B();

                    if (up != null)
                    {
                        // On the pause screen, while any pad is involved in the match, only an
                        // involved pad may move the selection. Input from another pad returns at
                        // once, which also skips the unlock and trial checks at the end of Update
                        // for that frame.
                        if (state == MenuState.Game && (PingPong.IsAnyIndexInvolved() && !PingPong.IsIndexInvolved((PlayerIndex)up)))
                        {
                            return;
                        }
                        else
                        {
                            // Moving up from the first entry wraps to the last. For example, with
                            // 5 entries a selection of 0 becomes 4.
                            cselection = (cselection > 0) ? cselection - 1 : texts.Length - 1;
                            Lock();
                            // The help screen has a single entry, so moving there changes nothing,
                            // and the click sound is skipped.
                            if (!(state == MenuState.Howto)) Soundbox.Play("click", 1f, 0f, 0f);
                        }
                    }
                    else if (down != null)
                    {
                        if (state == MenuState.Game && (PingPong.IsAnyIndexInvolved() && !PingPong.IsIndexInvolved((PlayerIndex)down)))
                        {
                            return;
                        }
                        else
                        {
                            // Moving down from the last entry wraps to the first. For example,
                            // with 5 entries a selection of 4 becomes 0.
                            cselection = (cselection < texts.Length - 1) ? cselection + 1 : 0;
                            Lock();
                            if (!(state == MenuState.Howto)) Soundbox.Play("click", 1f, 0f, 0f);
                        }
                    }
                    else if (a != null)
                    {
                        // A is accepted from any pad here. Each handled case calls Lock so the
                        // press acts once. An index with no case does nothing.
                        switch (state)
                        {
                            case MenuState.Main:
                                // In trial mode the main menu has a purchase entry at index 1. The
                                // remaining indices shift, so these cases must follow the label
                                // order set in SetMenuState.
                                if (Guide.IsTrialMode)
                                {
                                    switch (cselection)
                                    {
                                        case 0: SetMenuState(MenuState.Mode); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        // Passes the pressing pad to Tools.Purchase.
                                        case 1: Tools.Purchase((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        case 2: SetMenuState(MenuState.Options); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        case 3: SetMenuState(MenuState.Howto); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        // In trial mode, the exit entry first shows a prompt
                                        // listing the locked features. Its two options are bound
                                        // to PingPong.Purchase and ExitGame, so the game exits
                                        // only if the player picks that option. No click is played
                                        // here.
                                        case 4:
                                            MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                            string text_a = "You did not test the most challenging features yet:\n\n - Powerballs\n - Breakballs\n - Multiball Mode\n\nWould you like to unlock these features for only 80 MP now ?";
                                            List<MessagingOption> options_a = new List<MessagingOption>();
                                                options_a.Add(new MessagingOption("Yes. Unlock the full game.", PingPong.Purchase));
                                                options_a.Add(new MessagingOption("No. Exit the demo game.", this.ExitGame));
                                            Messaging.Show(icon_a, text_a, options_a);
                                            Lock();
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (cselection)
                                    {
                                        case 0: SetMenuState(MenuState.Mode); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        case 1: SetMenuState(MenuState.Options); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        case 2: SetMenuState(MenuState.Howto); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        case 3: Tools.TellFriend((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        // ExitGame saves the settings before asking the game to
                                        // exit.
                                        case 4: this.ExitGame(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    }
                                }
                                break;

                            case MenuState.Mode:
                                if (Guide.IsTrialMode)
                                {
                                    switch (cselection)
                                    {
                                        // Sets PingPong.Goal to match the chosen point mode before
                                        // Start resets the match and switches to play.
                                        case 0: PingPong.Goal = 7; Start(); Lock(); break;
                                        // In trial mode, the 11- and 21-point modes show a
                                        // purchase prompt instead of starting. The pressing pad is
                                        // recorded in PingPong.PurchaseIndex first, for the
                                        // Purchase option to use. Any exception while showing the
                                        // prompt is swallowed, and Lock still runs.
                                        case 1:
                                            try
                                            {
                                                PingPong.PurchaseIndex = (PlayerIndex)a;
                                                MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                                string text_a = "This mode isn't available in the demo version. Do you like to purchase the game (only 80 MP) ?";
                                                List<MessagingOption> options_a = new List<MessagingOption>();
                                                    options_a.Add(new MessagingOption("Purchase", PingPong.Purchase));
                                                    options_a.Add(new MessagingOption("Continue", null));
                                                Messaging.Show(icon_a, text_a, options_a);
                                            }
                                            catch
                                            {
                                            }
                                            Lock();
                                            break;
                                        case 2:
                                            try
                                            {
                                                PingPong.PurchaseIndex = (PlayerIndex)a;
                                                MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                                string text_a = "This mode isn't available in the demo version. Do you like to purchase the game (only 80 MP) ?";
                                                List<MessagingOption> options_a = new List<MessagingOption>();
                                                    options_a.Add(new MessagingOption("Purchase", PingPong.Purchase));
                                                    options_a.Add(new MessagingOption("Continue", null));
                                                Messaging.Show(icon_a, text_a, options_a);
                                            }
                                            catch
                                            {
                                            }
                                            Lock();
                                            break;
                                        // The last Mode entry returns to the main menu and resets
                                        // the selection to 0.
                                        case 3: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    }
                                }
                                else
                                {
                                    switch (cselection)
                                    {
                                        case 0: PingPong.Goal = 7; Start(); Lock(); break;
                                        // The full version maps entries 1 and 2 to goals of 11 and
                                        // 21.
                                        case 1: PingPong.Goal = 11; Start(); Lock(); break;
                                        case 2: PingPong.Goal = 21; Start(); Lock(); break;
                                        case 3: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    }
                                }
                                break;

                            // Each option entry passes its Switch* result to the matching Set*
                            // call. UpdateOptions then rewrites the labels in place. Because
                            // SetMenuState is not called, the selection stays on the entry just
                            // changed.
                            case MenuState.Options:
                                switch (cselection)
                                {
                                    case 0: PingPong.SetSliderDifficulty(PingPong.SwitchDifficulty()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    case 1: PingPong.SetBallSpeed(PingPong.SwitchSpeed()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    case 2: PingPong.SetBallSize(PingPong.SwitchSize()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    case 3: PingPong.SetSliderLength(PingPong.SwitchLength()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    // Entries 4 to 6 are the ones greyed in trial mode. There,
                                    // instead of toggling, they record the pad and show a purchase
                                    // prompt. Lock runs in both branches.
                                    case 4:
                                        if (!Guide.IsTrialMode)
                                        {
                                            PingPong.SetPowerballs(PingPong.SwitchPowerballs()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f);
                                        } else
                                        {
                                            try
                                            {
                                                PingPong.PurchaseIndex = (PlayerIndex)a;
                                                MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                                string text_a = "Powerballs aren't available in the demo version. Do you like to purchase the game (only 80 MP) ?";
                                                List<MessagingOption> options_a = new List<MessagingOption>();
                                                    options_a.Add(new MessagingOption("Purchase", PingPong.Purchase));
                                                    options_a.Add(new MessagingOption("Continue", null));
                                                Messaging.Show(icon_a, text_a, options_a);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        Lock(); break;
                                    case 5:
                                        if (!Guide.IsTrialMode)
                                        {
                                            PingPong.SetBreakballs(PingPong.SwitchBreakballs()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f);
                                        }
                                        else
                                        {
                                            try
                                            {
                                                PingPong.PurchaseIndex = (PlayerIndex)a;
                                                MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                                string text_a = "Breakballs aren't available in the demo version. Do you like to purchase the game (only 80 MP) ?";
                                                List<MessagingOption> options_a = new List<MessagingOption>();
                                                    options_a.Add(new MessagingOption("Purchase", PingPong.Purchase));
                                                    options_a.Add(new MessagingOption("Continue", null));
                                                Messaging.Show(icon_a, text_a, options_a);
                                            }
                                            catch
                                            {
                                            }
                                        }
                                        Lock(); break;
                                    case 6:
                                        if (!Guide.IsTrialMode)
                                        {
                                            PingPong.SetMultiballs(PingPong.SwitchMultiballs()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f);
                                        }
                                        else
                                        {
                                            PingPong.PurchaseIndex = (PlayerIndex)a;
                                            MessageBoxIcon icon_a = MessageBoxIcon.Unknown;
                                            string text_a = "Multiball mode isn't available in the demo version. Do you like to purchase the game (only 80 MP) ?";
                                            List<MessagingOption> options_a = new List<MessagingOption>();
                                                options_a.Add(new MessagingOption("Purchase", PingPong.Purchase));
                                                options_a.Add(new MessagingOption("Continue", null));
                                            Messaging.Show(icon_a, text_a, options_a);
                                        }
                                        Lock(); break;
                                    // Vibration and sound effects can be toggled in both trial and
                                    // full mode.
                                    case 7: PingPong.SetVibration(PingPong.SwitchVibration()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    case 8: PingPong.SetSoundFX(PingPong.SwitchSoundFX()); UpdateOptions(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                    // Saves all nine settings before returning to the main menu. B
                                    // on this screen does the same.
                                    case 9: 
                                        PingPong.Storage.SaveGameData(PingPong.Speed, PingPong.Size, PingPong.Length, PingPong.Difficulty,
                                            PingPong.Powerballs, PingPong.Breakballs, PingPong.Multiballs, PingPong.Vibration, PingPong.SoundFX);
                                        SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock();
                                        break;
                                }
                            break;

                            // The help screen's only entry returns to the main menu.
                            case MenuState.Howto:
                                switch (cselection)
                                {
                                    case 0: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                }
                                break;

                            // The pause menu's indices depend on trial mode and on whether any pad
                            // is involved. They must line up with the four label lists built for
                            // MenuState.Game in SetMenuState.
                            case MenuState.Game:

                                if (Guide.IsTrialMode)
                                {
                                    if (PingPong.IsAnyIndexInvolved())
                                    {
                                        switch (cselection)
                                        {
                                            // Lock is set before Continue re-enables the balls and
                                            // resumes play, so the same press is not read again.
                                            case 0: Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 1: PingPong.Reset(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            // LEAVE hands the pressing pad's slider to the
                                            // computer, then resumes play for the others.
                                            case 2: PingPong.SetComputerSlider((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            // Purchase stays in the menu, so there is no Continue
                                            // here.
                                            case 3: Tools.Purchase((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                            // Going to the main menu first gives every slider to
                                            // the computer. Showing the main menu then clears
                                            // PingPong.HasStarted.
                                            case 4: PingPong.SetComputerSliderForAll(); SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        }
                                    } else
                                    {
                                        switch (cselection)
                                        {
                                            case 0: Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 1: PingPong.Reset(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 2: Tools.Purchase((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                            case 3: PingPong.SetComputerSliderForAll(); SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    if (PingPong.IsAnyIndexInvolved())
                                    {
                                        switch (cselection)
                                        {
                                            case 0: Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 1: PingPong.Reset(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 2: PingPong.SetComputerSlider((PlayerIndex)a); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 3: PingPong.SetComputerSliderForAll(); SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        }
                                    }
                                    else
                                    {
                                        switch (cselection)
                                        {
                                            case 0: Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 1: PingPong.Reset(); Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                                            case 2: PingPong.SetComputerSliderForAll(); SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                        }
                                    }
                                }
                            break;

                            case MenuState.Ended:
                                switch (cselection)
                                {
                                    // Restart gives every slider to the computer, resets, and
                                    // clears Honoring and HasStarted before Start. Start calls
                                    // PingPong.Reset once more.
                                    case 0: PingPong.SetComputerSliderForAll(); PingPong.Reset(); Soundbox.Play("click", 1f, -1f, 0f); PingPong.Honoring = false; PingPong.HasStarted = false; Start(); Lock(); break;
                                    // Returning to the main menu from the end screen also clears
                                    // the Honoring flag that ShowEndedMenu set.
                                    case 1: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); PingPong.Honoring = false; Lock(); break;
                                }
                                break;
                        }
                    }
                    else
                    {
                        // B backs out of a screen. The pad check applies on every screen here, not
                        // only the pause menu. Main and Ended have no B case, so B does nothing
                        // there.
                        if (b != null)
                        {
                            if (PingPong.IsAnyIndexInvolved() && !PingPong.IsIndexInvolved((PlayerIndex)b))
                            {
                                return;
                            }

                            switch (state)
                            {
                                // Saves settings exactly as the last Options entry does before
                                // returning to the main menu.
                                case MenuState.Options: PingPong.Storage.SaveGameData(PingPong.Speed, PingPong.Size, PingPong.Length, PingPong.Difficulty, PingPong.Powerballs, PingPong.Breakballs, PingPong.Multiballs, PingPong.Vibration, PingPong.SoundFX); SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                case MenuState.Mode: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                case MenuState.Howto: SetMenuState(MenuState.Main); Soundbox.Play("click", 1f, -1f, 0f); Lock(); break;
                                // B on the pause menu resumes play, like CONTINUE.
                                case MenuState.Game: Soundbox.Play("click", 1f, -1f, 0f); Lock(); Continue(); break;
                            }
                        }
                    }
                }
            }

            // The lock expires once more than 14 Gametime units have passed. For example, a Lock
            // at 100 stays in force through 114 and clears at 115. The check runs outside the Menu
            // state too, so a lock set while starting a match expires during play.
            if (PingPong.Gametime - timer > 14) Unlock();

            if (PingPong.GameState == GameState.Menu)
            {
                // Only the change from trial to full triggers a rebuild. SetMenuState(state)
                // recreates the current screen without the trial entries and greying, and resets
                // the selection to 0. Since wastrial is updated every frame below, a change is
                // acted on only if it is seen while in the Menu state.
                if (wastrial != Guide.IsTrialMode) if (wastrial) SetMenuState(state);
            }
            wastrial = Guide.IsTrialMode;

            base.Update(time);
        }

        /// <summary>
        /// Public, so other code can suppress menu input for the same period. It restarts the
        /// period from the current Gametime.
        /// </summary>
        public static void Lock()
        {
            locked = true;
            timer = PingPong.Gametime;
        }

        /// <summary>
        /// Called only from the timer check in Update.
        /// </summary>
        private static void Unlock()
        {
            locked = false;
        }

        /// <summary>
        /// Sets the Menu state and low framerate before building the main screen. Building that
        /// screen also clears PingPong.HasStarted.
        /// </summary>
        public static void ShowMainMenu()
        {
            PingPong.GameState = GameState.Menu;
            PingPong.SetFramerate(Framerate.Low);
            SetMenuState(MenuState.Main);
        }

        /// <summary>
        /// Disables the balls before showing the pause menu. Continue re-enables them.
        /// </summary>
        public static void ShowGameMenu()
        {
            PingPong.SetBallsEnabled(false);
            PingPong.GameState = GameState.Menu;
            PingPong.SetFramerate(Framerate.Low);
            SetMenuState(MenuState.Game);
        }

        /// <summary>
        /// Sets Honoring while the end screen is up. Both end-screen choices clear it.
        /// </summary>
        public static void ShowEndedMenu()
        {
            PingPong.SetBallsEnabled(false);
            PingPong.GameState = GameState.Menu;
            PingPong.SetFramerate(Framerate.Low);
            PingPong.Honoring = true;
            SetMenuState(MenuState.Ended);
        }

        /// <summary>
        /// Begins a match from scratch through PingPong.Reset and switches to Playing at high
        /// framerate.
        /// </summary>
        public static void Start()
        {
            PingPong.Reset();
            PingPong.GameState = GameState.Playing;
            PingPong.SetFramerate(Framerate.High);
        }

        /// <summary>
        /// Resumes the current match without resetting it. It re-enables the balls that
        /// ShowGameMenu disabled.
        /// </summary>
        public static void Continue()
        {
            PingPong.SetBallsEnabled(true);
            PingPong.GameState = GameState.Playing;
            PingPong.SetFramerate(Framerate.High);
        }

        /// <summary>
        /// Each case allocates fresh texts and colors arrays of equal length, so Draw's colors[i]
        /// lookup stays in range. Resetting the selection to 0 keeps it valid for the new, possibly
        /// shorter list.
        /// </summary>
        private static void SetMenuState(MenuState pstate)
        {
            state = pstate;

            cselection = 0;

            switch (state)
            {
                case MenuState.Main:
                    if (Guide.IsTrialMode)
                    {
                        texts = new string[5];
                        colors = new bool[5];
                        texts[0] = "S T A R T   G A M E";
                        texts[1] = "P U R C H A S E   G A M E";
                        texts[2] = "O P T I O N S";
                        texts[3] = "H O W   T O   P L A Y";
                        texts[4] = "E X I T   G A M E";
                    }
                    else
                    {
                        texts = new string[5];
                        colors = new bool[5];
                        texts[0] = "S T A R T   G A M E";
                        texts[1] = "O P T I O N S";
                        texts[2] = "H O W   T O   P L A Y";
                        texts[3] = "T E L L   A   F R I E N D";
                        texts[4] = "E X I T   G A M E";
                    }
                    // Showing the main menu always clears HasStarted, whichever path leads here.
                    PingPong.HasStarted = false;
                break;

                case MenuState.Mode:
                    texts = new string[4];
                    colors = new bool[4];
                    texts[0] = "7 - P O I N T   M O D E";
                    texts[1] = "11 - P O I N T   M O D E";
                    texts[2] = "21 - P O I N T   M O D E";
                    texts[3] = "M A I N   M E N U";
                    // In trial mode the 11- and 21-point entries are greyed. Update turns them
                    // into purchase prompts.
                    if (Guide.IsTrialMode)
                    {
                        colors[1] = true;
                        colors[2] = true;
                    }
                break;

                case MenuState.Options:
                    // Options has 10 entries. The arrays are created empty and filled by
                    // UpdateOptions.
                    texts = new string[10];
                    colors = new bool[10];
                    UpdateOptions();
                break;

                case MenuState.Howto:
                    texts = new string[1];
                    colors = new bool[1];
                    texts[0] = "M A I N   M E N U";
                break;

                case MenuState.Game:
                    // The pause list is chosen when the screen is built. It adds LEAVE only while
                    // some pad is involved, and PURCHASE only in trial mode, giving 3 to 5
                    // entries.
                    if (Guide.IsTrialMode)
                    {
                        if (PingPong.IsAnyIndexInvolved())
                        {
                            texts = new string[5];
                            colors = new bool[5];
                            texts[0] = "C O N T I N U E";
                            texts[1] = "R E S T A R T";
                            texts[2] = "L E A V E";
                            texts[3] = "P U R C H A S E";
                            texts[4] = "M A I N   M E N U";
                        }
                        else
                        {
                            texts = new string[4];
                            colors = new bool[4];
                            texts[0] = "C O N T I N U E";
                            texts[1] = "R E S T A R T";
                            texts[2] = "P U R C H A S E";
                            texts[3] = "M A I N   M E N U";
                        }
                    }
                    else
                    {
                        if (PingPong.IsAnyIndexInvolved())
                        {
                            texts = new string[4];
                            colors = new bool[4];
                            texts[0] = "C O N T I N U E";
                            texts[1] = "R E S T A R T";
                            texts[2] = "L E A V E";
                            texts[3] = "M A I N   M E N U";
                        }
                        else
                        {
                            texts = new string[3];
                            colors = new bool[3];
                            texts[0] = "C O N T I N U E";
                            texts[1] = "R E S T A R T";
                            texts[2] = "M A I N   M E N U";
                        }
                    }
                break;

                case MenuState.Ended:
                    // The end screen offers only restart or main menu.
                    texts = new string[2];
                    colors = new bool[2];
                    texts[0] = "R E S T A R T";
                    texts[1] = "M A I N   M E N U";
                break;
            }
        }

        /// <summary>
        /// An instance method, so it can be passed as a message-box option callback. Settings are
        /// saved before exiting.
        /// </summary>
        private void ExitGame()
        {
            PingPong.Storage.SaveGameData(PingPong.Speed, PingPong.Size, PingPong.Length, PingPong.Difficulty, PingPong.Powerballs, PingPong.Breakballs, PingPong.Multiballs, PingPong.Vibration, PingPong.SoundFX);
            PingPong.Game.Exit();
        }

        /// <summary>
        /// Checks pads One to Four in order and returns the first with A pressed. For example, if
        /// pads Two and Four are both pressed, it returns Two.
        /// </summary>
        private static PlayerIndex? A()
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.A == ButtonState.Pressed) return PlayerIndex.One;
            if (GamePad.GetState(PlayerIndex.Two).Buttons.A == ButtonState.Pressed) return PlayerIndex.Two;
            if (GamePad.GetState(PlayerIndex.Three).Buttons.A == ButtonState.Pressed) return PlayerIndex.Three;
            if (GamePad.GetState(PlayerIndex.Four).Buttons.A == ButtonState.Pressed) return PlayerIndex.Four;
            return null;
        }

        /// <summary>
        /// Same order and rule as A, for the B button.
        /// </summary>
        private static PlayerIndex? B()
        {
            if (GamePad.GetState(PlayerIndex.One).Buttons.B == ButtonState.Pressed) return PlayerIndex.One;
            if (GamePad.GetState(PlayerIndex.Two).Buttons.B == ButtonState.Pressed) return PlayerIndex.Two;
            if (GamePad.GetState(PlayerIndex.Three).Buttons.B == ButtonState.Pressed) return PlayerIndex.Three;
            if (GamePad.GetState(PlayerIndex.Four).Buttons.B == ButtonState.Pressed) return PlayerIndex.Four;
            return null;
        }

        /// <summary>
        /// Counts the D-pad or a left-stick tilt above 0.75 as up. Small stick drift does not move
        /// the selection.
        /// </summary>
        private static PlayerIndex? Up()
        {
            if (GamePad.GetState(PlayerIndex.One).DPad.Up == ButtonState.Pressed || GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y > 0.75f) return PlayerIndex.One;
            if (GamePad.GetState(PlayerIndex.Two).DPad.Up == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.Y > 0.75f) return PlayerIndex.Two;
            if (GamePad.GetState(PlayerIndex.Three).DPad.Up == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.Y > 0.75f) return PlayerIndex.Three;
            if (GamePad.GetState(PlayerIndex.Four).DPad.Up == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.Y > 0.75f) return PlayerIndex.Four;
            return null;
        }

        /// <summary>
        /// Mirror of Up: the D-pad, or a stick Y below -0.75, counts as down.
        /// </summary>
        private static PlayerIndex? Down()
        {
            if (GamePad.GetState(PlayerIndex.One).DPad.Down == ButtonState.Pressed || GamePad.GetState(PlayerIndex.One).ThumbSticks.Left.Y < -0.75f) return PlayerIndex.One;
            if (GamePad.GetState(PlayerIndex.Two).DPad.Down == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Two).ThumbSticks.Left.Y < -0.75f) return PlayerIndex.Two;
            if (GamePad.GetState(PlayerIndex.Three).DPad.Down == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Three).ThumbSticks.Left.Y < -0.75f) return PlayerIndex.Three;
            if (GamePad.GetState(PlayerIndex.Four).DPad.Down == ButtonState.Pressed || GamePad.GetState(PlayerIndex.Four).ThumbSticks.Left.Y < -0.75f) return PlayerIndex.Four;
            return null;
        }

        /// <summary>
        /// Writes into the existing arrays, so it needs the 10-entry arrays that only the Options
        /// screen creates. Each label reads its current value from PingPong.
        /// </summary>
        private static void UpdateOptions()
        {
            texts[0] = "D I F F I C U L T Y :   " + GetDifficultyString(PingPong.Difficulty);
            texts[1] = "S P E E D :   " + GetSpeedString(PingPong.Speed);
            texts[2] = "B A L L S :   " + GetBallString(PingPong.Size);
            texts[3] = "S L I D E R S :   " + GetLengthString(PingPong.Length);
            texts[4] = "P O W E R B A L L S :   " + GetOnOffString(PingPong.Powerballs);
            texts[5] = "B R E A K B A L L S :   " + GetOnOffString(PingPong.Breakballs);
            texts[6] = "M U L T I B A L L S :   " + GetOnOffString(PingPong.Multiballs);
            texts[7] = "V I B R A T I O N S :   " + GetOnOffString(PingPong.Vibration);
            texts[8] = "S O U N D - F X :   " + GetOnOffString(PingPong.SoundFX);
            texts[9] = "M A I N   M E N U";
            // Greys the powerball, breakball and multiball entries in trial mode. In full mode the
            // flags stay false from array creation.
            if (Guide.IsTrialMode)
            {
                colors[4] = true;
                colors[5] = true;
                colors[6] = true;
            }
        }

        /// <summary>
        /// Maps the slider Level to a size word. Easy gives the longest slider, and any other Level
        /// value falls through to the final return.
        /// </summary>
        private static string GetLengthString(Level level)
        {
            switch (level)
            {
                case Level.Easy: return "H U G E";
                case Level.Medium: return "L O N G";
                case Level.Hard: return "S H O R T";
                case Level.Impossible: return "T I N Y";
            }
            return "";
        }

        /// <summary>
        /// Maps the ball-speed Level to a word, from slowest at Easy to fastest at Impossible.
        /// </summary>
        private static string GetSpeedString(Level level)
        {
            switch (level)
            {
                case Level.Easy: return "L E I S U R E L Y";
                case Level.Medium: return "S L O W";
                case Level.Hard: return "F A S T";
                case Level.Impossible: return "L I G H T";
            }
            return "";
        }

        /// <summary>
        /// Maps the ball-size Level to a word, with Easy giving the smallest ball.
        /// </summary>
        private static string GetBallString(Level level)
        {
            switch (level)
            {
                case Level.Easy: return "T I N Y";
                case Level.Medium: return "N O R M A L";
                case Level.Hard: return "L A R G E";
                case Level.Impossible: return "S E N I O R";
            }
            return "";
        }

        /// <summary>
        /// Maps the difficulty Level directly to its own name.
        /// </summary>
        private static string GetDifficultyString(Level level)
        {
            switch (level)
            {
                case Level.Easy: return "E A S Y";
                case Level.Medium: return "M E D I U M";
                case Level.Hard: return "H A R D";
                case Level.Impossible: return "I M P O S S I B L E";
            }
            return "";
        }

        private static string GetOnOffString(bool on)
        {
            if (on) return "O N";
            return "O F F";
        }

        /// <summary>
        /// Lets other code see whether menu input is currently suppressed.
        /// </summary>
        public static bool Locked
        {
            get
            {
                return locked;
            }
        }
    }
}
