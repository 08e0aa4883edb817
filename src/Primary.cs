/*
 * Declares a parameterless delegate type and several small enumerations in the PingPong namespace;
 * nothing here holds logic.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Xml.Serialization;

namespace PingPong
{
  /// <summary>
  /// Callback takes no arguments and returns nothing, so any void method with no parameters can be
  /// assigned to it.
  /// </summary>
  public delegate void Callback();

  public enum GameState { Menu, Playing }
  public enum Level { Easy, Medium, Hard, Impossible }
  public enum Framerate { High, Low }

  public enum MenuState { Main, Mode, Ended, Options, Howto, Game }

  public enum EdgeType { TopLeft, TopRight, BottomLeft, BottomRight }
  public enum SliderType { Top, Bottom, Left, Right }
}
