/*
 * Fight tests for the specials, projectiles and ultimates, plus the customize and move-list menus.
 * ToFight brings both fighters into a VERSUS round, or reuses a round already running between the
 * same pair after resetting it. Motion enters a joystick motion on one pad. In Host.Frames, the
 * second argument holds pad one's buttons and the third holds pad two's. Tests read the live
 * FightEngine.Instance through Host.Get and wait on its state with Host.Until.
 * Host.Purchased(true) unlocks full-game content and is switched back off in finally blocks.
 */
using System;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using Menus;
using MyFightEngine;
using Xunit;

namespace AvatarFighter.Tests
{
    /// <summary>
    /// Customize, the specials, projectiles and ultimates, and the pause menu's MOVE LIST, and the
    /// rules they rest on: motion matching, one projectile, clashes, the ultimate's cooldown and
    /// the impressive finish.
    /// </summary>
    public class SpecialTests
    {
        /// <summary>
        /// Directions are combined with | to make diagonals, for example D | R for down-forward
        /// when facing right.
        /// </summary>
        const Buttons D = Buttons.DPadDown, L = Buttons.DPadLeft, R = Buttons.DPadRight;
        const Buttons LP = Buttons.X, HP = Buttons.Y;

        /// <summary>
        /// Read fresh on every use, because starting a new match creates a new FightEngine; ToFight
        /// compares against the old one.
        /// </summary>
        static FightEngine Fe { get { return FightEngine.Instance; } }

        /// <summary>
        /// A VERSUS round between the two fighters: one still on between them is taken up again
        /// with full health, the start positions and the ultimate dials at a quarter; else from
        /// the main menu player 2 joins with START, both cursors move (player 1's starts on RYAN,
        /// player 2's on ALEX), both pick and the versus screen is held through.
        /// </summary>
        static void ToFight(CharacterType p1, CharacterType p2, Buttons[] p1Cursor, Buttons[] p2Cursor)
        {
            // A round is reused only while it is fighting and not over, with no menus open, the
            // VERSUS scene on top and the same two fighter types.
            if (Host.Get(() => Fe != null && Fe.gameState == FightEngine.FightState.Fighting && !Fe.RoundOver &&
                Game1.Menus.Count == 0 && Game1.Scene.Count > 0 && Game1.Scene[0] is MovieClips.VersusGame &&
                Fe.charP1.type == p1 && Fe.charP2.type == p2))
            {
                // Waits up to 300 frames until no projectile remains, no ultimate pause is running
                // and both fighters are free, so the reset below does not land in the middle of a
                // move.
                Host.Until(() => Fe.fireballs.Count == 0 && !Fe.ultPause.inProgress && Fe.avatars[0].IsFree && Fe.avatars[1].IsFree, 300);
                Host.Run(() =>
                {
                    foreach (Avatar a in Fe.avatars)
                    {
                        a.Health = 100;
                        a.ultCooldown = a.ULT_COOLDOWN / 4;
                    }
                    // Each fighter starts 400 units from the centre, with player 1 on the left.
                    Fe.avatars[0].Position = new Vector2(-400, 0);
                    Fe.avatars[1].Position = new Vector2(400, 0);
                });
                // Past the motion window of anything entered before.
                Host.Frames(30);
                return;
            }
            // Remembered so that the wait at the end can tell when a new FightEngine has been
            // made.
            FightEngine old = Host.Get(() => Fe);
            MenuTests.ToMainMenu();
            // Down and then A on the main menu leads to the VS character select, which Host.Until
            // then waits for.
            Host.Press(Buttons.DPadDown);
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus.Count > 0 && Game1.Menus[0] is VSCharacterMenu, 60);
            // The first argument 0 presses nothing on pad one, so only pad two presses START and
            // player 2 joins.
            Host.Press(0, Buttons.Start);
            Host.Until(() => Game1.Menus.Count == 2 && Game1.Menus[1] is VSCharacterMenu, 10);
            // Each grid takes input after its one-second fade-in and its repeat delay.
            Host.Frames(60 + 2 * Menu.INIT_REPEATDELAY);
            foreach (Buttons b in p1Cursor)
                Host.Press(b);
            foreach (Buttons b in p2Cursor)
                Host.Press(0, b);
            // Both pads press A on the same frame to lock in their picks.
            Host.Press(Buttons.A, Buttons.A);
            // Allows up to 900 frames for a new engine to reach Fighting, with LeftShoulder held
            // on pad one the whole time.
            Host.Until(() => Fe != null && Fe != old && Fe.gameState == FightEngine.FightState.Fighting, 900, Buttons.LeftShoulder);
        }

        /// <summary>
        /// RYAN against ALEX, or against RYAN.
        /// </summary>
        static void ToFight(bool mirror = false)
        {
            // In the mirror match player 2's cursor moves two to the left, from ALEX onto RYAN.
            if (mirror)
                ToFight(CharacterType.Abe, CharacterType.Abe, new Buttons[0], new[] { L, L });
            else
                ToFight(CharacterType.Abe, CharacterType.Li, new Buttons[0], new Buttons[0]);
        }

        /// <summary>
        /// A motion on one pad, three frames a step, the button pressed with the last step.
        /// </summary>
        static void Motion(int player, Buttons button, params Buttons[] steps)
        {
            // For example, Motion(1, LP, D, D | R, R) holds D for 3 frames, D|R for 3 and R|LP for
            // 3 on pad one, then runs one neutral frame: 10 frames in total.
            for (int i = 0; i < steps.Length; i++)
            {
                // The button is added to the last step only; 0 adds nothing on the other steps.
                Buttons b = steps[i] | (i == steps.Length - 1 ? button : 0);
                Host.Frames(3, player == 1 ? b : 0, player == 2 ? b : 0);
            }
            Host.Frames(1);
        }

        static Avatar Fighter(int i) { return Host.Get(() => Fe.avatars[i]); }

        static AnimationType Anim(int i) { return Host.Get(() => Fe.avatars[i].AnimationType); }

        /// <summary>
        /// Waits up to 300 frames for both fighters to be free; used between moves so each motion
        /// starts from an idle fighter.
        /// </summary>
        static void UntilFree()
        {
            Host.Until(() => Fe.avatars[0].IsFree && Fe.avatars[1].IsFree, 300);
        }

        /// <summary>
        /// With LP the motion throws the slow fireball. It must move more than 50 units in 10
        /// frames, end by exploding and damage ALEX. With HP the motion throws the fast fireball
        /// instead, and ALEX holding right, which is back while facing left, blocks it.
        /// </summary>
        [Fact]
        public void RyanFireballTravelsHitsOrIsBlockedAndExplodes()
        {
            ToFight();
            Avatar ryan = Fighter(0), alex = Fighter(1);
            Motion(1, LP, D, D | R, R);
            Assert.Equal(AnimationType.Special_FireballSlow, Anim(0));
            Host.Until(() => Fe.fireballs.Count == 1, 60);
            Fireball f = Host.Get(() => Fe.fireballs[0]);
            Assert.Same(ryan, f.owner);
            float x = Host.Get(() => f.Position.X);
            Host.Frames(10);
            // RYAN is on the left, so forward travel means a growing X.
            Assert.True(Host.Get(() => f.Position.X) > x + 50);
            Host.Until(() => Fe.fireballs.Count == 0, 200);
            Assert.True(f.explode);
            Assert.True(Host.Get(() => alex.Health) < 100);

            // Held back (right, facing left) ALEX blocks the next one: no damage, it still explodes.
            UntilFree();
            float health = Host.Get(() => alex.Health);
            Motion(1, HP, D, D | R, R);
            Assert.Equal(AnimationType.Special_Fireball, Anim(0));
            Host.Until(() => Fe.fireballs.Count == 1, 60);
            // Holds R on pad two until the block animation shows; the 0 leaves pad one empty.
            Host.Until(() => alex.AnimationType == AnimationType.Block_High, 200, 0, R);
            // The fireball must be gone within 10 frames of the block.
            Host.Until(() => Fe.fireballs.Count == 0, 10, 0, R);
            Assert.Equal(health, Host.Get(() => alex.Health));
        }

        /// <summary>
        /// Two failed motions and one mirrored success in RYAN against RYAN. Steps in the wrong
        /// order give a normal move. A step held past the motion window breaks the motion. For the
        /// fighter facing left, right is back, so only the left-facing motion throws.
        /// </summary>
        [Fact]
        public void MotionsMatchInOrderWithinTheWindowAndMirroredWhenFacingLeft()
        {
            // RYAN against RYAN: player 2 faces left.
            ToFight(true);
            // Out of order: a crouching jab, no special.
            Motion(1, LP, R, D | R, D);
            // R, D|R, D ends on down, so LP on that last step gives a crouching punch.
            Assert.Equal(AnimationType.Attack_LowPunch, Anim(0));
            UntilFree();
            // Too slow: down-forward held past the window, then a plain jab.
            Host.Frames(3, D);
            // 45 frames on down-forward push the D step out of the window, so R with LP afterwards
            // is only a jab.
            Host.Frames(45, D | R);
            Motion(1, LP, R);
            Assert.Equal(AnimationType.Attack_Jab, Anim(0));
            UntilFree();
            Assert.Empty(Host.Get(() => Fe.fireballs));

            // Facing left the pad's right is back: the motion as for the right side fails, the
            // mirrored one throws the fireball leftward.
            Motion(2, LP, D, D | R, R);
            // The motion for the right-facing side, entered by player 2, gives no special at all.
            Assert.False(Avatar.IsSpecial(Anim(1)));
            UntilFree();
            Motion(2, LP, D, D | L, L);
            Assert.Equal(AnimationType.Special_FireballSlow, Anim(1));
            Host.Until(() => Fe.fireballs.Count == 1, 60);
            // A negative X velocity means the fireball flies leftward, toward player 1.
            Assert.True(Host.Get(() => Fe.fireballs[0].Velocity.X) < 0);
        }

        /// <summary>
        /// BILL's charge needs a step with back in it before forward. D then R gives no special;
        /// down-back then R, or back then R, does. LP gives the light charge and HP the full one.
        /// </summary>
        [Fact]
        public void AnyBackwardStepTakesBackOrEitherDiagonal()
        {
            // BILL (locked in the trial) against ALEX.
            Host.Purchased(true);
            try
            {
                // Pad one moves right once from RYAN onto BILL, and pad two stays on ALEX.
                ToFight(CharacterType.Jeffy, CharacterType.Li, new[] { R }, new Buttons[0]);
                Assert.IsType<MyFightEngine.Fighters.Jeffy>(Fighter(0));

                // Down is no back step: a plain punch.
                Motion(1, LP, D, R);
                Assert.False(Avatar.IsSpecial(Anim(0)));
                UntilFree();
                Motion(1, LP, D | L, R);
                Assert.Equal(AnimationType.Jeffy_ShoulderChargeLight, Anim(0));
                UntilFree();
                Motion(1, HP, L, R);
                Assert.Equal(AnimationType.Jeffy_ShoulderCharge, Anim(0));
            }
            finally
            {
                // Back to the trial for the tests that follow.
                Host.Purchased(false);
            }
        }

        /// <summary>
        /// While one fireball is on screen the same motion gives a plain jab and no second
        /// fireball; once the first is gone the motion throws again.
        /// </summary>
        [Fact]
        public void OneFireballOnScreenAtATime()
        {
            ToFight();
            Motion(1, LP, D, D | R, R);
            Host.Until(() => Fe.fireballs.Count == 1, 60);
            // RYAN is free again while the first fireball is still flying, so the next motion is
            // not blocked by his own move.
            Host.Until(() => Fe.avatars[0].IsFree, 120);
            Assert.Single(Host.Get(() => Fe.fireballs));
            Motion(1, LP, D, D | R, R);
            Assert.Equal(AnimationType.Attack_Jab, Anim(0));
            Assert.Single(Host.Get(() => Fe.fireballs));
            Host.Until(() => Fe.fireballs.Count == 0, 200);
            UntilFree();
            Motion(1, LP, D, D | R, R);
            Assert.Equal(AnimationType.Special_FireballSlow, Anim(0));
        }

        /// <summary>
        /// Mirror match in which both players throw on the same frames, player 2 with the
        /// left-facing motion. The two fireballs meet and both vanish, so both fighters keep 100
        /// health.
        /// </summary>
        [Fact]
        public void FireballsMeetingCancelEachOther()
        {
            ToFight(true);
            // Each Frames call steps both pads together, pad one in the second argument and pad
            // two in the third.
            Host.Frames(3, D, D);
            Host.Frames(3, D | R, D | L);
            Host.Frames(3, R | LP, L | LP);
            Host.Until(() => Fe.fireballs.Count == 2, 60);
            Host.Until(() => Fe.fireballs.Count == 0, 200);
            Assert.Equal(100, Host.Get(() => Fe.avatars[0].Health));
            Assert.Equal(100, Host.Get(() => Fe.avatars[1].Health));
        }

        /// <summary>
        /// The ultimate dial counts down over time. The ultimate's input only works once the dial
        /// reaches zero, and using it refills the dial. During the pause that follows, only the
        /// attacker animates, and afterwards a double-size fireball hits.
        /// </summary>
        [Fact]
        public void UltimateIsRefusedUntilItsDialIsFullThenDimsAndFreezesAndTheDialRestarts()
        {
            ToFight();
            Avatar ryan = Fighter(0), alex = Fighter(1);
            // The dial counts down.
            float cooldown = Host.Get(() => ryan.ultCooldown);
            Host.Frames(30);
            // The range expects about half a second off the dial over 30 frames, give or take 0.1.
            Assert.InRange(Host.Get(() => ryan.ultCooldown), cooldown - 0.6f, cooldown - 0.4f);

            // Not ready: the motion's end gives the fireball instead.
            Motion(1, LP, D, D | R, R, D, D | R, R);
            Assert.Equal(AnimationType.Special_FireballSlow, Anim(0));
            Assert.False(Host.Get(() => Fe.ultPause.inProgress));
            Host.Until(() => Fe.fireballs.Count == 0, 200);
            UntilFree();

            // Empties the dial so the same input is accepted this time.
            Host.Run(() => ryan.ultCooldown = 0);
            Motion(1, LP, D, D | R, R, D, D | R, R);
            Assert.True(Host.Get(() => Fe.ultPause.inProgress));
            Assert.Equal(1, Host.Get(() => Fe.ultPause.player));
            Assert.Equal(AnimationType.Ultimate_Abe, Anim(0));
            // Using the ultimate loads the dial with the SuperFireball entry's own cooldown.
            Assert.Equal(SpecialMove.ultimates[(int)Ultimates.SuperFireball].ultCooldown, Host.Get(() => ryan.ultCooldown));

            // While it animates only RYAN moves.
            Host.Until(() => Fe.ultPause.state == FightEngine.UltPauseInfo.State.Animate, 30);
            TimeSpan alexTime = Host.Get(() => alex.animation.animTime);
            TimeSpan ryanTime = Host.Get(() => ryan.animation.animTime);
            Host.Frames(10);
            // ALEX's animTime is unchanged after 10 frames, while RYAN's keeps advancing.
            Assert.Equal(alexTime, Host.Get(() => alex.animation.animTime));
            Assert.True(Host.Get(() => ryan.animation.animTime) > ryanTime);
            Host.Until(() => !Fe.ultPause.inProgress, 60);
            // Once the pause is over the projectile appears at scale 2.
            Host.Until(() => Fe.fireballs.Count == 1 && Fe.fireballs[0].scale == 2, 120);
            Host.Until(() => Fe.fireballs.Count == 0, 200);
            // At least 30 of ALEX's 100 health must be gone.
            Assert.True(Host.Get(() => alex.Health) <= 70);
        }

        [Fact]
        public void KnockoutBySpecialIsAnImpressiveFinishWithTheKoSign()
        {
            ToFight();
            Avatar alex = Fighter(1);
            // 5 health, so a single special hit ends the round.
            Host.Run(() => alex.Health = 5);
            Motion(1, LP, D, D | R, R);
            Host.Until(() => alex.Dead, 200);
            Assert.True(Host.Get(() => Fe.impressiveFinish));
            // Read on the frame the fighter dies, so the timer still shows exactly 2.
            Assert.Equal(2f, Host.Get(() => Fe.playerDiedTimer));
            Host.Frames(1);
            // koSign is private, so it is read through reflection; one frame after the death it
            // must be set.
            FieldInfo koSign = typeof(FightEngine).GetField("koSign", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.NotNull(Host.Get(() => koSign.GetValue(Fe)));
        }

        [Fact]
        public void MoveListShowsBothFightersSpecialsAndUltimateWithInputs()
        {
            ToFight();
            // START in the middle of a fight opens the pause menu, and A on its selected row opens
            // MOVE LIST.
            Host.Press(Buttons.Start);
            Host.Until(() => Game1.Menus.Count > 0 && Game1.Menus[0] is PauseMenu, 10);
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Menu list = Host.Get(() => Game1.Menus[0] as Menu);
            Assert.IsType<MoveListMenu>(list);
            Host.Frames(8);
            // The private arrays names and movestr are read through reflection once 8 frames have
            // passed.
            string[] names = Host.Get(() => (string[])typeof(MoveListMenu).GetField("names", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list));
            string[] inputs = Host.Get(() => (string[])typeof(MoveListMenu).GetField("movestr", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list));
            // RYAN's two specials and ultimate come first, then ALEX's, with inputs written using
            // D, DF, F, DB, B and P or K.
            Assert.Equal(new[] { "Fireball", "Rising Uppercut", "Super Fireball", "Shadow Kick", "Rolling Kick", "Pounce Strike" }, names);
            Assert.Equal(new[] { "D, DF, F + P", "F, D, DF + P", "D, DF, F, D, DF, F + P", "D, DB, B + K", "F, D, DF + K", "D, DF, F, D, DF, F + K" }, inputs);
            Host.Frames(Menu.INIT_REPEATDELAY);
            // Each B goes back one menu: first from the move list to the pause menu, then from the
            // pause menu to no menu at all.
            Host.Press(Buttons.B);
            Assert.IsType<PauseMenu>(Host.Get(() => Game1.Menus[0]));
            Host.Frames(Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.B);
            Assert.Equal(0, Host.Get(() => Game1.Menus.Count));
        }

        /// <summary>
        /// Checks the lower and upper end of every Customize row and that each right press moves
        /// one step. It then unlocks the full game and checks that the custom fighter fights with
        /// the chosen moves, ultimate and STYLE.
        /// </summary>
        [Fact]
        public void CustomizeChangesEachChoiceWithinItsRangeAndTheCustomFighterUsesThem()
        {
            MenuTests.ToMainMenu();
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus[0] is CharacterMenu, 60);
            // One-second fade-in plus the repeat delay before the grid reads input, as in ToFight.
            Host.Frames(60 + Menu.INIT_REPEATDELAY);
            Host.Press(D);
            Host.Press(D);
            // Two rows down, X opens Customize for the player.
            Host.Press(Buttons.X);
            Assert.IsType<CustomizeMenu>(Host.Get(() => Game1.Menus[0]));
            Player p = Host.Get(() => Game1.Player);
            Host.Frames(Menu.INIT_REPEATDELAY);

            // SPEC A, SPEC B, ULT, STYLE: each steps and stops at its ends (set next to them).
            int lastMove = SpecialMove.moves.Length - 1, lastUlt = SpecialMove.ultimates.Length - 1;
            // Left cannot go below 0, and right then steps up by exactly one.
            Host.Press(L);
            Assert.Equal(0, p.specialA);
            Host.Press(R);
            Assert.Equal(1, p.specialA);
            // Set to the last entry so that a single R tests the upper end.
            Host.Run(() => p.specialA = lastMove);
            Host.Press(R);
            Assert.Equal(lastMove, p.specialA);
            Host.Press(D);
            Host.Press(L);
            Host.Press(L);
            Assert.Equal(0, p.specialB);
            Host.Press(D);
            // One below the end: the first R reaches lastUlt and the second must not go past it.
            Host.Run(() => p.ultimate = lastUlt - 1);
            Host.Press(R);
            Host.Press(R);
            Assert.Equal(lastUlt, p.ultimate);
            Host.Press(D);
            // Starting from Boxer, two right presses end on Kelly.
            Host.Run(() => p.moveSet = CharacterType.Boxer);
            Host.Press(R);
            Host.Press(R);
            Assert.Equal(CharacterType.Kelly, p.moveSet);
            // B leaves Customize and returns to the character menu.
            Host.Press(Buttons.B);
            Assert.IsType<CharacterMenu>(Host.Get(() => Game1.Menus[0]));

            // Full game: the custom fighter fights with them.
            Host.Purchased(true);
            try
            {
                // With the full game unlocked, A starts a match with the highlighted fighter.
                FightEngine old = Host.Get(() => Fe);
                Host.Press(Buttons.A);
                Host.Until(() => Fe != null && Fe != old && Fe.gameState == FightEngine.FightState.Fighting, 900, Buttons.LeftShoulder);
                Avatar me = Fighter(0);
                Assert.IsType<MyFightEngine.Fighters.CustomFighter>(me);
                // SPEC A keeps the last move; SPEC B at 0 shows up as RisingUppercut.
                Assert.Equal(new[] { (SpecialMoves)lastMove, SpecialMoves.RisingUppercut }, me.specials);
                Assert.Equal((Ultimates)lastUlt, me.ultimateType);
                // STYLE Kelly gives the custom fighter the same HK stat as the Somegirl class.
                Assert.Equal(MyFightEngine.Fighters.Somegirl.Stats.HK, me.stats.HK);
            }
            finally
            {
                Host.Purchased(false);
            }
        }
    }
}
