using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using Menus;
using MovieClips;
using MyFightEngine;
using MyFightEngine.Fighters;
using Xunit;

namespace AvatarFighter.Tests
{
    /// <summary>
    /// Character select, the ladder, a fight, the pause menu and versus;
    /// then the rules of a fight they rest on.
    /// </summary>
    public class FightTests : IDisposable
    {
        public FightTests()
        {
            // A fight is slow to draw under Xvfb; every sixteenth frame still draws every screen.
            TestGame.DrawEvery = 16;
        }

        public void Dispose()
        {
            TestGame.DrawEvery = 4;
        }

        const Buttons LP = Buttons.X, HP = Buttons.Y, LK = Buttons.A, HK = Buttons.B;
        const FightEngine.FightState Fighting = FightEngine.FightState.Fighting;

        static FightEngine Engine { get { return Host.Get(() => FightEngine.Instance); } }
        static Avatar P1 { get { return Host.Get(() => FightEngine.Instance.avatars[0]); } }
        static Avatar P2 { get { return Host.Get(() => FightEngine.Instance.avatars[1]); } }

        /// <summary>
        /// The ladder's state, which SingleGame keeps to itself.
        /// </summary>
        static SingleGame.GameState State(SingleGame game)
        {
            return Host.Get(() => StateOf(game));
        }

        static SingleGame.GameState StateOf(SingleGame game)
        {
            return (SingleGame.GameState)typeof(SingleGame).GetField("gameState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        }

        /// <summary>
        /// Whether the round just scored was a PERFECT, which the engine keeps to itself.
        /// </summary>
        static bool Perfect(FightEngine fe)
        {
            return Host.Get(() => (bool)typeof(FightEngine).GetField("perfect", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(fe));
        }

        /// <summary>
        /// The main menu, with no fight left over from an earlier test.
        /// </summary>
        static void ToMainMenu()
        {
            Host.Run(() =>
            {
                if (FightEngine.Instance != null)
                    FightEngine.Instance.Dispose();
            });
            MenuTests.ToMainMenu();
        }

        /// <summary>
        /// From the main menu, the versus game as both picks start it (RYAN against RYAN), up to
        /// the first frame of fighting.
        /// </summary>
        static FightEngine VersusFight()
        {
            ToMainMenu();
            Host.Run(() =>
            {
                Game1.Player2 = new Player(PlayerIndex.Two) { playerNum = 2 };
                Game1.Menus.Clear();
                Game1.Scene.replaceChildren(new VersusGame(CharacterType.Abe, CharacterType.Abe, Game1.Scene[0]));
            });
            // A held button runs the versus screen five times faster.
            Host.Until(() => FightEngine.Instance != null, 120, Buttons.LeftShoulder);
            Host.Until(() => FightEngine.Instance.gameState == Fighting, 240);
            return Engine;
        }

        /// <summary>
        /// Puts the fighters that far either side of the middle, facing each other.
        /// </summary>
        static void Place(float p1, float p2)
        {
            Host.Run(() =>
            {
                FightEngine.Instance.avatars[0]._position = new Vector2(p1, 0);
                FightEngine.Instance.avatars[1]._position = new Vector2(p2, 0);
            });
        }

        /// <summary>
        /// Lets both fighters play out what they do and stand again.
        /// </summary>
        static void Settle()
        {
            Host.Until(() => FightEngine.Instance.avatars.All(a => a.IsFree && a.AnimationType != AnimationType.Landed), 120);
        }

        [Fact]
        public void FightMovesHitsAndKnockOutsEndRoundsAndTheMatchAtTheRoundsSetting()
        {
            FightEngine fe = VersusFight();
            Assert.Equal(2, FightEngine.NUM_ROUNDS);

            // Walking forward, crouching, jumping and landing.
            float x = P1.Position.X;
            Host.Frames(20, Buttons.DPadRight);
            Assert.Equal(AnimationType.MoveForward, P1.AnimationType);
            Assert.True(P1.Position.X > x + 50);
            Host.Frames(10, Buttons.DPadDown);
            Assert.True(P1.Crouching);
            Host.Frames(10, Buttons.DPadUp);
            Assert.True(P1.Position.Y < -100);
            Host.Until(() => FightEngine.Instance.avatars[0].OnGround, 60);
            Settle();

            // A light punch that lands takes its frame's damage off.
            Place(-60, 60);
            Host.Press(LP);
            Host.Frames(6);
            Assert.Equal(96, P2.Health);
            Assert.True(P2.IsHurt || P2.Position.X > 60);

            // A knockout ends the round; the next round starts afresh.
            Settle();
            Place(-60, 60);
            Host.Run(() => FightEngine.Instance.avatars[1].Health = 1);
            Host.Press(LP);
            Host.Frames(6);
            Assert.Equal(2, fe.playerDied);
            Host.Until(() => fe.Round == 2, 600);
            Assert.Equal(1, fe.p1wins);
            Assert.Equal(100, P2.Health);
            Host.Until(() => fe.gameState == Fighting, 240);

            // The second knockout wins the match at two rounds.
            Place(-60, 60);
            Host.Run(() => FightEngine.Instance.avatars[1].Health = 1);
            Host.Press(LP);
            Host.Frames(6);
            Assert.True(fe.lastRound);
            Host.Until(() => fe.gameState != Fighting && fe.gameState != FightEngine.FightState.EndRound, 600);
            Assert.Equal(2, fe.p1wins);
            Assert.Equal(1, fe.playerWon);
        }

        [Fact]
        public void CharacterSelectSendsLockedFightersToTheBuyScreenBFadesBackAndAPickStartsTheLadder()
        {
            ToMainMenu();
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus[0] is CharacterMenu, 60);
            CharacterMenu menu = Host.Get(() => (CharacterMenu)Game1.Menus[0]);
            // Input is taken after a second of fade-in.
            Host.Frames(70);

            // Three columns: right of RYAN is BILL, locked in the trial; below him MIKE.
            Host.Press(Buttons.DPadRight);
            Assert.Equal(1, Host.Get(() => menu.selectedIndex));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Assert.IsType<BuyMenu>(Host.Get(() => Game1.buyMenu));
            Host.Run(() => Game1.buyMenu = null);
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.DPadDown);
            Assert.Equal(4, Host.Get(() => menu.selectedIndex));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.B);
            Host.Until(() => Game1.Menus[0] is MainMenu, 60);

            // Back in, RYAN picked: the win animation, then the ladder's versus screen.
            Host.Frames(45);
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus[0] is CharacterMenu, 60);
            menu = Host.Get(() => (CharacterMenu)Game1.Menus[0]);
            Host.Frames(70);
            Host.Press(Buttons.A);
            Avatar preview = Host.Get(() => (Avatar)typeof(CharacterMenu).GetField("p1_avatar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu));
            Assert.Equal(AnimationType.Win, preview.AnimationType);
            // No fight runs yet: the preview draws with the camera it is given.
            Host.Run(() => preview.xboxAvatar.Draw3(Matrix.CreateLookAt(new Vector3(0, 200, 1334.5f), new Vector3(0, 200, 0), Vector3.Up),
                Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(22.5f), 16 / 9f, 1, 10000)));
            Assert.Same(menu, Host.Get(() => Game1.Menus[0]));
            Host.Until(() => Game1.Scene[0] is SingleGame, 100);
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
            Assert.Equal(SingleGame.GameState.VersusScreen, State(Host.Get(() => (SingleGame)Game1.Scene[0])));
        }

        [Fact]
        public void EndingShowsTheCustomFightersWholeGamerPicture()
        {
            ToMainMenu();
            Color[] shown = Host.Get(() =>
            {
                GraphicsDevice device = Game1.Instance.GraphicsDevice;
                // A gamer picture of 64 pixels, green on the left half and blue on the right.
                Texture2D picture = new Texture2D(device, 64, 64);
                picture.SetData(Enumerable.Range(0, 64 * 64).Select(i => i % 64 < 32 ? Color.Lime : Color.Blue).ToArray());
                RenderTarget2D target = new RenderTarget2D(device, 1280, 720);
                device.SetRenderTarget(target);
                Game1.Instance.SpriteBatch.Begin();
                new Ending(new Character { type = CharacterType.Custom }, picture).Render(Vector2.Zero);
                Game1.Instance.SpriteBatch.End();
                device.SetRenderTarget(null);
                Color[] pixels = new Color[1280 * 720];
                target.GetData(pixels);
                target.Dispose();
                picture.Dispose();
                // The portrait's square is 570..710 across and 190..330 down.
                return new[] { pixels[260 * 1280 + 600], pixels[260 * 1280 + 680] };
            });
            Assert.Equal(Color.Lime, shown[0]);
            Assert.Equal(Color.Blue, shown[1]);
        }

        /// <summary>
        /// Punches player 2 (or the CPU, whose brain is taken so that it stands still), down to
        /// its last point, until it is knocked out.
        /// </summary>
        static void KnockOutPlayerTwo()
        {
            Host.Run(() => FightEngine.Instance.avatars[1].brain = null);
            for (int i = 0; i < 30 && Host.Get(() => FightEngine.Instance.playerDied) == 0; i++)
            {
                Settle();
                Place(-60, 60);
                Host.Run(() => FightEngine.Instance.avatars[1].Health = 1);
                Host.Press(LP);
                Host.Frames(6);
            }
            Assert.Equal(2, Host.Get(() => FightEngine.Instance.playerDied));
        }

        /// <summary>
        /// Leaves player 1, down to his last point, standing until the CPU walks in and knocks him
        /// out (a held direction would block once the CPU jumps over him).
        /// </summary>
        static void LoseToCpu()
        {
            Host.Run(() => FightEngine.Instance.avatars[0].Health = 1);
            Host.Until(() => FightEngine.Instance.playerDied == 1, 1200);
        }

        [Fact]
        public void LadderBeatsTheCpuMeetsTheNextOneAndALostMatchOffersContinueUntilZero()
        {
            ToMainMenu();
            SingleGame game = null;
            // As a pick of RYAN on the character select starts it.
            Host.Run(() =>
            {
                Game1.Menus.Clear();
                game = new SingleGame(CharacterType.Abe, Game1.Scene[0], null);
                Game1.Scene.replaceChildren(game);
            });
            Assert.Equal(SingleGame.GameState.VersusScreen, State(game));
            Host.Until(() => FightEngine.Instance != null, 120, Buttons.LeftShoulder);
            Assert.IsType<Li>(P2);
            Assert.True(P2.IsAI);
            Host.Until(() => FightEngine.Instance.gameState == Fighting, 240);

            // The last round won: the next opponent of the trial ladder, JIMMY.
            Host.Run(() => FightEngine.Instance.p1wins = FightEngine.NUM_ROUNDS - 1);
            KnockOutPlayerTwo();
            Host.Until(() => StateOf(game) == SingleGame.GameState.ChooseNext, 600);
            Host.Until(() => FightEngine.Instance != null, 240, Buttons.LeftShoulder);
            Assert.IsType<Alien>(P2);
            Host.Until(() => FightEngine.Instance.gameState == Fighting, 240);

            // Lost: Continue? and A fights the same opponent again.
            Host.Run(() => FightEngine.Instance.p2wins = FightEngine.NUM_ROUNDS - 1);
            LoseToCpu();
            Host.Until(() => StateOf(game) == SingleGame.GameState.Continue, 600);
            Host.Frames(60);
            Assert.Equal(SingleGame.GameState.Continue, State(game));
            Host.Press(Buttons.A);
            Assert.Equal(SingleGame.GameState.VersusScreen, State(game));
            Host.Until(() => FightEngine.Instance != null, 240, Buttons.LeftShoulder);
            Assert.IsType<Alien>(P2);
            Host.Until(() => FightEngine.Instance.gameState == Fighting, 240);

            // Lost again: B takes a second off per press, and at zero the main menu comes back.
            Host.Run(() => FightEngine.Instance.p2wins = FightEngine.NUM_ROUNDS - 1);
            LoseToCpu();
            Host.Until(() => StateOf(game) == SingleGame.GameState.Continue, 600);
            for (int i = 0; i < 8; i++)
                Host.Press(Buttons.B);
            Assert.Equal(SingleGame.GameState.Continue, State(game));
            Host.Until(() => Game1.Menus.Count > 0 && Game1.Menus[0] is MainMenu, 120);
            Assert.IsType<MenuBG>(Host.Get(() => Game1.Scene[0]));
        }

        [Fact]
        public void PauseStopsTheFightAndMusicResumesRemapsAPunchAndQuitsToTheMainMenu()
        {
            FightEngine fe = VersusFight();
            Host.Press(Buttons.Start);
            Assert.IsType<PauseMenu>(Host.Get(() => Game1.Menus[0]));
            Assert.True(Host.Get(() => Game1.music.IsPaused));
            Host.Frames(Menu.INIT_REPEATDELAY);
            float x = P1.Position.X;
            Host.Frames(10, Buttons.DPadRight);
            Assert.Equal(x, P1.Position.X);
            Host.Frames(1);

            // RESUME FIGHTING.
            Host.Press(Buttons.DPadDown);
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
            Assert.True(Host.Get(() => Game1.music.IsPlaying && !Game1.music.IsPaused));

            // CONTROL CONFIG: light punch onto the right bumper.
            Host.Press(Buttons.Start);
            Host.Frames(Menu.INIT_REPEATDELAY);
            for (int i = 0; i < 2; i++)
            {
                Host.Press(Buttons.DPadDown);
                Host.Frames(Menu.INIT_REPEATDELAY);
            }
            Host.Press(Buttons.A);
            Assert.IsType<ConfigMenu>(Host.Get(() => Game1.Menus[0]));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Host.Press(Buttons.RightShoulder);
            Assert.Equal(MyInput.Input.RBUMPER, Host.Get(() => Game1.Player.LP));
            Host.Press(Buttons.B);
            Assert.IsType<PauseMenu>(Host.Get(() => Game1.Menus[0]));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.DPadDown);
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
            Settle();
            Host.Press(Buttons.RightShoulder);
            Assert.Equal(AnimationType.Attack_Jab, P1.AnimationType);

            // QUIT TO MENU.
            Settle();
            Host.Press(Buttons.Start);
            Host.Frames(Menu.INIT_REPEATDELAY);
            for (int i = 0; i < 4; i++)
            {
                Host.Press(Buttons.DPadDown);
                Host.Frames(Menu.INIT_REPEATDELAY);
            }
            Host.Press(Buttons.A);
            Assert.IsType<MainMenu>(Host.Get(() => Game1.Menus[0]));
            Assert.Null(FightEngine.Instance);
            Assert.True(Host.Get(() => Game1.music != null && Game1.music.IsPlaying));
        }

        [Fact]
        public void VersusPlayerTwoJoinsWithStartBothPickFightAndBothGridsComeBack()
        {
            ToMainMenu();
            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus.Count == 2 && Game1.Menus[1] is P2JoinMenu, 60);
            Host.Press(0, Buttons.Start);
            Assert.IsType<VSCharacterMenu>(Host.Get(() => Game1.Menus[1]));
            Assert.Equal(PlayerIndex.Two, Host.Get(() => Game1.Player2.Input.playerIndex));
            Host.Frames(60);

            // RYAN for player 1, ALEX (where player 2's cursor starts) for player 2.
            Host.Press(Buttons.A, Buttons.A);
            Host.Until(() => Game1.Scene[0] is VersusGame, 120);
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
            Host.Until(() => FightEngine.Instance != null, 400, Buttons.LeftShoulder);
            Assert.IsType<Abe>(P1);
            Assert.IsType<Li>(P2);
            Assert.False(P2.IsAI);
            FightEngine fe = Engine;
            Host.Until(() => fe.gameState == Fighting, 240);

            // Player 2 lands a punch; player 1 wins the deciding round.
            Place(-60, 60);
            Host.Press(0, LP);
            Host.Frames(6);
            Assert.True(P1.Health < 100);
            Host.Run(() => fe.p1wins = FightEngine.NUM_ROUNDS - 1);
            KnockOutPlayerTwo();
            Host.Until(() => Game1.Menus.Count == 2, 600);
            Assert.Equal(new[] { 1, 2 }, Host.Get(() => Game1.Menus.Cast<VSCharacterMenu>().Select(m => m.playerNum).ToArray()));
            Assert.Equal(FightEngine.FightState.FightOver, fe.gameState);
        }

        [Fact]
        public void BlockingTakesTheAttacksHeight()
        {
            VersusFight();
            // Standing block against a crouching kick: hit.
            Place(-60, 60);
            Host.Frames(12, Buttons.DPadLeft, Buttons.DPadDown | LK);
            Assert.True(P1.Health < 100);
            Settle();

            // Down-back blocks it.
            Host.Run(() => FightEngine.Instance.avatars[0].Health = 100);
            Place(-60, 60);
            Host.Frames(12, Buttons.DPadLeft | Buttons.DPadDown, Buttons.DPadDown | LK);
            Assert.Equal(AnimationType.Block_Low, P1.AnimationType);
            Assert.Equal(100, P1.Health);
            Settle();

            // A jumping kick: blocked standing, not crouching.
            Place(-60, 60);
            JumpKick(Buttons.DPadLeft);
            Assert.Equal(AnimationType.Block_High, P1.AnimationType);
            Assert.Equal(100, P1.Health);
            Settle();
            Place(-60, 60);
            JumpKick(Buttons.DPadLeft | Buttons.DPadDown);
            Assert.True(P1.Health < 100);
        }

        /// <summary>
        /// Player 2 jumps straight up and kicks on the way down; player 1 holds his buttons from the kick on.
        /// </summary>
        static void JumpKick(Buttons p1)
        {
            Host.Frames(2, 0, Buttons.DPadUp);
            Host.Frames(25);
            Host.Frames(3, p1, HK);
            Host.Until(() => FightEngine.Instance.avatars[1].OnGround, 60, p1);
        }

        [Fact]
        public void ThrowLandsUnlessLpLkIsPressedAsItLands()
        {
            VersusFight();
            Place(-60, 60);
            Host.Press(LP | LK);
            Assert.Equal(AnimationType.Throw, P1.AnimationType);
            Assert.Equal(AnimationType.Hit_Thrown, P2.AnimationType);
            Assert.True(P2.Health < 100);
            Host.Until(() => FightEngine.Instance.avatars[1].IsFree, 240);

            Host.Run(() => FightEngine.Instance.avatars[1].Health = 100);
            Place(-60, 60);
            Host.Press(LP | LK, LP | LK);
            Assert.Equal(AnimationType.Deflected, P1.AnimationType);
            Assert.Equal(AnimationType.Deflected, P2.AnimationType);
            Assert.Equal(100, P1.Health);
            Assert.Equal(100, P2.Health);
        }

        [Fact]
        public void LightPunchCancelledIntoHeavyCountsATwoHitCombo()
        {
            FightEngine fe = VersusFight();
            Place(-60, 60);
            Host.Press(LP);
            Host.Until(() => FightEngine.Instance.avatars[0].hitConfirm, 20);
            Host.Press(HP);
            Settle();
            Assert.Equal(2, P2.combo.Count);
            Assert.Equal(100 - P2.Health, P2.combo.Damage);
            Assert.Contains(Host.Get(() => fe.popups.ToArray()), p => p is ComboPopUp);
        }

        [Fact]
        public void KnockOutScoresPerfectOnlyForAnUntouchedWinner()
        {
            FightEngine fe = VersusFight();
            Place(-60, 60);
            Host.Press(0, LP);
            Host.Frames(6);
            Assert.True(P1.Health < 100);
            KnockOutPlayerTwo();
            Host.Until(() => fe.gameState == FightEngine.FightState.EndRound, 120);
            Assert.False(Perfect(fe));
            Assert.Equal(1, fe.p1wins);
            Host.Until(() => fe.gameState == Fighting, 600);

            KnockOutPlayerTwo();
            Host.Until(() => fe.gameState == FightEngine.FightState.EndRound, 240);
            Assert.True(Perfect(fe));
        }

        [Fact]
        public void FightersTurnToFaceEachOtherOnlyWhenFree()
        {
            VersusFight();
            Place(-60, 60);
            Host.Frames(2, HK);
            // Crossed mid-kick: player 1 keeps facing right until the kick is over.
            Place(200, 0);
            Host.Frames(2);
            Assert.Equal(1, P2.direction);
            Assert.Equal(1, P1.direction);
            Settle();
            Assert.Equal(-1, P1.direction);
        }

        [Fact]
        public void FightersStayOnTheStageAndCannotWalkThroughEachOther()
        {
            VersusFight();
            // At most 1000 apart: walking back from -400 stops at -600.
            Host.Frames(90, Buttons.DPadLeft);
            Assert.Equal(-600, P1.Position.X, 1);
            // At the stage's edge, 150 in from MIN_X.
            Place(-1000, -800);
            Host.Frames(60, Buttons.DPadLeft);
            Assert.Equal(FightEngine.MIN_X + 150, P1.Position.X, 1);
            // Walking into the other stops at MIN_DISTANCE.
            Host.Frames(120, Buttons.DPadRight);
            Assert.True(P2.Position.X - P1.Position.X >= Avatar.MIN_DISTANCE - 1);
        }
    }
}
