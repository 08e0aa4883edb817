namespace PingPong
{
    /// <summary>
    /// Messaging option structure that holds text and a callback function for the option.
    /// </summary>
    public class MessagingOption
    {
        #region Variables
        /// <summary>
        /// Fixed at construction; the class exposes no setter.
        /// </summary>
        private string text; // Option text.

        private Callback callback; // Callback function for option.
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new messaging option.
        /// </summary>
        /// <param name="text">Text of option.</param>
        /// <param name="callback">Callback function for option.</param>
        public MessagingOption(string text, Callback callback)
        {
            // Both values are stored as given, so a null callback stays null and is handed back by
            // Callback.
            this.text = text;
            this.callback = callback;
        }
        #endregion
        #region Get/Set
        /// <summary>
        /// Text of option.
        /// </summary>
        public string Text { get { return text; } }

        /// <summary>
        /// Callback function of option.
        /// </summary>
        public Callback Callback { get { return callback; } }
        #endregion
    }
}
