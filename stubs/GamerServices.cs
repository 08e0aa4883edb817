// Stand-in for Xbox LIVE (XNA's Microsoft.Xna.Framework.GamerServices), which MonoGame does not
// serve. It is not a rebuild of the service: nobody is ever signed in, nothing can be bought and
// the copy always answers as an unpaid trial. Message boxes are printed on standard output and
// answered from standard input. Only the members that the game calls are here.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Icons of a message box; the game picks the box's title by them.
    /// </summary>
    public enum MessageBoxIcon { None, Error, Warning, Alert, Unknown }

    /// <summary>
    /// The system guide: trial state, message boxes, marketplace, sign-in and messages.
    /// </summary>
    public static class Guide
    {
        #region Variables
        private static volatile bool visible; // A message box is open.
        #endregion

        #region Trial
        /// <summary>
        /// True, the answer of an unpaid copy. Only a test's own call sets it; the game never does.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;
        #endregion

        #region Message boxes
        /// <summary>
        /// True while a message box is open. Read fresh on every call, since other threads spin on it.
        /// </summary>
        public static bool IsVisible
        {
            get { return visible; }
        }

        /// <summary>
        /// Prints the box and reads the answer on a thread of its own: a button's number chooses it,
        /// an empty line, any other text or the end of input closes the box with no choice. Then the
        /// box closes and the callback runs.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, string[] buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            // Only one box at a time.
            if (visible) throw new InvalidOperationException("A message box is already open.");
            visible = true;

            // Print the box.
            Console.WriteLine("[" + title + "] " + text);
            for (int i = 0; i < buttons.Length; i++)
            {
                Console.WriteLine("  " + (i + 1) + ". " + buttons[i]);
            }

            // Read the answer, then close the box and run the callback.
            Task<int?> task = Task.Factory.StartNew(s =>
            {
                string line = Console.In.ReadLine();
                int number;
                if (line != null && int.TryParse(line.Trim(), out number) && number >= 1 && number <= buttons.Length)
                    return (int?)(number - 1);
                return null;
            }, state, CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            task.ContinueWith(t =>
            {
                visible = false;
                if (callback != null) callback(t);
            });
            return task;
        }

        /// <summary>
        /// Returns the index of the chosen button, or null when the box was closed with no choice.
        /// </summary>
        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Task<int?>)result).Result;
        }
        #endregion

        #region Marketplace, sign-in and messages
        /// <summary>
        /// Nothing is bought: the copy stays a trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Nobody gets signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
        }

        /// <summary>
        /// Throws, as the service does for a player with no signed-in profile, which is every player.
        /// </summary>
        public static void ShowComposeMessage(PlayerIndex player, string text, object recipients)
        {
            throw new GamerPrivilegeException("No profile is signed in on this controller. Sign in to send messages.");
        }
        #endregion
    }

    /// <summary>
    /// A player on the service.
    /// </summary>
    public class Gamer
    {
        /// <summary>
        /// The signed-in players: none.
        /// </summary>
        public static SignedInGamer[] SignedInGamers
        {
            get { return new SignedInGamer[0]; }
        }
    }

    /// <summary>
    /// A signed-in player; never made, since nobody signs in.
    /// </summary>
    public class SignedInGamer : Gamer
    {
        private SignedInGamer() { }

        public PlayerIndex PlayerIndex { get; }

        public GamerPrivileges Privileges { get; }
    }

    /// <summary>
    /// What a signed-in player may do.
    /// </summary>
    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; }
    }

    /// <summary>
    /// Thrown for a player who lacks the privilege that a call needs.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException(string message) : base(message) { }
    }

    /// <summary>
    /// The component that runs the service; here it has nothing to run.
    /// </summary>
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
