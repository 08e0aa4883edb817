using System;
using Microsoft.Xna.Framework;

namespace PingPong
{
    /// <summary>
    /// Edge component.
    /// </summary>
    public class Edge : Component
    {
        #region Variables
        private EdgeType type; // Type of this edge.
        /// <summary>
        /// Static and reset to 84 by every constructor, so all edges share one diameter.
        /// </summary>
        private static int diameter; // Diameter of the edge.
        
        #endregion

        #region Construction
        /// <summary>
        /// Constructs a new edge.
        /// </summary>
        public Edge(EdgeType type)
        {
            // Initialize.
            this.type = type;
            diameter = 84;

            // Set up position.
            switch(type)
            {
                case EdgeType.TopLeft:
                    // The four corners are fixed coordinates that do not follow
                    // PingPong.Playfield.
                    position = new Vector2(604f, 184f);
                    break;
                case EdgeType.TopRight:
                    position = new Vector2(1324f, 184f);
                    break;
                case EdgeType.BottomLeft:
                    position = new Vector2(604f, 904f);
                    break;
                case EdgeType.BottomRight:
                    position = new Vector2(1324f, 904f);
                    break;
            }

            // Set bounds.
            bounds = new Rectangle((int)position.X, (int)position.Y, diameter, diameter);

            // Only disabled; Ball.Update tests for collisions with edges directly.
            Enabled = false;
        }
        #endregion
        #region Get/Set
        /// <summary>
        /// Gets type of this edge.
        /// </summary>
        public EdgeType Type { get { return type; } }

        /// <summary>
        /// Gets or sets position of this edge.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Gets bounds of this edge.
        /// </summary>
        public Rectangle Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// Gets diameter of this edge.
        /// </summary>
        public static int Diameter
        {
            get { return diameter; }
        }
        #endregion
    }
}
