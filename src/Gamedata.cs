/*
 * Holds game settings as public fields, namely four integer levels and five on/off flags, with a
 * parameterless constructor supplying defaults and a second one taking every value.
 */
using System.Xml.Serialization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;


namespace PingPong
{
    public class Gamedata
    {
        public int speed;
        public int size;
        public int length;
        public int difficulty;
        public bool powerballs;
        public bool breakballs;
        public bool multiballs;
        public bool vibration;
        public bool soundfx;


        /// <summary>
        /// Defaults put every level at 1, turn multiballs off and turn all other flags on.
        /// </summary>
        public Gamedata()
        {
            speed = 1;
            size = 1;
            length = 1;
            difficulty = 1;
            powerballs = true;
            breakballs = true;
            multiballs = false;
            vibration = true;
            soundfx = true;
        }

        /// <summary>
        /// Arguments are copied as given, with no range checks on the levels.
        /// </summary>
        public Gamedata(int speed, int size, int length, int difficulty, bool powerballs, bool breakballs, bool multiballs, bool vibration, bool soundfx)
        {
            this.speed = speed;
            this.size = size;
            this.length = length;
            this.difficulty = difficulty;
            this.powerballs = powerballs;
            this.breakballs = breakballs;
            this.multiballs = multiballs;
            this.vibration = vibration;
            this.soundfx = soundfx;
        }
    }
}
