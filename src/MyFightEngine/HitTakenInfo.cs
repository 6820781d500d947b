using Microsoft.Xna.Framework;

namespace MyFightEngine
{
    /// <summary>
    /// What a landed hit, block or throw does to the fighter it reaches: the animation it plays,
    /// its velocity (pixels per second), the push it slides (pixels), the damage and the
    /// animation that follows once it is on the ground again (Default: back to standing).
    /// </summary>
    public struct HitTakenInfo
    {
        public static readonly HitTakenInfo Empty = new HitTakenInfo();

        public AnimationType animation;
        public Vector2 velocity;
        public Vector2 push;
        public float damage;
        public AnimationType next;
        public bool isThrown;
        /// <summary>
        /// The hit came from a special or an ultimate (a KO by it is an impressive finish).
        /// </summary>
        public bool special;

        public HitTakenInfo(AnimationType anim, Vector2 vel, Vector2 push, float damage, AnimationType next)
        {
            animation = anim;
            velocity = vel;
            this.push = push;
            this.damage = damage;
            this.next = next;
            isThrown = false;
            special = false;
        }

        public static bool operator ==(HitTakenInfo a, HitTakenInfo b)
        {
            return a.animation == b.animation && a.velocity == b.velocity && a.push == b.push && a.damage == b.damage &&
                a.next == b.next && a.isThrown == b.isThrown && a.special == b.special;
        }

        public static bool operator !=(HitTakenInfo a, HitTakenInfo b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is HitTakenInfo && this == (HitTakenInfo)obj;
        }

        public override int GetHashCode()
        {
            return animation.GetHashCode() ^ damage.GetHashCode() ^ velocity.GetHashCode();
        }
    }
}
