using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;

namespace MyFightEngine
{
    /// <summary>
    /// The fighter's special moves and ultimate: the motion history, the moves and their effects.
    /// </summary>
    public partial class Avatar
    {
        /// <summary>
        /// Seconds a motion may take per step, from leaving its first direction to the button.
        /// </summary>
        public const float MOTION_TIME_PER_STEP = 0.2f;

        /// <summary>
        /// Height above the feet where projectiles fly.
        /// </summary>
        const float PROJECTILE_Y = -250;

        /// <summary>
        /// The directions held lately (relative to facing), each with the time it began; a new
        /// entry only when the direction changes.
        /// </summary>
        List<Inputs> motionDirs = new List<Inputs>();
        List<float> motionTimes = new List<float>();
        float motionClock;

        /// <summary>
        /// The last frame of the special in progress seen, so each frame's effect runs once.
        /// </summary>
        int specialFrame = -1;
        float specialTime;
        float shieldTimer;
        float invincibleTimer;

        /// <summary>
        /// The projectile shield ultimate: projectiles bounce back at their thrower.
        /// </summary>
        public bool IsShielded { get { return shieldTimer > 0; } }
        /// <summary>
        /// The invincibility ultimate: attacks and projectiles pass through.
        /// </summary>
        public bool IsInvincible { get { return invincibleTimer > 0; } }

        /// <summary>
        /// Records the direction held at a time (seconds).
        /// </summary>
        public void RecordDirection(Inputs dir, float time)
        {
            motionClock = time;
            if (motionDirs.Count > 0 && motionDirs[motionDirs.Count - 1] == dir)
                return;
            motionDirs.Add(dir);
            motionTimes.Add(time);
            // The longest motion has six steps; sixteen entries leave room for the ones between.
            if (motionDirs.Count > 16)
            {
                motionDirs.RemoveAt(0);
                motionTimes.RemoveAt(0);
            }
        }

        /// <summary>
        /// True when the directions held lately end in the motion: its last step is held now (or
        /// was, just before returning to neutral) and the earlier steps came before it in order,
        /// other directions between them allowed, the first one left no longer ago than
        /// MOTION_TIME_PER_STEP per step.
        /// </summary>
        public bool MotionDone(Inputs[] motion)
        {
            int i = motionDirs.Count - 1;
            int m = motion.Length - 1;
            if (i >= 0 && motionDirs[i] == Inputs.None)
                i--;
            if (i < 0 || !SpecialMove.Matches(motion[m], motionDirs[i]))
                return false;
            float earliest = motionClock - MOTION_TIME_PER_STEP * motion.Length;
            for (m--, i--; m >= 0 && i >= 0; i--)
            {
                // Entry i was left when entry i + 1 began.
                if (motionTimes[i + 1] < earliest)
                    return false;
                if (SpecialMove.Matches(motion[m], motionDirs[i]))
                    m--;
            }
            return m < 0;
        }

        /// <summary>
        /// Runs every frame before the fighter acts: records the direction held, counts the
        /// ultimate down and drives the special in progress.
        /// </summary>
        void UpdateSpecials(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            RecordDirection(HeldDirection, motionClock + dt);

            FightEngine fe = FightEngine.Instance;
            Avatar opp = opponent;
            if (fe == null || opp == null)
                return;
            if (fe.gameState == FightEngine.FightState.Fighting && ultCooldown > 0)
                ultCooldown -= dt;
            // The shield and the invincibility glow while they last, a burst every tenth of a second.
            bool tick = (int)(motionClock * 10) != (int)((motionClock - dt) * 10);
            shieldTimer -= dt;
            invincibleTimer -= dt;
            if (IsShielded && tick)
                fe.TriggerParticle(ParticleType.Magic, At(40, -200));
            if (IsInvincible && tick)
                fe.TriggerParticle(ParticleType.Flame, At(0, -150));

            AnimationType t = AnimationType;
            if (!IsSpecial(t))
            {
                specialFrame = -1;
                return;
            }
            specialTime += dt;
            int frame = animation.CurrFrame;
            bool first = frame != specialFrame;
            specialFrame = frame;
            bool active = animation.HitArea != Rectangle.Empty;

            switch (t)
            {
                case AnimationType.Special_Fireball:
                case AnimationType.Special_FireballSlow:
                    if (first && frame == 6)
                    {
                        Launch(new Fireball(this, At(110, PROJECTILE_Y), new Vector2(direction * (t == AnimationType.Special_Fireball ? 800 : 450), 0)));
                        Sound.Play(Sounds.Flame);
                    }
                    break;
                case AnimationType.Special_NinjaStar:
                case AnimationType.Special_NinjaStarHard:
                    if (first && frame == 5)
                    {
                        Launch(new NinjaStar(this, At(100, PROJECTILE_Y), new Vector2(direction * (t == AnimationType.Special_NinjaStarHard ? 1900 : 1400), 0)));
                        Sound.Play(Sounds.NinjaStar);
                    }
                    break;
                case AnimationType.Alien_TwinBall:
                case AnimationType.Alien_TwinBallUp:
                    if (first && frame == 6)
                    {
                        // Two balls: one straight on, the other above it, or rising from the heavy button.
                        float rise = t == AnimationType.Alien_TwinBallUp ? -250 : 0;
                        Texture2D alienBall = Game1.Instance.Content.Load<Texture2D>("gfx/alienBall");
                        Launch(new Fireball(this, At(100, PROJECTILE_Y + 60), new Vector2(direction * 600, 0)) { Damage = 6, texture = alienBall, scale = 0.7f });
                        Launch(new Fireball(this, At(100, PROJECTILE_Y - 60), new Vector2(direction * 600, rise)) { Damage = 6, texture = alienBall, scale = 0.7f });
                        Sound.Play(Sounds.AlienBall);
                    }
                    break;
                case AnimationType.Special_DragonPunch:
                case AnimationType.Special_DragonPunchHigh:
                    if (first && frame == 2)
                    {
                        velocity = new Vector2(direction * 150, t == AnimationType.Special_DragonPunchHigh ? -1100 : -850);
                        fe.TriggerParticle(ParticleType.Uppercut, At(60, -250));
                        Sound.Play(Sounds.WooshHeavy);
                    }
                    break;
                case AnimationType.Special_DivingKick:
                    if (first && frame == 3)
                    {
                        velocity = new Vector2(direction * 700, 900);
                        Sound.Play(Sounds.WooshHeavy);
                    }
                    break;
                case AnimationType.Special_WireKick:
                case AnimationType.Special_WireKickLight:
                    if (first && frame == 2)
                    {
                        velocity = new Vector2(direction * 500, t == AnimationType.Special_WireKick ? -700 : -500);
                        Sound.Play(Sounds.WooshHeavy);
                    }
                    break;
                case AnimationType.Special_ShadowKick:
                case AnimationType.Special_TornadoKick:
                case AnimationType.Special_Headbutt:
                case AnimationType.Special_HeadbuttHeavy:
                case AnimationType.Special_PunchCombo:
                case AnimationType.Special_PunchComboLong:
                case AnimationType.Ultimate_SomeGirl:
                    // Steps in while its blows land.
                    if (OnGround)
                        velocity.X = active ? direction * (t == AnimationType.Special_ShadowKick ? 700 : 250) : 0;
                    if (first && active)
                    {
                        if (t == AnimationType.Special_PunchCombo || t == AnimationType.Special_PunchComboLong)
                            Sound.Play(Sounds.Laser);
                        else
                            Sound.Play(Sounds.WooshLight);
                    }
                    break;
                case AnimationType.Jeffy_ShoulderCharge:
                case AnimationType.Jeffy_ShoulderChargeLight:
                case AnimationType.Special_Ball:
                case AnimationType.Special_BallLight:
                    bool ball = t == AnimationType.Special_Ball || t == AnimationType.Special_BallLight;
                    if (specialTime <= dt)
                        Sound.Play(ball ? Sounds.WooshHeavy : Sounds.BillCharge);
                    // Charges until it connects; the rolling ball loops, so it stops after its time.
                    velocity.X = animation.Connected ? 0 : direction * (t == AnimationType.Jeffy_ShoulderCharge || t == AnimationType.Special_Ball ? 900 : 650);
                    if (first && ball)
                        fe.TriggerParticle(ParticleType.FallDust, _position);
                    if (t == AnimationType.Special_Ball && (animation.Connected || specialTime > 0.9f))
                        Idle();
                    break;
                case AnimationType.Alien_Teleport:
                    // Vanishes, reappears behind the opponent and kicks.
                    if (first && frame == 0)
                    {
                        fe.TriggerParticle(ParticleType.Teleport, At(0, -200));
                        Sound.Play(Sounds.Swoosh);
                    }
                    if (first && frame == animation.AnimFrameLength - 1)
                    {
                        _position.X = MathHelper.Clamp(opp._position.X - opp.direction * 150, FightEngine.AVA_MIN_X, FightEngine.AVA_MAX_X);
                        if (opp._position.X != _position.X)
                            direction = opp._position.X > _position.X ? 1 : -1;
                        fe.TriggerParticle(ParticleType.Teleport, At(0, -200));
                        StartSpecial(AnimationType.Special_TeleportKick);
                    }
                    break;
                case AnimationType.Ultimate_Abe:
                    if (first && frame == 10)
                    {
                        Launch(new Fireball(this, At(130, PROJECTILE_Y), new Vector2(direction * 700, 0)) { scale = 2, Damage = 30, health = 3 });
                        fe.TriggerParticle(ParticleType.Flame, At(130, PROJECTILE_Y));
                        Sound.Play(Sounds.UltFlame);
                    }
                    break;
                case AnimationType.Ultimate_Jeffy:
                    if (first && frame == 8)
                    {
                        // The roar stuns an opponent standing on the ground, block or not.
                        Sound.Play(Sounds.Roar);
                        fe.TriggerParticle(ParticleType.Zoom, At(60, -300));
                        fe.rumbleTimer = 0.5f;
                        if (opp.OnGround && !opp.Invulnerable && !opp.IsInvincible)
                        {
                            opp.takeHitInfo = new HitTakenInfo(AnimationType.Hit_Stun, Vector2.Zero, Vector2.Zero, 5, AnimationType.Default);
                            opp.takeHitInfo.special = true;
                        }
                    }
                    break;
                case AnimationType.Ultimate_Li:
                    if (first && frame == 4)
                    {
                        // Leaps to come down on the opponent.
                        float airTime = 2 * 800 / stats.gravity;
                        velocity = new Vector2((opp._position.X - _position.X) / airTime, -800);
                        fe.TriggerParticle(ParticleType.Zoom, At(0, -200));
                        Sound.Play(Sounds.WooshHeavy);
                    }
                    break;
                case AnimationType.Ultimate_Alien:
                    if (first && frame == 8)
                    {
                        shieldTimer = 10;
                        Sound.Play(Sounds.AlienBall);
                    }
                    break;
                case AnimationType.Ultimate_Boxer:
                    if (first && frame == 8)
                    {
                        invincibleTimer = 8;
                        Sound.Play(Sounds.UltFlame);
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts a special or the ultimate when its motion and button were just entered and the
        /// fighter may do it now; true when one started.
        /// </summary>
        bool TrySpecial()
        {
            FightEngine fe = FightEngine.Instance;
            bool punch = Pressed(BtnLP) || Pressed(BtnHP);
            bool kick = Pressed(BtnLK) || Pressed(BtnHK);
            if (fe == null || (!punch && !kick))
                return false;

            SpecialMove ult = SpecialMove.ultimates[(int)ultimateType];
            if (ultCooldown <= 0 && OnGround && (ult.button == AttackButton.Punch ? punch : kick) && MotionDone(ult.motion))
            {
                // The screen dims and the opponent freezes while the ultimate starts.
                ultCooldown = ult.ultCooldown;
                fe.ultPause = new FightEngine.UltPauseInfo();
                fe.ultPause.inProgress = true;
                fe.ultPause.player = PlayerNum;
                fe.ultPause.state = FightEngine.UltPauseInfo.State.FadeIn;
                fe.ultPause.timer = FightEngine.UltPauseInfo.fadeSpeed;
                Sound.Play(Sounds.Ultimate);
                StartSpecial(ult.light);
                return true;
            }

            // The longer motion first, so a special whose motion ends in the other's still comes out.
            SpecialMove a = SpecialMove.moves[(int)specials[0]];
            SpecialMove b = SpecialMove.moves[(int)specials[1]];
            if (b.motion.Length > a.motion.Length)
            {
                SpecialMove s = a;
                a = b;
                b = s;
            }
            foreach (SpecialMove m in new SpecialMove[] { a, b })
            {
                bool pressed = m.button == AttackButton.Punch ? punch : kick;
                if (pressed && MotionDone(m.motion) && MayDo(m.type))
                {
                    bool heavy = m.button == AttackButton.Punch ? Pressed(BtnHP) : Pressed(BtnHK);
                    StartSpecial(heavy ? m.heavy : m.light);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Whether a special of this kind may start now.
        /// </summary>
        bool MayDo(SpecialType type)
        {
            switch (type)
            {
                case SpecialType.InAir:
                    return !OnGround;
                case SpecialType.Both:
                case SpecialType.Anytime:
                    return true;
                case SpecialType.Fireball:
                    // One projectile of this fighter's on screen at a time.
                    foreach (Fireball f in FightEngine.Instance.fireballs)
                        if (f.owner == this)
                            return false;
                    break;
            }
            return OnGround;
        }

        /// <summary>
        /// Plays the special's animation with what its hits do; the motion is used up.
        /// </summary>
        void StartSpecial(AnimationType anim)
        {
            motionDirs.Clear();
            motionTimes.Clear();
            specialFrame = -1;
            specialTime = 0;
            PlayAnimation(anim);
            if (OnGround)
                velocity.X = 0;
            switch (anim)
            {
                case AnimationType.Special_DragonPunch:
                case AnimationType.Special_DragonPunchHigh:
                    attackHit = HitType.Uppercut;
                    break;
                case AnimationType.Jeffy_ShoulderCharge:
                case AnimationType.Jeffy_ShoulderChargeLight:
                case AnimationType.Special_ShadowKick:
                case AnimationType.Special_HeadbuttHeavy:
                    attackHit = HitType.KnockbackFar;
                    break;
                case AnimationType.Special_Ball:
                case AnimationType.Special_BallLight:
                case AnimationType.Special_WireKick:
                case AnimationType.Special_TeleportKick:
                case AnimationType.Ultimate_Li:
                    attackHit = HitType.Knockdown;
                    break;
                case AnimationType.Special_PunchCombo:
                case AnimationType.Special_PunchComboLong:
                case AnimationType.Special_TornadoKick:
                    multiHit = true;
                    break;
                case AnimationType.Ultimate_SomeGirl:
                    multiHit = true;
                    ghosting = true;
                    break;
            }
            // Teleports, the shadow kick and ultimates leave afterimages.
            if (anim == AnimationType.Alien_Teleport || anim == AnimationType.Special_TeleportKick ||
                anim == AnimationType.Special_ShadowKick || anim >= AnimationType.Ultimate_Abe)
                ghosting = true;
            Sound.Play(Sounds.GruntHeavy);
        }

        void Launch(Fireball f)
        {
            FightEngine.Instance.fireballs.Add(f);
            FightEngine.Instance.TriggerParticle(ParticleType.FireSmoke, f.Position);
        }

        /// <summary>
        /// A point relative to the fighter (x forward, y negative upward) on the stage.
        /// </summary>
        Vector2 At(float x, float y)
        {
            return _position + new Vector2(x * direction, y);
        }

        /// <summary>
        /// Called by a projectile of the other side each frame: true when it hits (or is blocked
        /// by) this fighter. A projectile shield bounces it back at its thrower instead.
        /// </summary>
        public bool HitByProjectile(Fireball f)
        {
            Rectangle area = f.HitArea;
            Rectangle box = WorldBox(animation.Collision), box2 = WorldBox(animation.Collision2);
            if (Invulnerable || (!area.Intersects(box) && !area.Intersects(box2)))
                return false;
            if (IsShielded)
            {
                f.owner = this;
                f.direction = direction;
                f.Velocity = new Vector2(direction * Math.Max(Math.Abs(f.Velocity.X), 600), f.Velocity.Y);
                f.reflected = true;
                Sound.Play(Sounds.HeavyBlock);
                FightEngine.Instance.TriggerParticle(ParticleType.Magic, f.Position);
                return false;
            }
            if (takeHitInfo == HitTakenInfo.Empty)
                Struck(f.owner, AnimationType.Special_Fireball, f.Damage, true, HitType.Default, f.Position, Math.Sign(f.Velocity.X) != 0 ? Math.Sign(f.Velocity.X) : f.direction, false);
            return true;
        }
    }
}
