/*
 * Drives the running game from the test thread: lambdas passed to Host.Get and Host.Run read or
 * change game state, while Host.Frames, Host.Press and Host.Until advance frames with pad input.
 * Most tests first reach the main menu through MenuTests.ToMainMenu and then steer by pad. They
 * change shared static state such as difficulty, the purchase flag, sign-in,
 * NetworkComponent.Instance and the current directory, and put it back in finally blocks so later
 * tests start from the same game. The last test instead starts the built launcher as its own
 * process and sends it keys with xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Menus;
using MyFightEngine;
using Xunit;

namespace AvatarFighter.Tests
{
    /// <summary>
    /// The rules the menus rest on, sign-in and sign-out, and the start command.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Holding down moves the selection twice in 25 held frames and once more on the 26th, so
        /// after the first delay the repeat comes sooner. One neutral frame followed by a single
        /// frame of up moves the selection back at once, which shows that releasing the button
        /// clears the hold.
        /// </summary>
        [Fact]
        public void HeldDirectionRepeatsAfterTwelveFramesThenFasterAndReleaseResets()
        {
            MenuTests.ToMainMenu();
            Menu menu = Host.Get(() => Game1.Menus[0] as Menu);
            Host.Frames(25, Buttons.DPadDown);
            Assert.Equal(2, Host.Get(() => menu.selectedIndex));
            Host.Frames(1, Buttons.DPadDown);
            Assert.Equal(3, Host.Get(() => menu.selectedIndex));
            // The neutral frame releases down, so the up on the next frame counts as a fresh
            // press.
            Host.Frames(1);
            Host.Frames(1, Buttons.DPadUp);
            Assert.Equal(2, Host.Get(() => menu.selectedIndex));
        }

        /// <summary>
        /// A cursor one past the last item must do nothing on select. The menu has one item at
        /// index 0 and selectedIndex is set to 1; the test then checks that the same menu object is
        /// still on top after A.
        /// </summary>
        [Fact]
        public void SelectWithTheCursorPastTheItemsRunsNothing()
        {
            MenuTests.ToMainMenu();
            Menu menu = Host.Get(() =>
            {
                Menu m = new Menu();
                m.addChild(new MenuItem(new Vector2(640, 400), "ONLY", null, m));
                m.selectedIndex = 1;
                Game1.Menus.replaceChildren(m);
                return m;
            });
            // The menu reads input only after its initial repeat delay, so the test waits that
            // many frames before pressing A.
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            // Assert.Same on the top menu fails if the press swapped the menu for any other.
            Assert.Same(menu, Host.Get(() => Game1.Menus[0]));
        }

        /// <summary>
        /// Uses a bare MenuItem as a clip, with no game frames involved. Calling gotoAndStop on a
        /// playing clip must stop it, so the Update that follows leaves it on frame 5. Jumping to
        /// MaxFrame must mark the clip Ended.
        /// </summary>
        [Fact]
        public void GotoAndStopHoldsAPlayingClipOnThatFrame()
        {
            MenuItem clip = new MenuItem(Vector2.Zero, "", null, null);
            clip.play();
            clip.gotoAndStop(5);
            clip.Update(new GameTime());
            Assert.Equal(5, clip.currentFrame);
            clip.gotoAndStop(clip.MaxFrame);
            Assert.True(clip.Ended);
        }

        /// <summary>
        /// Buying while the main menu and the buy screen are open takes effect at once. The trial
        /// flag clears, the buy screen closes within one frame and the main menu is left with 5
        /// rows. In the options menu the difficulty then wraps from Hard to Easy and back, and no
        /// buy screen opens.
        /// </summary>
        [Fact]
        public void PurchaseUnlocksTheFullGameWhileTheMenusAreOpen()
        {
            MenuTests.ToMainMenu();
            Host.Run(() => MainMenu.BuyMenu(1));
            try
            {
                Host.Purchased(true);
                Assert.False(Game1.isTrial);
                Host.Frames(1);
                // The buy screen closes by itself and the main menu drops PURCHASE.
                Assert.Null(Host.Get(() => Game1.buyMenu));
                Assert.Equal(5, Host.Get(() => Game1.Menus[0].Count));

                // Replaces the whole menu stack with a fresh OptionsMenu, which then needs its
                // repeat delay before it reads input.
                Host.Run(() => Game1.Menus.replaceChildren(new OptionsMenu()));
                Host.Frames(Menu.INIT_REPEATDELAY);
                // Set directly on the static field, so the right press starts from Hard and has to
                // wrap.
                AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Hard;
                Host.Press(Buttons.DPadRight);
                Assert.Null(Host.Get(() => Game1.buyMenu));
                Assert.Equal(AIBrain.AI_Difficulty.Easy, AIBrain.DIFFICULTYSETTING);
                Host.Press(Buttons.DPadLeft);
                Assert.Equal(AIBrain.AI_Difficulty.Hard, AIBrain.DIFFICULTYSETTING);
            }
            finally
            {
                // Restores the difficulty and the trial state that every later test shares, even
                // when an assertion above fails.
                AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Easy;
                Host.Purchased(false);
            }
        }

        /// <summary>
        /// Loads a throwaway Content/animations.txt made of blocks: a name, a line "1", then one
        /// line per frame. The good blocks keep every frame. A block with an unknown name or with
        /// malformed rectangles is dropped. A second Idle_Li block does not replace the first,
        /// since Idle_Li still has 2 frames and frame 14 is never seen.
        /// </summary>
        [Fact]
        public void AnimationFileKeepsGoodBlocksAndDropsBadOnes()
        {
            // A fresh folder name for every run, so runs never read each other's files.
            string dir = Path.Combine(Path.GetTempPath(), "anims" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Content"));
            // Frame line template: two numbers filled in by string.Format, then three rectangles,
            // with {{ and }} escaping the braces. The assertions below show that the first number
            // comes back as MayaFrameIdx and the second as Damage.
            string frame = "{0}, {1}, {{X:1 Y:2 Width:3 Height:4}}, {{X:-60 Y:-480 Width:120 Height:300}}, {{X:0 Y:0 Width:0 Height:0}}";
            File.WriteAllLines(Path.Combine(dir, "Content", "animations.txt"), new[]
            {
                "Idle_Li", "1", string.Format(frame, 10, 0), string.Format(frame, 11, 7),
                "NoSuchAnimation", "1", string.Format(frame, 12, 0),
                "Crouch", "1", "13, 0, {X:1 Y:2}, {X:1 Y:2}, {X:1 Y:2}",
                "Stand", "1", string.Format(frame, 15, 0), string.Format(frame, 16, 0), string.Format(frame, 17, 0),
                "Idle_Li", "1", string.Format(frame, 14, 0),
            });
            // Saved so the finally block can return to it, because the current directory is shared
            // by the whole process.
            string cwd = Directory.GetCurrentDirectory();
            Host.Run(() =>
            {
                try
                {
                    // The file sits under dir/Content, so from this directory InitAnims finds the
                    // test file instead of the game's.
                    Directory.SetCurrentDirectory(dir);
                    AvatarFighter.MyAnimation.InitAnims();
                    AvatarFighter.MyAnimation idle = new AvatarFighter.MyAnimation(AnimationType.Idle_Li);
                    Assert.Equal(2, idle.AnimFrameLength);
                    // A time of 1.5 frames lies past the first frame and inside the second, so the
                    // second Idle_Li line is current: maya frame 11, damage 7 and hit area (1, 2,
                    // 3, 4).
                    idle.Update(TimeSpan.FromSeconds(1.5 / AvatarFighter.MyAnimation.AnimationFPS));
                    Assert.Equal(7, idle.Damage);
                    Assert.Equal(11, idle.MayaFrameIdx);
                    Assert.Equal(new Rectangle(1, 2, 3, 4), idle.HitArea);
                    Assert.Equal(3, new AvatarFighter.MyAnimation(AnimationType.Stand).AnimFrameLength);
                    // Crouch's only frame has rectangles without Width and Height, so the block is
                    // missing and reading it throws.
                    Assert.Throws<KeyNotFoundException>(() => new AvatarFighter.MyAnimation(AnimationType.Crouch).AnimFrameLength);
                }
                finally
                {
                    // Goes back to the real directory and reloads the real table, so later tests
                    // animate with the game's own data.
                    Directory.SetCurrentDirectory(cwd);
                    AvatarFighter.MyAnimation.InitAnims();
                }
            });
        }

        /// <summary>
        /// Signing in on pad one must give the player that gamer and a new avatar description, and
        /// the custom fighter's name becomes the gamer tag in capitals. Signing out drops the
        /// gamer, swaps the description again and clears CharacterMenu.custom.
        /// </summary>
        [Fact]
        public void SignInAndSignOutSwapThePlayersAvatar()
        {
            MenuTests.ToMainMenu();
            AvatarDescription random = Host.Get(() => Game1.Player.description);
            SignedInGamer gamer = Host.Get(() => SignedInGamer.SimulateSignIn(PlayerIndex.One, "Tester"));
            try
            {
                Assert.Same(gamer, Host.Get(() => Game1.Player.gamer));
                AvatarDescription signedIn = Host.Get(() => Game1.Player.description);
                Assert.NotSame(random, signedIn);
                Assert.Equal("TESTER", FightEngine.CharacterName(CharacterType.Custom, Host.Get(() => Game1.Player)));
                Host.Run(() => SignedInGamer.SimulateSignOut(PlayerIndex.One));
                Assert.Null(Host.Get(() => Game1.Player.gamer));
                Assert.NotSame(signedIn, Host.Get(() => Game1.Player.description));
                Assert.Null(CharacterMenu.custom);
            }
            finally
            {
                // Signs out only when an assertion stopped the test before its own sign-out ran.
                if (Gamer.SignedInGamers[PlayerIndex.One] != null)
                    Host.Run(() => SignedInGamer.SimulateSignOut(PlayerIndex.One));
            }
        }

        /// <summary>
        /// Tests a client with no host to find. The first Update starts a search. The second Update
        /// sees that search end with nothing and clears async_. The third Update starts a new
        /// search object.
        /// </summary>
        [Fact]
        public void NetworkClientSearchesAgainAfterFindingNoSession()
        {
            MenuTests.ToMainMenu();
            // Kept so that the finally block can put back the game's own component for later
            // tests.
            NetworkComponent own = Host.Get(() => NetworkComponent.Instance);
            Host.Run(() => SignedInGamer.SimulateSignIn(PlayerIndex.One, "Tester"));
            try
            {
                Host.Run(() =>
                {
                    // The two-machine mode's client; no other machine is on the link.
                    NetworkComponent client = new NetworkComponent(Game1.Instance);
                    // Each Update is given one sixtieth of a second.
                    GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));
                    client.Update(frame);
                    IAsyncResult first = client.async_;
                    Assert.NotNull(first);
                    client.Update(frame);
                    Assert.Null(client.async_);
                    client.Update(frame);
                    Assert.NotNull(client.async_);
                    Assert.NotSame(first, client.async_);
                });
            }
            finally
            {
                Host.Run(() =>
                {
                    NetworkComponent.Instance = own;
                    SignedInGamer.SimulateSignOut(PlayerIndex.One);
                });
            }
        }

        /// <summary>
        /// README's start command on this machine: the launcher under the display, keys sent to
        /// its window; START opens the main menu and EXIT ends the process with status 0.
        /// </summary>
        [Fact]
        public void LauncherStartsAndExitEndsWithStatusZero()
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "KeyboardPads"));
            start.WorkingDirectory = AppContext.BaseDirectory;
            start.Environment["ALSOFT_DRIVERS"] = "null";
            using (Process game = Process.Start(start))
            {
                try
                {
                    // search --sync waits until the process shows a visible window; the first line
                    // of the output is that window's id.
                    string window = XDoTool("search --sync --onlyvisible --pid " + game.Id).Split('\n')[0];
                    // Loading and the intro take about eight seconds (longer on a busy machine);
                    // START on them does nothing, and on the main menu it does nothing either.
                    for (int i = 0; i < 35; i++)
                    {
                        // The window is focused before every key, so each key reaches the game
                        // even if focus has moved.
                        XDoTool("windowfocus " + window + " key Return");
                        Thread.Sleep(1000);
                    }
                    // EXIT is the last row; the list stops there. A frame apart on a busy machine.
                    for (int i = 0; i < 10; i++)
                    {
                        XDoTool("windowfocus " + window + " key Down");
                        Thread.Sleep(400);
                    }
                    // A last pause so the final Down is handled before the selecting key arrives.
                    Thread.Sleep(1000);
                    XDoTool("windowfocus " + window + " key z");
                    // Gives the process up to 30 seconds to end by itself after EXIT.
                    Assert.True(game.WaitForExit(30000), "the game did not exit");
                    Assert.Equal(0, game.ExitCode);
                }
                finally
                {
                    // Kills a launcher that a failed step left running, so it does not outlive the
                    // test run.
                    if (!game.HasExited)
                        game.Kill();
                }
            }
        }

        /// <summary>
        /// Runs xdotool with the given arguments and returns its standard output, trimmed. The
        /// output is read to the end before WaitForExit, so a full pipe cannot stall the child
        /// while the parent waits for it.
        /// </summary>
        static string XDoTool(string args)
        {
            ProcessStartInfo info = new ProcessStartInfo("xdotool", args);
            info.RedirectStandardOutput = true;
            using (Process p = Process.Start(info))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output.Trim();
            }
        }
    }
}
