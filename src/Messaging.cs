using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;


namespace PingPong
{
    /// <summary>
    /// Shows pop-up message boxes through the Guide. Only one box can be open at a time, so the
    /// options and cancel action of the latest multi-option box are kept in static fields.
    /// </summary>
    public class Messaging
    {
        /// <summary>
        /// Run by MultiSelected when the box is dismissed without choosing a button.
        /// </summary>
        private static Callback mcancel;
        /// <summary>
        /// Indexed by the button number the Guide returns, so its order must match the button
        /// strings.
        /// </summary>
        private static List<MessagingOption> moptions;

        /// <summary>
        /// Shows a box with a single "Okay" button. Null or empty messages are ignored, and so is
        /// any call made while another Guide dialog is visible.
        /// </summary>
        public static void Show(MessageBoxIcon type, string message)
        {
            // Any exception from the Guide is swallowed, so a failed call just shows nothing.
            try
            {
                if (message != null && !message.Equals(""))
                {
                    // Prevent multiple message boxes from being opened at once
                    if (!Guide.IsVisible)
                    {
                        // Prevent more than 255 chars of text being displayed
                        if (message.Length > 255)
                        {
                            // Messages are cut to their first 255 characters, so longer text loses
                            // its end.
                            message = message.Substring(0, 255);
                        }

                        // Determine which type of message box is being displayed
                        switch (type)
                        {
                            // The icon type picks the title. Any value not listed here shows no
                            // box.
                            case MessageBoxIcon.None:
                                Guide.BeginShowMessageBox("Information", message, new string[] { "Okay" }, 0, type, SingleSelected, null);
                                break;
                            case MessageBoxIcon.Warning:
                                Guide.BeginShowMessageBox("Warning", message, new string[] { "Okay" }, 0, type, SingleSelected, null);
                                break;
                            case MessageBoxIcon.Error:
                                Guide.BeginShowMessageBox("Error", message, new string[] { "Okay" }, 0, type, SingleSelected, null);
                                break;
                            case MessageBoxIcon.Alert:
                                Guide.BeginShowMessageBox("Alert", message, new string[] { "Okay" }, 0, type, SingleSelected, null);
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Ends the asynchronous call. The result is ignored because the only button is "Okay".
        /// </summary>
        private static void SingleSelected(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Shows a box with one button per option. Choosing a button runs that option's Callback,
        /// and dismissing the box runs cancel.
        /// </summary>
        public static void Show(MessageBoxIcon type, string message, List<MessagingOption> options, Callback cancel = null)
        {
            try
            {
                if (message != null && !message.Equals(""))
                {
                    // Check no other messages are being displayed
                    if (!Guide.IsVisible)
                    {
                        // Stored only when this box opens, so a call made while a box is open
                        // leaves the open box's options and cancel action alone.
                        moptions = options;
                        mcancel = cancel;

                        // Enforce message length limit
                        if (message.Length > 255)
                        {
                            message = message.Substring(0, 255);
                        }

                        // Retrieve message boxs options
                        string[] strings = new string[options.Count];
                        // Button i takes the text of options[i], so the index returned later maps
                        // straight back to the option.
                        for (int i = 0; i < options.Count; i++)
                        {
                            strings[i] = options[i].Text;
                        }

                        // Display message box
                        switch (type)
                        {
                            // Unknown, the icon of the trial's purchase prompts, is titled as None.
                            case MessageBoxIcon.None:
                            case MessageBoxIcon.Unknown:
                                Guide.BeginShowMessageBox("Information", message, strings, 0, type, MultiSelected, null);
                                break;
                            case MessageBoxIcon.Warning:
                                Guide.BeginShowMessageBox("Warning", message, strings, 0, type, MultiSelected, null);
                                break;
                            case MessageBoxIcon.Error:
                                Guide.BeginShowMessageBox("Error", message, strings, 0, type, MultiSelected, null);
                                break;
                            case MessageBoxIcon.Alert:
                                Guide.BeginShowMessageBox("Alert", message, strings, 0, type, MultiSelected, null);
                                break;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Called when the box closes. A null result means no button was chosen and the cancel
        /// action runs. Otherwise the matching option's Callback runs, if it has one.
        /// </summary>
        private static void MultiSelected(IAsyncResult result)
        {
            int? btn = Guide.EndShowMessageBox(result);

            if (btn != null)
            {
                // Reads the shared static list, which holds the options of the box that was open.
                if (moptions[btn.Value].Callback != null)
                {
                    moptions[btn.Value].Callback();
                }
            }
            else
            {
                if (mcancel != null)
                {
                    mcancel();
                }
            }
        }
    }
}
