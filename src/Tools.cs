/*
 * Static helpers for a multi-ball paddle game: random numbers, 2D distance, array copies,
 * bounce-direction correction, and a simple AI step that moves a paddle toward the nearest ball.
 * Two text helpers build tally strings of tildes or bars for small counts. The remaining methods
 * drive the XNA Guide: each spins until the Guide is no longer visible before opening marketplace,
 * sign-in or message-compose screens, and either reports exceptions through Messaging or swallows
 * them. The only shared state is the single Random instance.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace PingPong
{
    public class Tools
    {
        /// <summary>
        /// Shared by both RandomBetween overloads; reusing one instance avoids the repeated seeds
        /// that fresh Random objects created in quick succession can get.
        /// </summary>
        private static Random random = new Random();
        /// <summary>
        /// max is exclusive, as with Random.Next, so RandomBetween(0, 2) yields 0 or 1; min greater
        /// than max throws ArgumentOutOfRangeException.
        /// </summary>
        public static int RandomBetween(int min, int max)
        {
            return random.Next(min, max);
        }

        /// <summary>
        /// Scales NextDouble's value in [0, 1) onto the range, e.g. min 2, max 6 and a draw of 0.25
        /// give 2 + 0.25 * 4 = 3.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// The int overload with max 2 returns 0 or 1 with equal odds, so -1 and 1 are equally
        /// likely.
        /// </summary>
        public static int RandomSign()
        {
            if (Tools.RandomBetween(0, 2) == 0)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Euclidean distance computed in double and narrowed to float, e.g. (0,0) and (3,4) give
        /// 5.
        /// </summary>
        public static float Distance2D(Vector2 p1, Vector2 p2)
        {
            return (float)Math.Sqrt(Math.Pow(p1.X - p2.X, 2) + Math.Pow(p1.Y - p2.Y, 2));
        }

        /// <summary>
        /// Assigns each element of root into the matching slot of copy without allocating; returns
        /// false and leaves copy untouched when either array is null or their lengths differ.
        /// </summary>
        public static bool CopyBallArray(ref Ball[] root, ref Ball[] copy)
        {
            if (root == null || copy == null || root.Length != copy.Length)
            {
                return false;
            }
            for (int i = 0; i < root.Length; i++)
            {
                copy[i] = root[i];
            }
            return true;
        }

        /// <summary>
        /// Same contract as CopyBallArray, for floats.
        /// </summary>
        public static bool CopyFloatArray(ref float[] root, ref float[] copy)
        {
            if (root == null || copy == null || root.Length != copy.Length)
            {
                return false;
            }
            for (int i = 0; i < root.Length; i++)
            {
                copy[i] = root[i];
            }
            return true;
        }

        /// <summary>
        /// When horizontal, only Y signs are compared; if direction2 has the same vertical sign as
        /// direction1, its Y is negated, otherwise direction2 is returned unchanged. Example:
        /// direction1 (1,-2), direction2 (3,-1), horizontal gives (3,1). Otherwise the same test
        /// applies to X. Math.Sign of 0 is 0, so two zero components count as matching.
        /// </summary>
        public static Vector2 ValidateDirection(ref Vector2 direction1, ref Vector2 direction2, bool horizontal)
        {
            if (horizontal)
            {
                if (Math.Sign(direction1.Y) == Math.Sign(direction2.Y))
                {
                    return new Vector2(direction2.X, -direction2.Y);
                }
            }
            else if (Math.Sign(direction1.X) == Math.Sign(direction2.X))
            {
                return new Vector2(-direction2.X, direction2.Y);
            }
            return direction2;
        }

        /// <summary>
        /// Moves position by one speed step along a single axis: it samples a point variance.X
        /// before and variance.Y after the position, and steps toward whichever sample is nearer
        /// the ball. Example: X 100, variance (10,10), ball at X 130; left (90) is farther than
        /// right (110), so X becomes 100 + speed. Equal distances leave position unchanged.
        /// </summary>
        public static void PredictMove(ref Ball nearestball, ref Vector2 position, ref Vector2 variance, ref float speed, bool horizontal)
        {
            if (horizontal)
            {
                Vector2 left = new Vector2(position.X - variance.X, position.Y);
                Vector2 right = new Vector2(position.X + variance.Y, position.Y);
                if (Tools.Distance2D(left, nearestball.Position) > Tools.Distance2D(right, nearestball.Position))
                {
                    position.X += speed;
                }
                else if (Tools.Distance2D(left, nearestball.Position) < Tools.Distance2D(right, nearestball.Position))
                {
                    position.X -= speed;
                }
                // Horizontal paddles stop here; the vertical branch below runs only when
                // horizontal is false.
                return;
            }
            Vector2 up = new Vector2(position.X, position.Y - variance.X);
            Vector2 down = new Vector2(position.X, position.Y + variance.Y);
            if (Tools.Distance2D(up, nearestball.Position) > Tools.Distance2D(down, nearestball.Position))
            {
                position.Y += speed;
            }
            else if (Tools.Distance2D(up, nearestball.Position) < Tools.Distance2D(down, nearestball.Position))
            {
                position.Y -= speed;
            }
        }

        /// <summary>
        /// Builds a fresh eight-slot array. Its earlier slots take the caller's elements shifted
        /// down by one, and its last slot holds position. It then replaces the caller's reference
        /// with it. The caller's array must have at most eight elements, or result[i - 1] goes out
        /// of range.
        /// </summary>
        public static void InsertArray(ref Vector2[] array, ref Vector2 position)
        {
            Vector2[] result = new Vector2[8];
            for (int i = array.Length - 1; i > 0; i--)
            {
                if (i - 1 >= 0)
                {
                    result[i - 1] = array[i];
                    array[i] = position;
                }
            }
            result[7] = position;
            array = result;
        }

        /// <summary>
        /// Returns amount tildes separated by single spaces for 0 to 7, e.g. 3 gives "~ ~ ~". Any
        /// other value, including negatives, gives an empty string.
        /// </summary>
        public static string GetSquares(int amount)
        {
            switch (amount)
            {
                case 0:
                    return "";
                case 1:
                    return "~";
                case 2:
                    return "~ ~";
                case 3:
                    return "~ ~ ~";
                case 4:
                    return "~ ~ ~ ~";
                case 5:
                    return "~ ~ ~ ~ ~";
                case 6:
                    return "~ ~ ~ ~ ~ ~";
                case 7:
                    return "~ ~ ~ ~ ~ ~ ~";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Returns amount bars separated by single spaces for 0 to 15. Any other value gives an
        /// empty string.
        /// </summary>
        public static string GetLines(int amount)
        {
            switch (amount)
            {
                case 0:
                    return "";
                case 1:
                    return "|";
                case 2:
                    return "| |";
                case 3:
                    return "| | |";
                case 4:
                    return "| | | |";
                case 5:
                    return "| | | | |";
                case 6:
                    return "| | | | | |";
                case 7:
                    return "| | | | | | |";
                case 8:
                    return "| | | | | | | |";
                case 9:
                    return "| | | | | | | | |";
                case 10:
                    return "| | | | | | | | | |";
                case 11:
                    return "| | | | | | | | | | |";
                case 12:
                    return "| | | | | | | | | | | |";
                case 13:
                    return "| | | | | | | | | | | | |";
                case 14:
                    return "| | | | | | | | | | | | | |";
                case 15:
                    return "| | | | | | | | | | | | | | |";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Acts only in trial mode. A controller whose gamer may buy content gets the marketplace;
        /// otherwise a message offers a Sign-In option that calls ShowSignIn. Marketplace errors
        /// are shown as warnings, and every other exception is swallowed by the outer catches.
        /// </summary>
        public static void Purchase(PlayerIndex cindex)
        {
            try
            {
                if (Guide.IsTrialMode)
                {
                    try
                    {
                        if (HasPurchasePrivileges(cindex))
                        {
                            try
                            {
                                // Guide calls made while the Guide is showing throw, so this spins
                                // until it closes.
                                while (Guide.IsVisible)
                                {
                                }
                                Guide.ShowMarketplace(cindex);
                            }
                            catch (Exception ex)
                            {
                                Messaging.Show(MessageBoxIcon.Warning, ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                while (Guide.IsVisible)
                                {
                                }
                                List<MessagingOption> opts = new List<MessagingOption>();
                                opts.Add(new MessagingOption("Sign-In", ShowSignIn));
                                opts.Add(new MessagingOption("Cancel", null));
                                Messaging.Show(MessageBoxIcon.None, "Your controller does not have a profile signed-in or the signed-in profile is not allowed to purchase online content. Try to sign-in a valid live profile.", opts, null);
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// True only when a signed-in gamer on this controller index has AllowPurchaseContent. No
        /// match, or any exception while enumerating, yields false.
        /// </summary>
        private static bool HasPurchasePrivileges(PlayerIndex index)
        {
            try
            {
                foreach (SignedInGamer gamer in Gamer.SignedInGamers)
                {
                    if (gamer.PlayerIndex == index && gamer.Privileges.AllowPurchaseContent)
                    {
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        private static void ShowSignIn()
        {
            try
            {
                while (Guide.IsVisible)
                {
                }
                // Requests a single sign-in pane without restricting it to online profiles; any
                // failure is shown as a warning.
                Guide.ShowSignIn(1, false);
            }
            catch (Exception ex)
            {
                Messaging.Show(MessageBoxIcon.Warning, ex.Message);
            }
        }

        /// <summary>
        /// Opens the compose-message screen with preset text for this controller.
        /// </summary>
        public static void TellFriend(PlayerIndex index)
        {
            try
            {
                while (Guide.IsVisible)
                {
                }
                try
                {
                    Guide.ShowComposeMessage(index, "Please check out 4D Ping-Pong on Xbox Live Indie Games. It's an addicting four player ping-pong game for only 80 MP.", null);
                }
                catch (GamerPrivilegeException ex)
                {
                    List<MessagingOption> opts = new List<MessagingOption>();
                    opts.Add(new MessagingOption("Sign-In", ShowSignIn));
                    opts.Add(new MessagingOption("Continue", null));
                    Messaging.Show(MessageBoxIcon.None, ex.Message, opts, null);
                }
                catch (Exception ex)
                {
                    Messaging.Show(MessageBoxIcon.Warning, ex.Message);
                }
            }
            catch
            {
            }
        }
    }
}
