/*
 * Drives the real game's screens through Host, pressing pad buttons and reading game state back on
 * the game's thread, from the start-up sequence through the title, main menu, buy screen and
 * options. All tests share the one game instance Host runs, so each test first resets to the title
 * or main menu with ToTitle or ToMainMenu and then steps frames. Menu changes often fade first, so
 * checks wait with Until and a frame limit rather than testing the very next frame.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Input;
using Menus;
using MovieClips;
using MyFightEngine;
using Xunit;

namespace AvatarFighter.Tests
{
    /// <summary>
    /// The start, the title, the main menu, the buy screen and the options.
    /// </summary>
    public class MenuTests
    {
        /// <summary>
        /// Back on the title screen as the intro leaves it, nobody playing yet.
        /// </summary>
        public static void ToTitle()
        {
            // Clears what an earlier test may have left on the shared game, the open buy screen
            // and both players, then replaces the scene and the menu stack with the title's
            // background and StartMenu.
            Host.Run(() =>
            {
                Game1.buyMenu = null;
                Game1.Player = null;
                Game1.Player2 = null;
                Game1.Scene.Clear();
                Game1.Scene.addChild(new MenuBG());
                Game1.Menus.replaceChildren(new StartMenu());
            });
            // One update so the game runs with the replaced screens before the test presses
            // anything.
            Host.Frames(1);
        }

        public static void ToMainMenu()
        {
            ToTitle();
            Host.Press(Buttons.Start);
            Host.Until(() => Game1.Menus[0] is MainMenu, 30);
            // A new menu takes input once its repeat delay has run out.
            Host.Frames(Menu.INIT_REPEATDELAY);
        }

        /// <summary>
        /// Read on the game's thread; null when the top entry is not a Menu.
        /// </summary>
        static Menu Top { get { return Host.Get(() => Game1.Menus[0] as Menu); } }

        [Fact]
        public void StartShowsLoadingIntroAndTitleWithMenuMusic()
        {
            Host.Run(() =>
            {
                Game1.Menus.Clear();
                Game1.Scene.Clear();
                Game1.Scene.addChild(new Loading());
            });
            // Loading must be the first scene child, before the preload adds the intro after it.
            Assert.IsType<Loading>(Host.Get(() => Game1.Scene[0]));
            // The preload waits for the loading screen to be drawn once.
            Host.Until(() => Game1.Scene.Count == 2 && Game1.Scene[1] is Intro, 8);
            // The intro runs 7.5 s before the title replaces it.
            Host.Frames(420);
            // After 420 frames (7 s) the intro has not yet reached its 7.5 s, so no menu is open;
            // the next 60 frames allow up to 8 s in all, which covers the 450 frames the title
            // needs.
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
            Host.Until(() => Game1.Menus.Count > 0 && Game1.Menus[0] is StartMenu, 60);
            Assert.True(Host.Get(() => Game1.music != null && Game1.music.IsPlaying));
        }

        [Fact]
        public void StartOnTitleMakesPlayerOneAndOpensMainMenuAndBGoesBack()
        {
            ToTitle();
            // Only pad 2 presses, so the player created should take controller Two, as the next
            // check shows.
            Host.Press(0, Buttons.A);
            Host.Until(() => Game1.Menus[0] is MainMenu, 30);
            Assert.Equal(PlayerIndex2, Host.Get(() => Game1.Player.Input.playerIndex));
            Assert.Null(Host.Get(() => Game1.Player.gamer));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.B, Buttons.B);
            Host.Until(() => Game1.Menus[0] is StartMenu, 30);
        }

        /// <summary>
        /// Used by the check that the player who pressed on pad 2 was given controller Two.
        /// </summary>
        static readonly Microsoft.Xna.Framework.PlayerIndex PlayerIndex2 = Microsoft.Xna.Framework.PlayerIndex.Two;

        [Fact]
        public void MainMenuScrollsFourRowsAtATimeAndStopsAtTheEnds()
        {
            ToMainMenu();
            Menu menu = Top;
            // Trial: SINGLE PLAYER, VERSUS, the studio splash, PURCHASE, OPTIONS, EXIT.
            Assert.Equal(6, Host.Get(() => menu.Count));
            // Four rows are visible at a time, so with the cursor on row 0 the fifth row is
            // hidden.
            Assert.False(Host.Get(() => menu[4].visible));
            for (int i = 0; i < 7; i++)
                Host.Press(Buttons.DPadDown);
            // Seven presses on six rows stop at index 5 instead of wrapping, and the visible
            // window has moved to rows 2 to 5.
            Assert.Equal(5, Host.Get(() => menu.selectedIndex));
            Assert.False(Host.Get(() => menu[1].visible));
            Assert.True(Host.Get(() => menu[5].visible));
            for (int i = 0; i < 7; i++)
                Host.Press(Buttons.DPadUp);
            Assert.Equal(0, Host.Get(() => menu.selectedIndex));
            Assert.True(Host.Get(() => menu[0].visible && !menu[4].visible));
        }

        [Fact]
        public void StudioSplashTakesOnlyBAndPickingAModeFadesIntoItsScreen()
        {
            ToMainMenu();
            Menu menu = Top;
            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Host.Press(Buttons.DPadUp);
            // Two presses down reach the studio splash at index 2; with it open, Up leaves the
            // selection where it is.
            Assert.Equal(2, Host.Get(() => menu.selectedIndex));
            Host.Press(Buttons.B);
            Assert.Same(menu, Top);
            Host.Press(Buttons.DPadUp);
            Host.Press(Buttons.DPadUp);
            Host.Press(Buttons.A);
            Host.Frames(20);
            // After 20 frames the fade is still running, so the main menu is still on top.
            Assert.Same(menu, Top);
            Host.Until(() => Game1.Menus[0] is CharacterMenu, 60);
        }

        [Fact]
        public void BuyScreenWaitsTwoSecondsThenAsksForSignInOrFadesOut()
        {
            ToMainMenu();
            for (int i = 0; i < 3; i++)
                Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            // Index 3 is PURCHASE in the trial list.
            Assert.IsType<BuyMenu>(Host.Get(() => Game1.buyMenu));

            StringWriter shown = new StringWriter();
            TextWriter stdout = Console.Out;
            // The sign-in notice goes to the console, so output is captured here and restored in
            // the finally block even when a check throws.
            Console.SetOut(shown);
            try
            {
                Host.Press(Buttons.A);
                // A pressed within the first few frames does nothing yet.
                Assert.Equal("", shown.ToString());
                // 120 frames are the two seconds at 60 frames a second, after which A shows the
                // sign-in notice.
                Host.Frames(120);
                Host.Press(Buttons.A);
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("is not signed-in with a profile allowed to purchase content", shown.ToString());

            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Assert.NotNull(Host.Get(() => Game1.buyMenu));
            // The second choice fades the buy screen out within 70 frames and returns to the main
            // menu.
            Host.Until(() => Game1.buyMenu == null, 70);
            Assert.IsType<MainMenu>(Host.Get(() => Game1.Menus[0]));
        }

        [Fact]
        public void OptionsChangeEveryValueAndBReturns()
        {
            ToMainMenu();
            for (int i = 0; i < 4; i++)
                Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Menu options = Top;
            Assert.IsType<OptionsMenu>(options);
            Host.Frames(Menu.INIT_REPEATDELAY);

            // DIFFICULTY is for the full game; the trial gets the buy screen.
            AIBrain.AI_Difficulty difficulty = AIBrain.DIFFICULTYSETTING;
            Host.Press(Buttons.DPadRight);
            // In the trial, Right on DIFFICULTY leaves the setting unchanged and opens the buy
            // screen, which is closed directly.
            Assert.Equal(difficulty, AIBrain.DIFFICULTYSETTING);
            Assert.IsType<BuyMenu>(Host.Get(() => Game1.buyMenu));
            Host.Run(() => Game1.buyMenu = null);
            Host.Frames(1);

            Host.Press(Buttons.DPadDown);
            int rounds = FightEngine.NUM_ROUNDS;
            Host.Press(Buttons.DPadRight);
            Host.Press(Buttons.DPadRight);
            Assert.Equal(3, FightEngine.NUM_ROUNDS);
            Host.Press(Buttons.DPadLeft);
            Host.Press(Buttons.DPadLeft);
            // Two presses Right give 3 rounds and two presses Left give 2.
            Assert.Equal(2, FightEngine.NUM_ROUNDS);

            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.DPadRight);
            // Each press on MUSIC toggles it: off drops the music entirely, on starts it playing
            // again.
            Assert.False(Game1.musicEnabled);
            Assert.Null(Host.Get(() => Game1.music));
            Host.Press(Buttons.DPadRight);
            Assert.True(Game1.musicEnabled);
            Assert.True(Host.Get(() => Game1.music != null && Game1.music.IsPlaying));

            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.DPadRight);
            Assert.False(Game1.sfxEnabled);
            Host.Press(Buttons.DPadLeft);
            Assert.True(Game1.sfxEnabled);

            Host.Press(Buttons.DPadDown);
            bool limit = FightEngine.ROUNDTIMELIMIT;
            Host.Press(Buttons.DPadRight);
            Assert.NotEqual(limit, FightEngine.ROUNDTIMELIMIT);
            Host.Press(Buttons.DPadRight);
            Assert.Equal(limit, FightEngine.ROUNDTIMELIMIT);
            // The round count is restored because every later test shares the same static fight
            // settings.
            FightEngine.NUM_ROUNDS = rounds;

            // While the credits roll the list does not move; B closes them.
            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Host.Press(Buttons.DPadUp);
            Assert.Equal(5, Host.Get(() => options.selectedIndex));
            Host.Press(Buttons.B);
            Host.Press(Buttons.DPadUp);
            // Once the credits are closed with B, Up moves the cursor again, from 5 to 4.
            Assert.Equal(4, Host.Get(() => options.selectedIndex));

            Host.Press(Buttons.B);
            Assert.IsType<MainMenu>(Host.Get(() => Game1.Menus[0]));
        }
    }
}
