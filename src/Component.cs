/*
 * Base for drawable game components bound to the static PingPong.Game, giving each instance a
 * sequential integer ID plus shared fields for position, bounds and sprite batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace PingPong
{
    public abstract class Component : DrawableGameComponent
    {
        // Static id counter
        private static int cid;

        // Component variables
        protected int id;
        protected Vector2 position;
        protected Vector2[] ppositions;
        protected Rectangle bounds;
        protected SpriteBatch batch;

        public Component()
            : base(PingPong.Game)
        {
            AssignID();

            ppositions = new Vector2[8];
        }

        private void AssignID()
        {
            // The first component gets 0 and the next gets 1; the counter is static and never
            // reset.
            id = cid;
            cid++;
        }

        public int ID
        {
            get { return id; }
        }
    }
}
