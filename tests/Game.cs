// The program as PingPong.Main starts it, once for the whole run (PingPong, Menu and Soundbox keep
// static state), driven through a virtual controller that the SDL library MonoGame loaded attaches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using PP = PingPong.PingPong;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCaseOrderer("PingPong.Tests.DeclarationOrder", "PingPong.Tests")]

namespace PingPong.Tests
{
    /// <summary>
    /// Runs the tests in the order they are written, files in the order the project lists them.
    /// </summary>
    public class DeclarationOrder : ITestCaseOrderer
    {
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
        {
            return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// Starts the program with its storage folder in a temporary directory, holding stored settings.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static readonly string Data = Path.Combine(Path.GetTempPath(), "pingpong-tests-" + Environment.ProcessId);
        public static readonly string Config = Path.Combine(Data, "4P-Ping-Pong", "config");
        private readonly Thread thread;

        public GameFixture()
        {
            // Stored settings: speed HARD, superballs on (the trial turns them off), sound on.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Data);
            Directory.CreateDirectory(Path.GetDirectoryName(Config));
            using (Stream stream = File.Create(Config))
                new XmlSerializer(typeof(Gamedata)).Serialize(stream, new Gamedata(2, 1, 1, 1, true, true, true, true, true));

            // Message boxes print on standard output.
            Console.SetOut(Game.Output);

            // Start the program the way it starts.
            thread = new Thread(() => PP.Main(new string[0])) { IsBackground = true };
            thread.Start();
            Game.WaitUntil(() => PP.Storage != null && PP.Storage.Status == Storage.State.Valid);
            // After a stalled frame, MonoGame catches up at most 6 updates at 60 a second, fewer than
            // the menu's lock of 15, so a burst reads a held press once.
            PP.Game.MaxElapsedTime = TimeSpan.FromMilliseconds(100);
            Pad.Attach();
        }

        public bool Running
        {
            get { return thread.IsAlive; }
        }

        public void Dispose()
        {
            // End the game unless a test ended it.
            if (thread.IsAlive) PP.Game.Exit();
            thread.Join(10000);
        }
    }

    /// <summary>
    /// Waits and reads of the program's state.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Waits until the condition holds; these machines are noisy, so the timeout is generous.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("The game did not reach the state in time.");
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Waits until a whole update has run since the call.
        /// </summary>
        public static void Updated()
        {
            int time = PP.Gametime;
            WaitUntil(() => PP.Gametime > time + 1);
        }

        /// <summary>
        /// A private static field of a class of the program.
        /// </summary>
        public static T Field<T>(Type type, string name)
        {
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Standard output, where message boxes print.
        /// </summary>
        public static readonly StringWriter Output = new StringWriter();

        /// <summary>
        /// What was printed since the last answer.
        /// </summary>
        public static string Printed
        {
            get { lock (Console.Out) return Output.ToString(); }
        }

        /// <summary>
        /// Gives the next message boxes these answers, one a line, and forgets what was printed.
        /// </summary>
        public static void Answer(string lines)
        {
            lock (Console.Out) Output.GetStringBuilder().Clear();
            Console.SetIn(new StringReader(lines));
        }

        /// <summary>
        /// Waits until the text was printed and the box is closed again.
        /// </summary>
        public static void WaitForBox(string text)
        {
            WaitUntil(() => Printed.Contains(text) && !Guide.IsVisible);
        }

        /// <summary>
        /// True while a fire-and-forget play of the named effect is going on.
        /// </summary>
        public static bool Playing(string name)
        {
            SoundEffect effect = Field<Dictionary<string, SoundEffect>>(typeof(Soundbox), "sounds")[name];
            Type pool = typeof(SoundEffect).Assembly.GetType("Microsoft.Xna.Framework.Audio.SoundEffectInstancePool");
            lock (Field<object>(pool, "_locker"))
                return Field<List<SoundEffectInstance>>(pool, "_playingInstances").Any(i => typeof(SoundEffectInstance).GetField("_effect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(i) == effect);
        }

        /// <summary>
        /// A private field of an object of the program.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            return (T)FieldOf(owner, name).GetValue(owner);
        }

        public static FieldInfo FieldOf(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public static MenuState MenuState { get { return Field<MenuState>(typeof(Menu), "state"); } }
        public static string[] Texts { get { return Field<string[]>(typeof(Menu), "texts"); } }
        public static int Selection { get { return Field<int>(typeof(Menu), "cselection"); } }

        /// <summary>
        /// True once the menu shows these entries.
        /// </summary>
        public static bool Shows(MenuState state, params string[] texts)
        {
            return PP.GameState == GameState.Menu && MenuState == state && Texts.SequenceEqual(texts);
        }
    }

    /// <summary>
    /// The virtual controller: PlayerIndex.One.
    /// </summary>
    public static class Pad
    {
        // SDL's order of a game controller's buttons and axes.
        public enum Button { A, B, X, Y, Back, Guide, Start, LeftStick, RightStick, LeftShoulder, RightShoulder, DPadUp, DPadDown, DPadLeft, DPadRight }
        public enum Axis { LeftX, LeftY, RightX, RightY, TriggerLeft, TriggerRight }

        private delegate uint WasInit(uint flags);
        private delegate int AttachVirtual(int type, int naxes, int nbuttons, int nhats);
        private delegate IntPtr Open(int index);
        private delegate int SetButton(IntPtr joystick, int button, byte value);
        private delegate int SetAxis(IntPtr joystick, int axis, short value);
        private delegate byte GetButton(IntPtr joystick, int button);

        private static IntPtr joystick;
        private static SetButton setbutton;
        private static SetAxis setaxis;
        private static GetButton getbutton;

        /// <summary>
        /// Attaches the controller once SDL's joystick subsystem is up, and waits for MonoGame to see it.
        /// </summary>
        public static void Attach()
        {
            string path = File.ReadLines("/proc/self/maps").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .First(p => p.Length > 5 && Path.GetFileName(p[5]).StartsWith("libSDL2"))[5];
            IntPtr library = NativeLibrary.Load(path);
            Game.WaitUntil(() => (Function<WasInit>(library, "SDL_WasInit")(0x200) & 0x200) != 0);
            int index = Function<AttachVirtual>(library, "SDL_JoystickAttachVirtual")(1, 6, 15, 0);
            joystick = Function<Open>(library, "SDL_JoystickOpen")(index);
            setbutton = Function<SetButton>(library, "SDL_JoystickSetVirtualButton");
            setaxis = Function<SetAxis>(library, "SDL_JoystickSetVirtualAxis");
            getbutton = Function<GetButton>(library, "SDL_JoystickGetButton");
            Game.WaitUntil(() => GamePad.GetState(PlayerIndex.One).IsConnected);
        }

        private static T Function<T>(IntPtr library, string name)
        {
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(library, name));
        }

        /// <summary>
        /// Presses a button once the menu takes input again, holds it until the game has read it
        /// (held longer, a burst of updates after a stalled frame reads it again) and lets go.
        /// </summary>
        public static void Press(Button button)
        {
            Game.WaitUntil(() => !Menu.Locked);
            Hold(button, true);
            Read(button);
            Hold(button, false);
            Thread.Sleep(50);
        }

        /// <summary>
        /// Moves the highlight down to the entry and chooses it.
        /// </summary>
        public static void Choose(int entry)
        {
            while (Game.Selection != entry) Press(Button.DPadDown);
            Press(Button.A);
        }

        public static void Hold(Button button, bool down)
        {
            setbutton(joystick, (int)button, (byte)(down ? 1 : 0));
        }

        /// <summary>
        /// Waits until the game has read the held button: SDL's events show it held (a stalled
        /// frame reads nothing), and a whole update has run since.
        /// </summary>
        public static void Read(Button button)
        {
            Game.WaitUntil(() => getbutton(joystick, (int)button) == 1);
            Game.Updated();
        }

        /// <summary>
        /// Sets a stick's axis, from -1 to 1 (SDL's Y grows downwards), or a trigger, from 0 to 1
        /// (the whole range of the joystick's axis).
        /// </summary>
        public static void Set(Axis axis, float value)
        {
            setaxis(joystick, (int)axis, (short)(axis >= Axis.TriggerLeft ? value * 65535 - 32768 : value * 32767));
        }
    }
}
