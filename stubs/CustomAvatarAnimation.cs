// Stands in for the avatar custom-animation sample library of XNA: an animation loaded as content
// (plain public members, so MonoGame's reflective reader loads it from XmlImporter output) and a
// player that interpolates its keyframes, bone by bone, into bone transforms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// One bone's transform at one time.
    /// </summary>
    public class Keyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    /// <summary>
    /// The face at one time.
    /// </summary>
    public class ExpressionKeyframe
    {
        public TimeSpan Time;
        public AvatarExpression Expression;
    }

    /// <summary>
    /// An avatar animation as loaded from content.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name;
        public TimeSpan Length;
        public List<Keyframe> Keyframes = new List<Keyframe>();
        public List<ExpressionKeyframe> ExpressionKeyframes = new List<ExpressionKeyframe>();
    }

    /// <summary>
    /// Plays an avatar animation: Update moves CurrentPosition on and poses every bone at it.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        /// <summary>
        /// The number of bones in an avatar skeleton.
        /// </summary>
        public const int BoneCount = 71;

        readonly TimeSpan length;
        readonly List<Keyframe>[] boneKeyframes = new List<Keyframe>[BoneCount];
        readonly Matrix[] boneTransforms = new Matrix[BoneCount];
        TimeSpan currentPosition;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<Keyframe> keyframes,
            List<ExpressionKeyframe> expressionKeyframes)
        {
            this.length = length;
            for (int i = 0; i < BoneCount; i++)
                boneKeyframes[i] = new List<Keyframe>();
            foreach (Keyframe k in keyframes)
            {
                if (k.Bone >= 0 && k.Bone < BoneCount)
                    boneKeyframes[k.Bone].Add(k);
            }
            foreach (List<Keyframe> list in boneKeyframes)
                list.Sort((a, b) => a.Time.CompareTo(b.Time));
            Pose();
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            set { currentPosition = value; }
        }

        /// <summary>
        /// The pose at CurrentPosition as of the last Update; identity for bones without keyframes.
        /// </summary>
        public IList<Matrix> BoneTransforms
        {
            get { return boneTransforms; }
        }

        /// <summary>
        /// Moves on by elapsedTime; past the end it wraps round when looping, else stops at the end.
        /// </summary>
        public void Update(TimeSpan elapsedTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedTime;
            if (loop && length > TimeSpan.Zero)
            {
                long ticks = position.Ticks % length.Ticks;
                position = new TimeSpan(ticks < 0 ? ticks + length.Ticks : ticks);
            }
            else if (position > length)
                position = length;
            else if (position < TimeSpan.Zero)
                position = TimeSpan.Zero;
            currentPosition = position;
            Pose();
        }

        void Pose()
        {
            for (int bone = 0; bone < BoneCount; bone++)
                boneTransforms[bone] = Interpolate(boneKeyframes[bone], currentPosition);
        }

        static Matrix Interpolate(List<Keyframe> keys, TimeSpan time)
        {
            if (keys.Count == 0)
                return Matrix.Identity;
            if (time <= keys[0].Time)
                return keys[0].Transform;
            int next = 1;
            while (next < keys.Count && keys[next].Time < time)
                next++;
            if (next == keys.Count)
                return keys[keys.Count - 1].Transform;

            Keyframe a = keys[next - 1], b = keys[next];
            float amount = (float)((time - a.Time).Ticks / (double)(b.Time - a.Time).Ticks);
            Vector3 scaleA, scaleB, moveA, moveB;
            Quaternion turnA, turnB;
            if (!a.Transform.Decompose(out scaleA, out turnA, out moveA) ||
                !b.Transform.Decompose(out scaleB, out turnB, out moveB))
                return Matrix.Lerp(a.Transform, b.Transform, amount);
            return Matrix.CreateScale(Vector3.Lerp(scaleA, scaleB, amount)) *
                Matrix.CreateFromQuaternion(Quaternion.Slerp(turnA, turnB, amount)) *
                Matrix.CreateTranslation(Vector3.Lerp(moveA, moveB, amount));
        }
    }
}
