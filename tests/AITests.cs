using System;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Menus;
using MovieClips;
using MyFightEngine;
using Xunit;

namespace AvatarFighter.Tests
{
    /// <summary>
    /// The CPU opponent, its choices and its strength.
    /// </summary>
    public class AITests
    {
        static Avatar You { get { return FightEngine.Instance.avatars[0]; } }
        static Avatar Cpu { get { return FightEngine.Instance.avatars[1]; } }

        static bool Blocking(Avatar a)
        {
            return a.AnimationType == AnimationType.Block_High || a.AnimationType == AnimationType.Block_Low;
        }

        /// <summary>
        /// RYAN on pad 1 against a CPU fighter that far to his right, the round already under way,
        /// with the CPU's strength set from the DIFFICULTY setting and the ladder's step. The CPU's
        /// dice are seeded, so that its choices are the same on every run.
        /// </summary>
        static void Fight(CharacterType cpu, float apart, AIBrain.AI_Difficulty setting, int ladder)
        {
            AIBrain.DIFFICULTYSETTING = setting;
            SingleGame.difficulty = ladder;
            MenuTests.ToMainMenu();
            Host.Run(() =>
            {
                Game1.Menus.Clear();
                Game1.Scene.replaceChildren(new FightEngine(1, new Character { type = CharacterType.Abe, name = "RYAN" },
                    new Character { type = cpu, name = FightEngine.CharacterName(cpu, null) }));
                FightEngine.Instance.ChangeState(FightEngine.FightState.Fighting);
                Cpu._position.X = You._position.X + apart;
                typeof(AIBrain).GetField("random", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new Random(1));
            });
        }

        static void Restore()
        {
            AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Easy;
            SingleGame.difficulty = 0;
        }

        /// <summary>
        /// With both fighters free at that distance, pad 1 sweeps (or jumps in with a kick); the
        /// CPU's answer over the next frames: the block it played, the hit it took while it was
        /// free to block, or Default when it was busy with a move of its own.
        /// </summary>
        static AnimationType Attack(bool jumpIn, float apart)
        {
            Host.Run(() => Cpu._position.X = You._position.X + apart);
            Host.Until(() => You.IsFree && Cpu.IsFree, 120);
            if (jumpIn)
            {
                Host.Frames(2, Buttons.DPadUp | Buttons.DPadRight);
                Host.Frames(12);
                Host.Frames(2, Buttons.B);
            }
            else
                Host.Frames(2, Buttons.DPadDown | Buttons.B);
            return Host.Get(() =>
            {
                for (int i = 0; i < 40; i++)
                {
                    bool free = Cpu.IsFree;
                    Host.Game.Frame(0, 0);
                    if (Blocking(Cpu))
                        return Cpu.AnimationType;
                    if (Cpu.IsHurt)
                        return free ? Cpu.AnimationType : AnimationType.Default;
                }
                return AnimationType.Default;
            });
        }

        [Fact]
        public void SinglePlayerCpuWalksInFromFarAndHitsTheIdlePlayer()
        {
            MenuTests.ToMainMenu();
            FightEngine before = Host.Get(() => FightEngine.Instance);
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Menus.Count > 0 && Game1.Menus[0] is CharacterMenu, 60);
            // The character screen takes input after its one-second fade.
            Host.Frames(60 + Menu.INIT_REPEATDELAY);
            Host.Press(Buttons.A);
            Host.Until(() => Game1.Scene[0] is SingleGame, 200);
            // A held button hurries the versus screen; the pad is then left alone.
            Host.Until(() => FightEngine.Instance != before && FightEngine.Instance != null, 200, Buttons.A);
            Assert.True(Host.Get(() => Cpu.IsAI && Cpu.brain != null && !You.IsAI));
            Host.Until(() => FightEngine.Instance.gameState == FightEngine.FightState.Fighting, 240);
            // Still where the round put it: the CPU does nothing before the fight starts.
            Assert.Equal(800, Host.Get(() => Cpu.Distance));

            Host.Until(() => You.Health < 100, 600);
            Assert.True(Host.Get(() => Cpu.Distance) < 300);
            Assert.True(Host.Get(() => Cpu.Position.X) < 200);
        }

        [Fact]
        public void BlocksLowAgainstASweepAndHighAgainstAJumpIn()
        {
            try
            {
                Fight(CharacterType.Boxer, 150, AIBrain.AI_Difficulty.Hard, 6);
                foreach (bool jumpIn in new[] { false, true })
                {
                    AnimationType answer = AnimationType.Default;
                    for (int i = 0; i < 5 && answer == AnimationType.Default; i++)
                        answer = Attack(jumpIn, jumpIn ? 300 : 150);
                    Assert.Equal(jumpIn ? AnimationType.Block_High : AnimationType.Block_Low, answer);
                }
            }
            finally
            {
                Restore();
            }
        }

        /// <summary>
        /// From far away the CPU walks in and fights the idle player: it presses LP+LK (its
        /// throw) only from up close, against a player it may throw.
        /// </summary>
        [Fact]
        public void ThrowsOnlyFromUpClose()
        {
            try
            {
                Fight(CharacterType.Boxer, 600, AIBrain.AI_Difficulty.Hard, 6);
                float nearest = Host.Get(() =>
                {
                    float d = Cpu.Distance;
                    for (int i = 0; i < 600; i++)
                    {
                        Host.Game.Frame(0, 0);
                        if (Cpu.brain.Input.buttons[MyInput.Input.X] && Cpu.brain.Input.buttons[MyInput.Input.A])
                            Assert.True(Cpu.Distance < Avatar.CLOSE_DISTANCE && You.Throwable, "throw pressed at " + Cpu.Distance);
                        d = Math.Min(d, Cpu.Distance);
                        You.Health = 100;
                    }
                    return d;
                });
                Assert.True(nearest < Avatar.CLOSE_DISTANCE);
            }
            finally
            {
                Restore();
            }
        }

        [Fact]
        public void UsesTheUltimateOnlyWhenItsDialIsFull()
        {
            try
            {
                Fight(CharacterType.Li, 200, AIBrain.AI_Difficulty.Hard, 6);
                AnimationType ultimate = Host.Get(() => SpecialMove.ultimates[(int)Cpu.ultimateType].light);
                Host.Run(() => Cpu.ultCooldown = 30);
                bool attacked = Host.Get(() =>
                {
                    bool a = false;
                    for (int i = 0; i < 150; i++)
                    {
                        Host.Game.Frame(0, 0);
                        Assert.NotEqual(ultimate, Cpu.AnimationType);
                        Assert.False(FightEngine.Instance.ultPause.inProgress);
                        a |= Cpu.IsAttacking;
                    }
                    return a;
                });
                Assert.True(attacked);

                Host.Run(() => Cpu.ultCooldown = 0);
                Host.Until(() => Cpu.AnimationType == ultimate, 150);
                Assert.Equal(2, Host.Get(() => FightEngine.Instance.ultPause.player));
            }
            finally
            {
                Restore();
            }
        }

        /// <summary>
        /// Eight times over, once both are free (or after five seconds), the CPU is put close by,
        /// pad 1 sweeps and then stands still for a second and a half: the blocks the CPU plays and the damage it does.
        /// </summary>
        static int[] Score(AIBrain.AI_Difficulty setting, int ladder)
        {
            Fight(CharacterType.Boxer, 150, setting, ladder);
            int[] score = new int[2];
            for (int k = 0; k < 8; k++)
            {
                Host.Run(() =>
                {
                    for (int i = 0; i < 300 && !(You.IsFree && Cpu.IsFree); i++)
                        Host.Game.Frame(0, 0);
                    Cpu._position.X = You._position.X + 150;
                });
                Host.Frames(2, Buttons.DPadDown | Buttons.B);
                Host.Run(() =>
                {
                    bool blocking = false;
                    for (int i = 0; i < 90; i++)
                    {
                        Host.Game.Frame(0, 0);
                        if (Blocking(Cpu) && !blocking)
                            score[0]++;
                        blocking = Blocking(Cpu);
                    }
                    score[1] += (int)(100 - You.Health);
                    You.Health = 100;
                    Cpu.Health = 100;
                });
            }
            return score;
        }

        [Fact]
        public void HardLateInTheLadderBlocksAndHitsMoreThanEasyAtItsStart()
        {
            try
            {
                int[] easy = Score(AIBrain.AI_Difficulty.Easy, 0);
                int[] hard = Score(AIBrain.AI_Difficulty.Hard, 5);
                string scores = "easy " + easy[0] + " blocks, " + easy[1] + " damage; hard " + hard[0] + ", " + hard[1];
                Assert.True(hard[0] > easy[0], scores);
                Assert.True(hard[1] > easy[1], scores);
            }
            finally
            {
                Restore();
            }
        }

    }
}
