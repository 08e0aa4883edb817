/*
 * Loads a fixed set of named sound effects once into a static dictionary and plays or wraps them
 * by name. Create must run before Play or CreateSound, because both index the dictionary that the
 * private constructor fills. Play stays silent until Enabled is set true.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;


namespace PingPong
{
    public class Soundbox
    {
        /// <summary>
        /// This static bool starts false, so Play does nothing until Enabled is assigned true;
        /// CreateSound ignores the flag.
        /// </summary>
        private static bool enabled;

        private Soundbox(ContentManager content)
        {
            this.content = content;
            sounds = new Dictionary<string, SoundEffect>();

            // Menu
            AddSound("click", "sounds\\click");
            AddSound("dong", "sounds\\dong");

            // Lobby
            AddSound("join", "sounds\\join");
            AddSound("beep", "sounds\\beep");
            AddSound("loading", "sounds\\loading");

            // Game
            AddSound("powerball", "sounds\\powerball");
            AddSound("breakball", "sounds\\breakball");
            AddSound("gameover", "sounds\\gameover");
            AddSound("xtralive", "sounds\\xtralive");
            AddSound("winner_green", "sounds\\winner_green");
            AddSound("winner_red", "sounds\\winner_red");
            AddSound("winner_yellow", "sounds\\winner_yellow");
            AddSound("winner_blue", "sounds\\winner_blue");
        }

        // Sound variables
        private ContentManager content;
        private static Soundbox soundbox;

        private static Dictionary<string, SoundEffect> sounds;

        /// <summary>
        /// Later calls are ignored, even when they pass a different ContentManager.
        /// </summary>
        public static void Create(ContentManager content)
        {
            if (soundbox == null)
            {
                soundbox = new Soundbox(content);
            }
        }

        private void AddSound(string name, string filepath)
        {
            // Dictionary.Add throws on a repeated name.
            sounds.Add(name, content.Load<SoundEffect>(filepath));
        }

        public static Sound CreateSound(string tag)
        {
            // An unknown tag throws KeyNotFoundException. Each returned Sound owns its own
            // instance.
            return new Sound(tag, sounds[tag]);
        }

        public static void Play(string name, float volume, float pitch, float pan = 0f)
        {
            if (enabled)
            {
                if (name != null)
                {
                    // Plays on the effect directly, so this playback cannot be paused or stopped
                    // afterwards. A null name is skipped, but an unknown one throws.
                    sounds[name].Play(volume, pitch, pan);
                }
            }
        }

        public static bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }
    }
}
