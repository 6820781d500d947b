using Microsoft.Xna.Framework;

namespace MyFightEngine
{
    /// <summary>
    /// What a landed hit or throw does to the fighter it hits.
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

        public HitTakenInfo(AnimationType anim, Vector2 vel, Vector2 push, float damage, AnimationType next)
        {
            animation = anim;
            velocity = vel;
            this.push = push;
            this.damage = damage;
            this.next = next;
            isThrown = false;
        }

        public static bool operator ==(HitTakenInfo a, HitTakenInfo b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(HitTakenInfo a, HitTakenInfo b)
        {
            return !a.Equals(b);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
