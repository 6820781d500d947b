using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using KeyboardPads;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AvatarFighter.Tests
{
    /// <summary>
    /// The real Game1 stepped one 1/60 s frame at a time, each frame updated and drawn, with
    /// controllers 1 and 2 as SDL virtual pads whose buttons the tests hold.
    /// </summary>
    public class TestGame : Game1
    {
        static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        readonly VirtualPad[] pads;
        readonly object platform;
        readonly MethodInfo pumpEvents;
        TimeSpan total;
        int frames;
        public static int DrawEvery = 4;

        public TestGame()
        {
            // After the constructor has started SDL, so MonoGame finds the pads as 1 and 2.
            pads = new[] { new VirtualPad(), new VirtualPad() };
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
        }

        public void Frame(Buttons pad1, Buttons pad2)
        {
            pads[0].Set(pad1);
            pads[1].Set(pad2);
            pumpEvents.Invoke(platform, null);
            total += FrameTime;
            GameTime gameTime = new GameTime(total, FrameTime);
            // As MonoGame's own loop does: the audio pool frees the voices that have finished.
            FrameworkDispatcher.Update();
            Update(gameTime);
            // Every fourth frame is drawn, which keeps the run short and still goes through
            // every screen's drawing; fights, dear to draw, may draw fewer.
            if (++frames % DrawEvery == 0)
                Draw(gameTime);
        }
    }

    /// <summary>
    /// Runs the one game of the test run on a thread of its own, where its GL context lives; the
    /// tests hand it their steps and wait for them.
    /// </summary>
    public static class Host
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static TestGame game;

        /// <summary>
        /// Starts the game thread on first use (not from a static constructor: the thread itself
        /// reads this class's fields).
        /// </summary>
        static void Start()
        {
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Thread thread = new Thread(() =>
            {
                game = new TestGame();
                game.RunOneFrame();
                // The start every test begins after: loading, intro, then the title.
                for (int i = 0; i < 900 && !(Game1.Menus.Count > 0 && Game1.Menus[0] is Menus.StartMenu); i++)
                    game.Frame(0, 0);
                ready.Set();
                foreach (Action step in work.GetConsumingEnumerable())
                    step();
            });
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
        }

        public static TestGame Game { get { return game; } }

        /// <summary>
        /// Runs the action on the game's thread and rethrows what it throws.
        /// </summary>
        public static void Run(Action action)
        {
            lock (work)
                if (game == null)
                    Start();
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
                done.Set();
            });
            done.Wait();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static T Get<T>(Func<T> read)
        {
            T value = default(T);
            Run(() => value = read());
            return value;
        }

        /// <summary>
        /// Buys the game through the billing stand-in (true) or takes the purchase back and
        /// starts again as a trial (false), as a new start of the game would.
        /// </summary>
        public static void Purchased(bool purchased)
        {
            if (purchased)
            {
                // The game sees the purchase in its next update.
                Run(() => Microsoft.Xna.Framework.GamerServices.Guide.SimulatePurchase());
                Frames(1);
            }
            else
            {
                Run(() =>
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.SimulateRefund();
                    Game1.isTrial = true;
                });
            }
        }

        /// <summary>
        /// Steps the game for that many frames with the buttons held on pads 1 and 2.
        /// </summary>
        public static void Frames(int count, Buttons pad1 = 0, Buttons pad2 = 0)
        {
            Run(() =>
            {
                for (int i = 0; i < count; i++)
                    game.Frame(pad1, pad2);
            });
        }

        /// <summary>
        /// Holds the buttons for a few frames, then lets go for a few more.
        /// </summary>
        public static void Press(Buttons pad1, Buttons pad2 = 0)
        {
            Frames(3, pad1, pad2);
            Frames(3);
        }

        /// <summary>
        /// Steps frames with the buttons held until the condition holds; fails after limit frames.
        /// </summary>
        public static void Until(Func<bool> condition, int limit, Buttons pad1 = 0, Buttons pad2 = 0)
        {
            bool met = false;
            Run(() =>
            {
                for (int i = 0; !(met = condition()) && i < limit; i++)
                    game.Frame(pad1, pad2);
            });
            Assert.True(met, "not reached within " + limit + " frames");
        }
    }
}
