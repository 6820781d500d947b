using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MyInput;

namespace MyFightEngine
{
    /// <summary>
    /// One fighter: its state, physics, controls, the hits it lands and the hits it takes. The
    /// animation playing is its state. Position is in pixels, y negative upward, the ground at 0.
    /// </summary>
    public partial class Avatar
    {
        /// <summary>
        /// Closest the two fighters' centres may come while neither animation ignores it.
        /// </summary>
        public const float MIN_DISTANCE = 100;
        /// <summary>
        /// Within this distance the close attack slots and the throw are used.
        /// </summary>
        public const float CLOSE_DISTANCE = 150;
        /// <summary>
        /// Second press of a direction within this time dashes.
        /// </summary>
        const float DASH_TAP_TIME = 0.25f;
        /// <summary>
        /// LP+LK pressed this long before a throw lands escapes it.
        /// </summary>
        const float THROW_ESCAPE_TIME = 0.25f;

        public Vector2 _position;
        public Vector2 Position { get { return _position; } set { _position = value; } }
        /// <summary>
        /// Pixels per second. Walking, dashing and jumping set it; specials may set it too.
        /// </summary>
        public Vector2 velocity;
        /// <summary>
        /// Pixels still to slide along x from the last hit or block.
        /// </summary>
        float push;
        public int direction = 1;
        public int PlayerNum;
        public Player player;
        public bool IsAI { get { return player == null; } }
        public CharacterStats stats;
        public MyAnimation animation;
        public AnimationType AnimationType { get { return animation.type; } }
        public XboxAvatar xboxAvatar;
        public float Health = 100;
        public int prevFrame;
        public HitTakenInfo takeHitInfo = HitTakenInfo.Empty;
        public SpecialMoves[] specials = new SpecialMoves[2];
        public Ultimates ultimateType;
        public float ultCooldown;
        public float ULT_COOLDOWN = 60;

        /// <summary>
        /// The CPU's brain when this fighter has no player; its Input/PrevInput stand in for the
        /// pad's.
        /// </summary>
        public AIBrain brain;

        /// <summary>
        /// What the attack playing does when it lands: heavy or light, and its HitType.
        /// PlayAnimation sets them from the animation; a special may change them after.
        /// </summary>
        public bool attackHeavy;
        public HitType attackHit;
        /// <summary>
        /// The attack playing has hit (not been blocked); it may be cancelled.
        /// </summary>
        public bool hitConfirm;
        /// <summary>
        /// Set by a special after PlayAnimation: leave afterimages / may hit on each new frame.
        /// PlayAnimation clears both.
        /// </summary>
        public bool ghosting;
        public bool multiHit;
        /// <summary>
        /// The hits taken in a row before recovering, shown for the opponent from two hits.
        /// </summary>
        public ComboInfo combo;
        PopUp comboPopUp;
        AnimationType nextAnim;
        bool neutralJump;
        bool airAttackDone;
        float throwEscape;
        float tapTimer;
        int tapButton;

        static readonly Input noInput = new Input();

        public bool Dead { get { return Health <= 0; } }

        public bool IsHurt
        {
            get
            {
                AnimationType t = AnimationType;
                return (t >= AnimationType.Hit_SuperThrown && t <= AnimationType.Hit_Swept) || t == AnimationType.Fall;
            }
        }

        public bool IsAttacking
        {
            get { return IsAttack(AnimationType) || IsSpecial(AnimationType); }
        }

        public bool IsGhosting
        {
            get { return ghosting || AnimationType == AnimationType.DashForward || AnimationType == AnimationType.DashBackward; }
        }

        public bool IsMultiHit
        {
            get { return multiHit || AnimationType == AnimationType.Attack_KungfuPunches; }
        }

        public bool OnGround { get { return _position.Y >= 0; } }

        /// <summary>
        /// Standing, walking, crouching or landing: free to move, attack or block.
        /// </summary>
        public bool IsFree
        {
            get
            {
                switch (AnimationType)
                {
                    case AnimationType.Stance_Mid:
                    case AnimationType.Idle_Mike:
                    case AnimationType.Idle_Li:
                    case AnimationType.MoveForward:
                    case AnimationType.MoveBackward:
                    case AnimationType.Crouch:
                    case AnimationType.Stance_Low:
                    case AnimationType.Stand:
                    case AnimationType.Landed:
                        return OnGround;
                }
                return false;
            }
        }

        public bool IsJumping
        {
            get
            {
                AnimationType t = AnimationType;
                return t == AnimationType.JumpUp || t == AnimationType.JumpForward || t == AnimationType.JumpBackward;
            }
        }

        public bool Crouching
        {
            get
            {
                AnimationType t = AnimationType;
                return t == AnimationType.Crouch || t == AnimationType.Stance_Low || t == AnimationType.Block_Low ||
                    t == AnimationType.Hit_Crouch || t == AnimationType.Hit_Crouch_Short ||
                    t == stats.crLP || t == stats.crHP || t == stats.crLK || t == stats.crHK;
            }
        }

        /// <summary>
        /// Knocked down, getting up or dead: attacks pass through.
        /// </summary>
        public bool Invulnerable
        {
            get
            {
                switch (AnimationType)
                {
                    case AnimationType.Fall:
                    case AnimationType.GetUp:
                    case AnimationType.Dead:
                    case AnimationType.Hit_Swept:
                    case AnimationType.Hit_Thrown:
                    case AnimationType.Hit_SuperThrown:
                        return true;
                }
                return Dead || IsInvincible;
            }
        }

        public bool Throwable
        {
            get { return OnGround && !Invulnerable && !IsHurt && !Crouching && AnimationType != AnimationType.Throw; }
        }

        public static bool IsAttack(AnimationType t)
        {
            return (t > AnimationType.Landed && t < AnimationType.Special_START) || t == AnimationType.JumpKick ||
                t == AnimationType.JumpKick2 || t == AnimationType.JumpPunch || t == AnimationType.Throw;
        }

        public static bool IsSpecial(AnimationType t)
        {
            return t > AnimationType.Special_START && t < AnimationType.Special_END;
        }

        /// <summary>
        /// Sweeps and low kicks: blocked only crouching.
        /// </summary>
        public static bool IsLowAttack(AnimationType t)
        {
            switch (t)
            {
                case AnimationType.Attack_CrouchKick:
                case AnimationType.Attack_StandLowKick:
                case AnimationType.Attack_Sweep:
                case AnimationType.Attack_SlideSweep:
                case AnimationType.Attack_ChunSweep:
                    return true;
            }
            return false;
        }

        public static HitType HitTypeOf(AnimationType t)
        {
            switch (t)
            {
                case AnimationType.Attack_Sweep:
                case AnimationType.Attack_SlideSweep:
                case AnimationType.Attack_ChunSweep:
                    return HitType.Sweep;
                case AnimationType.Attack_Uppercut:
                    return HitType.Uppercut;
                case AnimationType.Attack_Roundhouse:
                case AnimationType.Attack_DropKick:
                    return HitType.Knockdown;
                case AnimationType.Throw:
                    return HitType.Throw;
                case AnimationType.SuperThrow:
                case AnimationType.Jeffy_SuperThrow:
                    return HitType.SuperThrow;
            }
            return HitType.Default;
        }

        protected Avatar(Player ply, Vector2 pos, CharacterStats st)
        {
            player = ply;
            _position = pos;
            stats = st;
            PlayerNum = ply == null ? 2 : ply.playerNum;
            direction = pos.X > 0 ? -1 : 1;
            animation = new MyAnimation(stats.idle);
            if (ply == null && FightEngine.Instance != null)
                brain = new AIBrain(this);
            xboxAvatar = new XboxAvatar(ply != null ? ply.description : Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(), this);
        }

        #region Controls
        /// <summary>
        /// The pad this fighter reads this frame and the frame before: its player's, or the CPU
        /// brain's.
        /// </summary>
        public Input CurrInput { get { return player != null ? player.Input : brain != null ? brain.Input : noInput; } }
        public Input PrevInput { get { return player != null ? player.PrevInput : brain != null ? brain.PrevInput : noInput; } }

        /// <summary>
        /// The Input button index of each attack; the CPU uses the default slots.
        /// </summary>
        public int BtnLP { get { return player != null ? player.LP : Input.X; } }
        public int BtnHP { get { return player != null ? player.HP : Input.Y; } }
        public int BtnLK { get { return player != null ? player.LK : Input.A; } }
        public int BtnHK { get { return player != null ? player.HK : Input.B; } }

        public bool Held(int btn) { return CurrInput.buttons[btn]; }
        public bool Pressed(int btn) { return CurrInput.buttons[btn] && !PrevInput.buttons[btn]; }

        int ForwardBtn { get { return direction == 1 ? Input.RIGHT : Input.LEFT; } }
        int BackBtn { get { return direction == 1 ? Input.LEFT : Input.RIGHT; } }
        public bool HoldingForward { get { return Held(ForwardBtn); } }
        public bool HoldingBack { get { return Held(BackBtn); } }
        public bool HoldingDown { get { return Held(Input.DOWN); } }
        public bool HoldingUp { get { return Held(Input.UP); } }

        /// <summary>
        /// The direction held, relative to the way the fighter faces.
        /// </summary>
        public Inputs HeldDirection
        {
            get
            {
                bool f = HoldingForward, b = HoldingBack;
                if (HoldingUp)
                    return f ? Inputs.UpForward : b ? Inputs.UpBackward : Inputs.Up;
                if (HoldingDown)
                    return f ? Inputs.DownForward : b ? Inputs.DownBackward : Inputs.Down;
                return f ? Inputs.Forward : b ? Inputs.Backward : Inputs.None;
            }
        }

        /// <summary>
        /// Both buttons held, one of them just pressed.
        /// </summary>
        bool PressedPair(int a, int b)
        {
            return Held(a) && Held(b) && (Pressed(a) || Pressed(b));
        }
        #endregion

        public Avatar opponent
        {
            get
            {
                if (FightEngine.Instance == null)
                    return null;
                foreach (Avatar a in FightEngine.Instance.avatars)
                    if (a != this)
                        return a;
                return null;
            }
        }

        public float Distance
        {
            get { Avatar op = opponent; return op == null ? float.MaxValue : Math.Abs(op._position.X - _position.X); }
        }

        /// <summary>
        /// Starts an animation from its first frame, and the attack values that go with it.
        /// </summary>
        public void PlayAnimation(AnimationType type)
        {
            animation = new MyAnimation(type);
            hitConfirm = false;
            ghosting = false;
            multiHit = false;
            attackHeavy = IsSpecial(type);
            attackHit = HitTypeOf(type);
            if (xboxAvatar != null)
                xboxAvatar.PlayOtherAnimation(type);
        }

        /// <summary>
        /// Advances the animation; false once an attack or special has played out.
        /// </summary>
        public bool UpdateAnim(GameTime gameTime)
        {
            return animation.Update(gameTime.ElapsedGameTime);
        }

        /// <summary>
        /// The non-looping animation has reached its last frame.
        /// </summary>
        public bool AnimDone
        {
            get { return animation.animTime >= animation.AnimTimeLength; }
        }

        public virtual void Update(GameTime gameTime)
        {
            if (brain != null)
                brain.Update(gameTime);
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Frozen while the other fighter's ultimate pause plays.
            if (dt <= 0)
                return;
            prevFrame = animation.CurrFrame;
            UpdateSpecials(gameTime);

            if (player != null && FightEngine.Instance != null && Game1.Menus.Count == 0 && player.NewPress(Input.START))
                Game1.Menus.addChild(new global::Menus.PauseMenu(PlayerNum));

            throwEscape -= dt;
            tapTimer -= dt;
            if (PressedPair(BtnLP, BtnLK))
                throwEscape = THROW_ESCAPE_TIME;

            UpdateAnim(gameTime);
            // The bounds are measured from the midpoint before this move; measured after it, a
            // fighter walking away would drag the midpoint along, and the opponent with it.
            float minX = opponent != null ? FightEngine.AVA_MIN_X : 0, maxX = opponent != null ? FightEngine.AVA_MAX_X : 0;
            Move(dt);
            Act();
            KeepApart(minX, maxX);
        }

        /// <summary>
        /// Gravity, the slide of a hit, landing.
        /// </summary>
        void Move(float dt)
        {
            bool inAir = !OnGround;
            if (inAir || velocity.Y < 0)
                velocity.Y += stats.gravity * dt;
            _position += velocity * dt;
            float s = push * Math.Min(1, 10 * dt);
            _position.X += s;
            push -= s;
            if (inAir && _position.Y >= 0)
            {
                _position.Y = 0;
                velocity = Vector2.Zero;
                switch (AnimationType)
                {
                    case AnimationType.Hit_InAir:
                        PlayAnimation(AnimationType.Fall);
                        HitGround();
                        break;
                    case AnimationType.Hit_Thrown:
                    case AnimationType.Hit_SuperThrown:
                        HitGround();
                        break;
                    default:
                        if (animation.cancelOnLanding)
                            PlayAnimation(AnimationType.Landed);
                        break;
                }
            }
        }

        void HitGround()
        {
            Sound.Play(Sounds.FallThud);
            if (FightEngine.Instance != null)
                FightEngine.Instance.TriggerParticle(ParticleType.FallDust, _position);
        }

        /// <summary>
        /// The fighter's own logic: recovering from what it plays, then the controls when free.
        /// </summary>
        void Act()
        {
            FightEngine fe = FightEngine.Instance;
            Avatar op = opponent;
            AnimationType t = AnimationType;
            bool done = AnimDone;

            if (Dead)
            {
                if (t == AnimationType.Fall && done)
                {
                    // The KO's slow motion lasts until the fall ends.
                    PlayAnimation(AnimationType.Dead);
                    FightEngine.slowMo = false;
                    FightEngine.GameSpeed = 1;
                }
                return;
            }

            if (IsHurt || t == AnimationType.GetUp || t == AnimationType.Deflected ||
                t == AnimationType.Block_High || t == AnimationType.Block_Low)
            {
                if (!done || !OnGround)
                    return;
                if (t == AnimationType.Fall)
                    PlayAnimation(AnimationType.GetUp);
                else if (nextAnim != AnimationType.Default)
                    PlayAnimation(nextAnim);
                else
                    Idle();
                nextAnim = AnimationType.Default;
                return;
            }

            if (fe == null || op == null)
                return;

            bool control = fe.gameState == FightEngine.FightState.Fighting && !fe.RoundOver;

            // An attack, special, dash or landing that has played out.
            if (done && (IsAttacking || t == AnimationType.DashBackward || t == AnimationType.Landed ||
                t == AnimationType.Crouch || t == AnimationType.Stand))
            {
                if (!OnGround)
                    Falling();
                else if (t == AnimationType.Crouch)
                    PlayAnimation(AnimationType.Stance_Low);
                else
                    Idle();
                t = AnimationType;
            }

            if (!control)
            {
                if (t == AnimationType.MoveForward || t == AnimationType.MoveBackward || t == AnimationType.DashForward)
                    Idle();
                // The survivor celebrates once the round is decided.
                if (fe.RoundOver && fe.gameState == FightEngine.FightState.EndRound && IsFree)
                    PlayAnimation(AnimationType.Win);
                return;
            }

            if (!OnGround)
            {
                if (IsJumping || (IsAttack(t) && hitConfirm))
                {
                    if (TrySpecial())
                        return;
                    if (IsJumping && !airAttackDone && TryAttack(false))
                        airAttackDone = true;
                }
                return;
            }

            if (IsFree)
            {
                GroundControl(op);
                return;
            }

            if (IsAttack(t) && hitConfirm && t != AnimationType.Throw)
            {
                // A normal attack that hit may be cancelled into a special, a light one into any
                // heavy attack.
                if (TrySpecial())
                    return;
                if (!attackHeavy)
                    TryAttack(true);
                return;
            }

            if (t == AnimationType.DashForward)
            {
                if (TrySpecial() || TryAttack(false))
                    return;
                if (HoldingForward)
                    velocity.X = direction * stats.runSpeed;
                else
                    Idle();
            }
        }

        void GroundControl(Avatar op)
        {
            AnimationType t = AnimationType;
            if (op._position.X != _position.X)
                direction = op._position.X > _position.X ? 1 : -1;

            if (TrySpecial())
                return;

            if (PressedPair(BtnLP, BtnLK) && Distance < CLOSE_DISTANCE && op.Throwable)
            {
                StartAttack(AnimationType.Throw, true);
                return;
            }
            if (PressedPair(BtnHP, BtnHK))
            {
                StartAttack(stats.midHit, true);
                attackHit = HitType.Stun;
                return;
            }
            if (TryAttack(false))
                return;

            if (HoldingUp)
            {
                neutralJump = !HoldingForward && !HoldingBack;
                airAttackDone = false;
                velocity = new Vector2(neutralJump ? 0 : (HoldingForward ? direction * stats.forwardSpeed : -direction * stats.backwardSpeed), -stats.jumpVelY);
                PlayAnimation(neutralJump ? AnimationType.JumpUp : HoldingForward ? AnimationType.JumpForward : AnimationType.JumpBackward);
                Sound.Play(Sounds.Jump);
                return;
            }

            // A second tap of forward or back within DASH_TAP_TIME dashes; a diagonal with down
            // held is part of a motion, not a tap.
            int tap = HoldingDown ? -1 : Pressed(ForwardBtn) ? ForwardBtn : Pressed(BackBtn) ? BackBtn : -1;
            if (tap != -1)
            {
                if (tap == tapButton && tapTimer > 0)
                {
                    tapTimer = 0;
                    Sound.Play(Sounds.Footstep);
                    if (tap == ForwardBtn)
                    {
                        PlayAnimation(AnimationType.DashForward);
                        velocity.X = direction * stats.runSpeed;
                    }
                    else
                    {
                        PlayAnimation(AnimationType.DashBackward);
                        velocity.X = -direction * stats.runSpeed;
                    }
                    return;
                }
                tapButton = tap;
                tapTimer = DASH_TAP_TIME;
            }

            if (HoldingDown)
            {
                velocity.X = 0;
                if (t != AnimationType.Crouch && t != AnimationType.Stance_Low)
                    PlayAnimation(AnimationType.Crouch);
                return;
            }
            if (t == AnimationType.Crouch || t == AnimationType.Stance_Low)
            {
                PlayAnimation(AnimationType.Stand);
                return;
            }
            if (HoldingForward || HoldingBack)
            {
                AnimationType walk = HoldingForward ? AnimationType.MoveForward : AnimationType.MoveBackward;
                velocity.X = HoldingForward ? direction * stats.forwardSpeed : -direction * stats.backwardSpeed;
                if (t != walk)
                    PlayAnimation(walk);
                else if (animation.CurrFrame < prevFrame)
                    Sound.Play(Sounds.Footstep);
                return;
            }
            velocity.X = 0;
            if (t == AnimationType.MoveForward || t == AnimationType.MoveBackward)
                Idle();
        }

        /// <summary>
        /// Starts the attack of the slot just pressed (heavy ones first): crouching, close or
        /// standing on the ground, neutral or moving jump in the air.
        /// </summary>
        bool TryAttack(bool heavyOnly)
        {
            AnimationType a = AnimationType.Default;
            bool heavy = true;
            if (!OnGround)
            {
                if (Pressed(BtnHP)) a = neutralJump ? stats.jUpHP : stats.jHP;
                else if (Pressed(BtnHK)) a = neutralJump ? stats.jUpHK : stats.jHK;
                else if (heavyOnly) return false;
                else if (Pressed(BtnLP)) { a = neutralJump ? stats.jUpLP : stats.jLP; heavy = false; }
                else if (Pressed(BtnLK)) { a = neutralJump ? stats.jUpLK : stats.jLK; heavy = false; }
            }
            else
            {
                bool down = HoldingDown, close = Distance < CLOSE_DISTANCE;
                if (Pressed(BtnHP)) a = down ? stats.crHP : close ? stats.clHP : stats.HP;
                else if (Pressed(BtnHK)) a = down ? stats.crHK : close ? stats.clHK : stats.HK;
                else if (heavyOnly) return false;
                else if (Pressed(BtnLP)) { a = down ? stats.crLP : close ? stats.clLP : stats.LP; heavy = false; }
                else if (Pressed(BtnLK)) { a = down ? stats.crLK : close ? stats.clLK : stats.LK; heavy = false; }
            }
            if (a == AnimationType.Default)
                return false;
            StartAttack(a, heavy);
            return true;
        }

        void StartAttack(AnimationType a, bool heavy)
        {
            PlayAnimation(a);
            attackHeavy = heavy;
            if (OnGround)
                velocity.X = 0;
            Sound.Play(heavy ? Sounds.WooshHeavy : Sounds.WooshLight);
            Sound.Play(heavy ? Sounds.GruntHeavy : Sounds.GruntLight);
        }

        void Idle()
        {
            velocity.X = 0;
            PlayAnimation(stats.idle);
        }

        /// <summary>
        /// Back to the jump's last frame until landing.
        /// </summary>
        void Falling()
        {
            PlayAnimation(AnimationType.JumpUp);
            animation.animTime = animation.AnimTimeLength;
        }

        /// <summary>
        /// Stays within the stage bounds and does not pass through the opponent on the ground.
        /// </summary>
        void KeepApart(float minX, float maxX)
        {
            Avatar op = opponent;
            if (op == null)
                return;
            float side = 0;
            if (!animation.ignoreMinDistance && !op.animation.ignoreMinDistance &&
                Math.Abs(_position.Y - op._position.Y) < 150 && Math.Abs(_position.X - op._position.X) < MIN_DISTANCE)
            {
                side = _position.X != op._position.X ? Math.Sign(_position.X - op._position.X) : -direction;
                _position.X = op._position.X + side * MIN_DISTANCE;
            }
            _position.X = MathHelper.Clamp(_position.X, minX, maxX);
            // Pinned at the edge: the opponent gives way instead.
            if (side != 0 && Math.Abs(_position.X - op._position.X) < MIN_DISTANCE)
                op._position.X = _position.X - side * MIN_DISTANCE;
        }

        #region Hits
        /// <summary>
        /// A box of the current frame in the world: mirrored when facing left, scaled, placed at
        /// the fighter.
        /// </summary>
        public Rectangle WorldBox(Rectangle r)
        {
            if (r.IsEmpty)
                return r;
            if (direction == -1)
                r = RectangleFuncs.FlipX(r);
            r = RectangleFuncs.Scale(r, MyAnimation.SpriteScale);
            r.Offset((int)_position.X, (int)_position.Y);
            return r;
        }

        /// <summary>
        /// Called by FightEngine while the frame has a hit area that has not connected: true when
        /// it reaches the opponent's collision boxes (hit or blocked).
        /// </summary>
        public bool CheckHit()
        {
            Avatar op = opponent;
            if (op == null || op.Invulnerable)
                return false;
            Rectangle hit = WorldBox(animation.HitArea);
            Rectangle box = op.WorldBox(op.animation.Collision);
            if (box.IsEmpty || !hit.Intersects(box))
            {
                box = op.WorldBox(op.animation.Collision2);
                if (box.IsEmpty || !hit.Intersects(box))
                    return false;
            }
            if (attackHit == HitType.Throw && !op.Throwable)
                return false;

            animation.Connected = true;
            Rectangle at = Rectangle.Intersect(hit, box);
            bool high = !OnGround || AnimationType == AnimationType.Attack_AxeKick;
            if (op.Struck(this, AnimationType, animation.Damage, attackHeavy, attackHit, new Vector2(at.Center.X, at.Center.Y), direction, high))
            {
                hitConfirm = true;
                animation.justHit = true;
            }
            else
                animation.justBlocked = true;
            return true;
        }

        /// <summary>
        /// An attack of the opponent's (a move, or a projectile of its specials) reached this
        /// fighter at a point: sets takeHitInfo to the hit or the block that follows, with its
        /// sound, particles, hit freeze and shake. dir is the way the attack pushes; high attacks
        /// (from the air) must be blocked standing, low ones crouching. True when it hits.
        /// </summary>
        public bool Struck(Avatar attacker, AnimationType attack, float damage, bool heavy, HitType type, Vector2 at, int dir, bool high)
        {
            FightEngine fe = FightEngine.Instance;
            bool low = IsLowAttack(attack);
            if (!FightEngine.slowMo)
                FightEngine.GameSpeed = 0.5f;

            bool throwing = type == HitType.Throw || type == HitType.SuperThrow;
            bool canBlock = OnGround && (IsFree || AnimationType == AnimationType.Block_High || AnimationType == AnimationType.Block_Low);
            bool auto = player != null && player.autoBlock;
            if (!throwing && canBlock && (auto || (HoldingBack && (low ? HoldingDown : !high || !HoldingDown))))
            {
                bool crouch = low || (!high && (auto ? Crouching : HoldingDown));
                takeHitInfo = new HitTakenInfo(crouch ? AnimationType.Block_Low : AnimationType.Block_High, Vector2.Zero,
                    new Vector2(dir * (heavy ? 90 : 60), 0), 0, AnimationType.Default);
                Sound.Play(heavy ? Sounds.HeavyBlock : Sounds.LightBlock);
                fe.TriggerParticle(ParticleType.Block, at);
                return false;
            }

            AnimationType anim;
            Vector2 vel = Vector2.Zero;
            Vector2 shove = new Vector2(dir * (heavy ? 90 : 50), 0);
            AnimationType next = AnimationType.Default;
            if (type == HitType.Throw || type == HitType.SuperThrow)
            {
                anim = type == HitType.Throw ? AnimationType.Hit_Thrown : AnimationType.Hit_SuperThrown;
                vel = new Vector2(dir * 250, -650);
                shove = Vector2.Zero;
                next = AnimationType.GetUp;
            }
            else if (!OnGround || type == HitType.Knockdown || type == HitType.Uppercut || type == HitType.RisingKnockdown)
            {
                anim = AnimationType.Hit_InAir;
                vel = new Vector2(dir * 200, type == HitType.Uppercut ? -800 : -500);
            }
            else if (type == HitType.Sweep)
            {
                anim = AnimationType.Hit_Swept;
                next = AnimationType.GetUp;
            }
            else if (type == HitType.Stun)
                anim = AnimationType.Hit_Stun;
            else if (Crouching && type != HitType.StandsUp)
                anim = heavy ? AnimationType.Hit_Crouch : AnimationType.Hit_Crouch_Short;
            else
            {
                // Hits in the top third of the body snap the head back.
                Rectangle body = WorldBox(animation.Collision);
                bool head = at.Y < body.Top + body.Height / 3;
                anim = head ? (heavy ? AnimationType.Hit_High : AnimationType.Hit_High_Short) : (heavy ? AnimationType.Hit_Mid : AnimationType.Hit_Mid_Short);
            }
            if (type == HitType.KnockbackFar)
                shove *= 3;
            else if (type == HitType.NoKnockback)
                shove = Vector2.Zero;

            takeHitInfo = new HitTakenInfo(anim, vel, shove, damage, next);
            takeHitInfo.isThrown = type == HitType.Throw;
            takeHitInfo.special = IsSpecial(attack);

            if (throwing)
                Sound.Play(Sounds.Throw);
            else
            {
                Sound.Play(heavy ? Sounds.HeavyHit : Sounds.LightHit);
                fe.TriggerParticle(heavy ? ParticleType.HeavyHit : ParticleType.LightHit, at);
            }
            if (heavy)
                fe.rumbleTimer = 0.3f;
            return true;
        }

        /// <summary>
        /// Takes what takeHitInfo holds: the animation, push and damage of a hit, a block, or the
        /// escape of a throw; counts the combo and knocks out at zero health.
        /// </summary>
        public void TakeHit()
        {
            FightEngine fe = FightEngine.Instance;
            Avatar op = opponent;
            HitTakenInfo info = takeHitInfo;
            takeHitInfo = HitTakenInfo.Empty;

            if (info.isThrown && throwEscape > 0 && !Dead)
            {
                // LP+LK as the throw lands: both are pushed apart.
                fe.CancelThrow();
                op.TakeHit();
                info = takeHitInfo;
                takeHitInfo = HitTakenInfo.Empty;
                Sound.Play(Sounds.HeavyBlock);
                fe.TriggerParticle(ParticleType.Block, (_position + op._position) / 2 + new Vector2(0, -250));
            }

            bool wasHurt = IsHurt;
            PlayAnimation(info.animation);
            velocity = info.velocity;
            push = info.push.X;
            nextAnim = info.next;
            if (info.animation == AnimationType.Block_High || info.animation == AnimationType.Block_Low)
            {
                animation.justBlocked = true;
                return;
            }
            if (info.damage <= 0)
                return;

            Health = Math.Max(0, Health - info.damage);
            if (!wasHurt)
                combo = new ComboInfo();
            combo.Count++;
            combo.Damage += info.damage;
            if (combo.Count >= 2 && op != null)
            {
                fe.popups.Remove(comboPopUp);
                comboPopUp = new ComboPopUp(op.PlayerNum, combo);
                fe.popups.Add(comboPopUp);
            }
            if (info.damage >= 8)
                Sound.Play(Sounds.Pain);

            if (Dead)
                KnockOut(info.special, op);
        }

        /// <summary>
        /// Zero health: thrown back into a fall in slow motion; the round is this fighter's loss.
        /// A special or ultimate finishing it is an impressive finish.
        /// </summary>
        void KnockOut(bool bySpecial, Avatar op)
        {
            FightEngine fe = FightEngine.Instance;
            int away = op != null && op._position.X > _position.X ? -1 : 1;
            PlayAnimation(AnimationType.Hit_InAir);
            velocity = new Vector2(away * 300, -500);
            push = 0;
            Sound.Play(Sounds.Pain);
            fe.rumbleTimer = 0.5f;

            if (fe.playerDied == 0)
                fe.playerDied = PlayerNum;
            int theirWins = PlayerNum == 1 ? fe.p2wins : fe.p1wins;
            int ownWins = PlayerNum == 1 ? fe.p1wins : fe.p2wins;
            if (theirWins + 1 >= FightEngine.NUM_ROUNDS || (op != null && op.Dead && ownWins + 1 >= FightEngine.NUM_ROUNDS))
                fe.lastRound = true;

            FightEngine.slowMo = true;
            FightEngine.GameSpeed = 0.4f;
            if (bySpecial)
            {
                fe.impressiveFinish = true;
                fe.playerDiedTimer = 2;
            }
            else
                fe.playerDiedTimer = 1;
        }
        #endregion

        /// <summary>
        /// Draws, in FightEngine's additive pass, the texture the current frame names, standing at
        /// the fighter's feet.
        /// </summary>
        public void Render(Vector2 camera)
        {
            Texture2D tex = animation.Texture;
            if (tex == null)
                return;
            Vector2 at = _position - new Vector2(camera.X, camera.Y / 2) + new Vector2(640, 450);
            Game1.Instance.SpriteBatch.Draw(tex, at, null, Color.White, 0, new Vector2(tex.Width / 2f, tex.Height), MyAnimation.SpriteScale,
                direction == -1 ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
        }
    }
}
