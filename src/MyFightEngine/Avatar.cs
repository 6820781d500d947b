using System;
using Microsoft.Xna.Framework;
using AvatarFighter;
using MyInput;

namespace MyFightEngine
{
    /// <summary>
    /// One fighter: its state, physics, controls, the hits it lands and the hits it takes.
    /// </summary>
    public partial class Avatar
    {
        public Vector2 _position;
        public Vector2 Position { get { return _position; } set { _position = value; } }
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

        public bool Dead { get { return Health <= 0; } }
        public bool IsHurt { get { return false; } }
        public bool IsAttacking { get { return false; } }
        public bool IsGhosting { get { return false; } }
        public bool IsMultiHit { get { return false; } }

        public Avatar(Player ply, Vector2 pos)
        {
            player = ply;
            _position = pos;
            PlayerNum = ply == null ? 2 : ply.playerNum;
            animation = new MyAnimation(AnimationType.Stance_Mid);
            xboxAvatar = new XboxAvatar(ply != null ? ply.description : Microsoft.Xna.Framework.GamerServices.AvatarDescription.CreateRandom(), this);
        }

        public void PlayAnimation(AnimationType type)
        {
            animation = new MyAnimation(type);
        }

        public void UpdateAnim(GameTime gameTime)
        {
            animation.Update(gameTime.ElapsedGameTime);
        }

        public virtual void Update(GameTime gameTime)
        {
            if (brain != null)
                brain.Update(gameTime);
            UpdateSpecials(gameTime);
            if (TrySpecial())
                return;
            UpdateAnim(gameTime);
        }

        public bool CheckHit()
        {
            return false;
        }

        public void TakeHit()
        {
            takeHitInfo = HitTakenInfo.Empty;
        }

        public void Render(Vector2 camera)
        {
        }
    }
}
