using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using AvatarFighter;
using MovieClips;
using MyInput;

namespace MyFightEngine
{
    /// <summary>
    /// The CPU opponent: it reads the fight and presses the same inputs a player would. It picks a
    /// tactic (an AIState before MAX), breaks it into steps (the AIStates after MAX, and the
    /// tactics that are one step themselves) and carries them out frame by frame. Directions are
    /// held relative to the way its fighter faces, as the fighter reads them.
    /// </summary>
    public class AIBrain
    {
        public enum AI_Difficulty
        {
            Easy,
            Medium,
            Hard,
        }

        public static AI_Difficulty DIFFICULTYSETTING = AI_Difficulty.Easy;

        /// <summary>
        /// Distances between the fighters, in pixels: near enough to throw, to reach with a
        /// standing attack, and far enough to throw fireballs from.
        /// </summary>
        const float CLOSE_RANGE = Avatar.CLOSE_DISTANCE - 20;
        const float ATTACK_RANGE = 190;
        const float FAR_RANGE = 400;

        static Random random = new Random();

        Avatar self;

        public Input Input = new Input();
        public Input PrevInput = new Input();

        AIState tactic;
        List<AIState> steps = new List<AIState>();
        float stepTime;
        int stepFrame;
        int motionStep;
        int motionFrames;
        bool pressed;
        float thinkTimer;
        bool guard;
        float lastY;

        /// <summary>
        /// The attack (the opponent's animation) or projectile coming at this fighter, how long it
        /// has been seen, whether it was answered yet, and the height chosen to block it.
        /// </summary>
        object threat;
        float threatTime;
        bool answered;
        bool blockLow;

        public AIBrain(Avatar a)
        {
            self = a;
        }

        /// <summary>
        /// 0 on Easy at the start of the ladder; it grows with the setting and as the ladder goes on.
        /// </summary>
        public static float Skill
        {
            get { return MathHelper.Clamp(((int)DIFFICULTYSETTING * 3 + SingleGame.difficulty) / 12f, 0, 1); }
        }

        float ReactionTime { get { return 0.25f - 0.2f * Skill; } }
        double BlockChance { get { return 0.3 + 0.7 * Skill; } }
        double TacticChance { get { return 0.4 + 0.6 * Skill; } }

        public void Update(GameTime gameTime)
        {
            PrevInput = new Input(Input);
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            FightEngine engine = FightEngine.Instance;
            if (engine == null || engine.gameState != FightEngine.FightState.Fighting || Game1.Menus.Count > 0 || engine.avatars.Count < 2)
            {
                Input = new Input();
                steps.Clear();
                return;
            }

            // A frozen frame (the other fighter's ultimate pause) keeps holding what was held and
            // presses nothing new.
            if (dt <= 0)
                return;

            Input = new Input();
            Avatar foe = self.opponent;
            if (self.Dead || foe.Dead)
                return;

            // Being hit ends the plan; it thinks again once it recovers.
            if (self.IsHurt)
            {
                steps.Clear();
                thinkTimer = ReactionTime;
                return;
            }

            React(engine, foe, dt);

            if (steps.Count == 0)
            {
                // While it thinks, a watchful CPU guards against an opponent within reach:
                // crouching against one on the ground, standing against one in the air.
                if (guard && self.Distance < ATTACK_RANGE * 1.5f)
                    Hold(-self.direction, false, foe.OnGround);
                thinkTimer -= dt;
                if (thinkTimer <= 0)
                    SetTactic(random.NextDouble() < TacticChance ? RightTactic(engine, foe) : (AIState)random.Next(1, (int)AIState.MAX));
            }

            if (steps.Count > 0)
            {
                stepTime += dt;
                if (DoStep(steps[0], foe) || stepTime > 2)
                    NextStep();
                else
                    stepFrame++;
            }

            lastY = self.Position.Y;
        }

        void NextStep()
        {
            steps.RemoveAt(0);
            stepTime = 0;
            stepFrame = 0;
            pressed = false;
            motionStep = 0;
            motionFrames = 0;
            // The pause before the next tactic shrinks as it gets stronger.
            if (steps.Count == 0)
            {
                thinkTimer = ReactionTime + (float)random.NextDouble() * 1.5f * (1 - Skill);
                guard = random.NextDouble() < BlockChance;
            }
        }

        void SetSteps(AIState t, params AIState[] s)
        {
            tactic = t;
            steps.Clear();
            steps.AddRange(s);
            stepTime = 0;
            stepFrame = 0;
            pressed = false;
            motionStep = 0;
            motionFrames = 0;
        }

        /// <summary>
        /// The opponent's projectile flying at this fighter, or null.
        /// </summary>
        Fireball Incoming(FightEngine engine)
        {
            foreach (Fireball f in engine.fireballs)
            {
                if (f.owner != self && !f.explode && Math.Abs(f.Position.X - self.Position.X) < FAR_RANGE
                    && Math.Sign(f.Velocity.X) == Math.Sign(self.Position.X - f.Position.X))
                    return f;
            }
            return null;
        }

        /// <summary>
        /// Answers each attack or projectile once, after its reaction time: it blocks at the right
        /// height (or the wrong one, or not at all, more often when weaker), and counters after a
        /// blocked attack when it picks well.
        /// </summary>
        void React(FightEngine engine, Avatar foe, float dt)
        {
            Fireball f = Incoming(engine);
            object t = f;
            if (f == null && foe.IsAttacking && self.Distance < ATTACK_RANGE * 1.7f)
                t = foe.animation;

            if (t != threat)
            {
                threat = t;
                threatTime = 0;
                answered = false;
            }
            if (threat == null || answered)
                return;

            threatTime += dt;
            if (threatTime < ReactionTime)
                return;
            answered = true;

            // Low attacks are blocked crouching, the others standing (attacks from the air must
            // be).
            bool low = f == null && Avatar.IsLowAttack(foe.AnimationType);
            double r = random.NextDouble();
            if (r < BlockChance)
                blockLow = low;
            else if (r < (1 + BlockChance) / 2)
                blockLow = !low;
            else
                return;

            if (f != null)
                SetSteps(AIState.Defend, AIState.BlockFireball);
            else if (random.NextDouble() < TacticChance)
                SetSteps(AIState.Counter, AIState.Block, AIState.CloseDistance, AIState.HeavyAttack);
            else
                SetSteps(AIState.Defend, AIState.Block);
        }

        /// <summary>
        /// The tactic that fits the fight: the ultimate when ready, fireballs from afar, moving
        /// in from mid range, throws and combos up close.
        /// </summary>
        AIState RightTactic(FightEngine engine, Avatar foe)
        {
            float dist = self.Distance;
            if (foe.Invulnerable)
                return AIState.Move;
            if (self.ultCooldown <= 0)
                return AIState.Special_1;

            if (dist > FAR_RANGE)
            {
                // A fireball, when it has one and none of its own is on screen.
                bool ownFireball = engine.fireballs.Exists(delegate(Fireball f) { return f.owner == self; });
                for (int i = 0; i < self.specials.Length; i++)
                {
                    if (!ownFireball && SpecialMove.moves[(int)self.specials[i]].type == SpecialType.Fireball)
                        return i == 0 ? AIState.Special_1 : AIState.Special_2;
                }
                return Pick(AIState.Move, AIState.RunIn);
            }
            if (dist > ATTACK_RANGE)
                return Pick(AIState.Move, AIState.JumpIn, AIState.RunIn, AIState.Special_3, AIState.Special_4);
            if (!foe.Throwable)
                return Pick(AIState.SweepCombo, AIState.Sweep, AIState.LaunchCombo, AIState.Poke);
            return Pick(AIState.Throw, AIState.RegularCombo, AIState.SweepCombo, AIState.LaunchCombo, AIState.Sweep, AIState.Poke);
        }

        static AIState Pick(params AIState[] choices)
        {
            return choices[random.Next(choices.Length)];
        }

        /// <summary>
        /// The steps that carry out a tactic.
        /// </summary>
        void SetTactic(AIState t)
        {
            switch (t)
            {
                case AIState.Move: SetSteps(t, AIState.CloseDistance); break;
                case AIState.Sweep: SetSteps(t, AIState.CloseDistance, AIState.Sweep); break;
                case AIState.Throw: SetSteps(t, AIState.CloseDistance, AIState.Throw); break;
                case AIState.JumpIn: SetSteps(t, AIState.JumpIn, AIState.HeavyAttack, AIState.LightAttack); break;
                case AIState.RunIn: SetSteps(t, AIState.RunIn, AIState.LightAttack, AIState.HeavyAttack); break;
                case AIState.Poke: SetSteps(t, AIState.CloseDistance, AIState.LightAttack); break;
                case AIState.RegularCombo: SetSteps(t, AIState.CloseDistance, AIState.LightAttack, AIState.HeavyAttack); break;
                case AIState.SweepCombo: SetSteps(t, AIState.CloseDistance, AIState.LightAttack, AIState.Sweep); break;
                case AIState.LaunchCombo: SetSteps(t, AIState.CloseDistance, AIState.LightAttack, AIState.Special_3); break;
                case AIState.Defend: SetSteps(t, AIState.KeepAtDistance); break;
                case AIState.Counter: SetSteps(t, AIState.Block, AIState.CloseDistance, AIState.HeavyAttack); break;
                default:
                    // Special_1..4, or the ultimate instead when its dial is full. A projectile
                    // is thrown from anywhere, a special done in the air from a jump, the others
                    // from up close.
                    AIState s = self.ultCooldown <= 0 ? AIState.Ultimate : t;
                    SpecialMove m = Move(s);
                    if (m.type == SpecialType.Fireball || (s == AIState.Ultimate && self.ultimateType == Ultimates.SuperFireball))
                        SetSteps(t, s);
                    else if (m.type == SpecialType.InAir)
                        SetSteps(t, AIState.CloseDistance, AIState.JumpIn, s);
                    else
                        SetSteps(t, AIState.CloseDistance, s);
                    break;
            }
        }

        /// <summary>
        /// The move a special step performs: Special_1 and Special_3 the first special, Special_2
        /// and Special_4 the second (3 and 4 with the heavy button), or the ultimate.
        /// </summary>
        SpecialMove Move(AIState s)
        {
            if (s == AIState.Ultimate)
                return SpecialMove.ultimates[(int)self.ultimateType];
            int i = s == AIState.Special_1 || s == AIState.Special_3 ? 0 : 1;
            return SpecialMove.moves[(int)self.specials[i]];
        }

        /// <summary>
        /// Carries out one step for this frame; true when it is done.
        /// </summary>
        bool DoStep(AIState s, Avatar foe)
        {
            float dist = self.Distance;
            int forward = self.direction;
            bool crouch = tactic == AIState.SweepCombo;

            switch (s)
            {
                case AIState.CloseDistance:
                    // Pokes and sweeps from their reach, the rest from up close.
                    if (dist < (tactic == AIState.Poke || tactic == AIState.Sweep ? ATTACK_RANGE - 20 : CLOSE_RANGE))
                        return true;
                    Hold(forward, false, false);
                    return false;

                case AIState.KeepAtDistance:
                    Hold(-forward, false, false);
                    return (dist > ATTACK_RANGE && stepTime > 0.5f) || stepTime > 1.2f;

                case AIState.Block:
                case AIState.BlockFireball:
                    // Holding back blocks while the attack lasts; down-back against low ones.
                    if (threat == null && stepTime > 0.1f)
                        return true;
                    Hold(-forward, false, blockLow);
                    return false;

                case AIState.RunIn:
                    // A double tap of forward dashes, and holding it keeps running.
                    if (stepFrame < 2 || stepFrame >= 4)
                        Hold(forward, false, false);
                    return dist < CLOSE_RANGE;

                case AIState.JumpIn:
                    Hold(forward, true, false);
                    return !self.OnGround || stepTime > 0.3f;

                case AIState.LightAttack:
                    return Attack(crouch, random.Next(2) == 0 ? Input.X : Input.A);

                case AIState.HeavyAttack:
                    // In the air the attack waits until the jump comes down.
                    if (!self.OnGround && self.Position.Y <= lastY)
                        return false;
                    return Attack(crouch, random.Next(2) == 0 ? Input.Y : Input.B);

                case AIState.Sweep:
                    return Attack(true, Input.B);

                case AIState.Throw:
                    // LP+LK, only near an opponent that may be thrown.
                    if (!pressed && (dist >= CLOSE_RANGE || !foe.Throwable))
                        return false;
                    return Attack(false, Input.X, Input.A);

                default:
                    return Special(s, Move(s));
            }
        }

        /// <summary>
        /// Holds a direction: side is +1 for right, -1 for left, 0 for neither.
        /// </summary>
        void Hold(int side, bool up, bool down)
        {
            Input.buttons[Input.LEFT] = side < 0;
            Input.buttons[Input.RIGHT] = side > 0;
            Input.buttons[Input.UP] = up;
            Input.buttons[Input.DOWN] = down;
        }

        /// <summary>
        /// Holds one step of a motion, relative to the way its fighter faces.
        /// </summary>
        void Hold(Inputs d)
        {
            bool forward = d == Inputs.UpForward || d == Inputs.Forward || d == Inputs.DownForward || d == Inputs.ANY_Forward;
            bool back = IsBack(d);
            bool up = d == Inputs.Up || d == Inputs.UpForward || d == Inputs.UpBackward || d == Inputs.ANY_Up;
            bool down = d == Inputs.Down || d == Inputs.DownForward || d == Inputs.DownBackward || d == Inputs.ANY_Down;
            Hold(forward ? self.direction : back ? -self.direction : 0, up, down);
        }

        static bool IsBack(Inputs d)
        {
            return d == Inputs.UpBackward || d == Inputs.Backward || d == Inputs.DownBackward || d == Inputs.ANY_Backward;
        }

        /// <summary>
        /// Presses the buttons once, as new presses, when its fighter is free to attack (or its
        /// attack hit, so it may be cancelled); done once that attack is over or has connected.
        /// </summary>
        bool Attack(bool crouch, params int[] buttons)
        {
            Hold(0, false, crouch);
            if (!pressed)
            {
                if (!self.IsFree && !self.IsJumping && !(self.IsAttacking && self.hitConfirm))
                    return false;
                foreach (int b in buttons)
                {
                    if (PrevInput.buttons[b])
                        return false;
                }
                foreach (int b in buttons)
                    Input.buttons[b] = true;
                pressed = true;
                stepFrame = 0;
                return false;
            }
            return stepFrame > 1 && (!self.IsAttacking || self.animation.Connected);
        }

        /// <summary>
        /// Enters a special's motion, two frames per direction, then its button with the last
        /// direction still held: the heavy one for Special_3, Special_4 and the ultimate.
        /// </summary>
        bool Special(AIState s, SpecialMove m)
        {
            if (motionStep < m.motion.Length)
            {
                Inputs d = m.motion[motionStep];
                Hold(d);
                if (++motionFrames == 2)
                {
                    motionStep++;
                    motionFrames = 0;
                }
                return false;
            }
            Hold(m.motion[m.motion.Length - 1]);
            if (!pressed)
            {
                bool heavy = s != AIState.Special_1 && s != AIState.Special_2;
                Input.buttons[m.button == AttackButton.Punch ? (heavy ? Input.Y : Input.X) : (heavy ? Input.B : Input.A)] = true;
                pressed = true;
                return false;
            }
            return !self.IsAttacking || stepTime > 1.5f;
        }
    }
}
