// Stands in for the model-animation sample library of XNA: animation clips carried in a Model's
// Tag (read by ModelDataReader from the model's .xnb), and players that play a clip's keyframes
// into bone transforms.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomModelAnimation
{
    /// <summary>
    /// One bone's transform from a time on.
    /// </summary>
    public class ModelKeyframe
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    public class ModelAnimationClip
    {
        public TimeSpan Duration;
        /// <summary>
        /// Sorted by time.
        /// </summary>
        public List<ModelKeyframe> Keyframes = new List<ModelKeyframe>();
    }

    /// <summary>
    /// What a Model's Tag holds: its animation clips by name.
    /// </summary>
    public class ModelData
    {
        public Dictionary<string, ModelAnimationClip> ModelAnimationClips = new Dictionary<string, ModelAnimationClip>();
    }

    /// <summary>
    /// Reads a ModelData: Int32 clip count; per clip a string name, Int64 duration ticks and Int32
    /// keyframe count; per keyframe Int32 bone, Int64 time ticks and a Matrix (M11..M44).
    /// </summary>
    public class ModelDataReader : ContentTypeReader<ModelData>
    {
        protected override ModelData Read(ContentReader input, ModelData existingInstance)
        {
            ModelData data = new ModelData();
            int clipCount = input.ReadInt32();
            for (int c = 0; c < clipCount; c++)
            {
                string name = input.ReadString();
                ModelAnimationClip clip = new ModelAnimationClip();
                clip.Duration = new TimeSpan(input.ReadInt64());
                int keyframeCount = input.ReadInt32();
                for (int k = 0; k < keyframeCount; k++)
                {
                    ModelKeyframe key = new ModelKeyframe();
                    key.Bone = input.ReadInt32();
                    key.Time = new TimeSpan(input.ReadInt64());
                    key.Transform = input.ReadMatrix();
                    clip.Keyframes.Add(key);
                }
                clip.Keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
                data.ModelAnimationClips[name] = clip;
            }
            return data;
        }
    }

    /// <summary>
    /// Steps through a clip: each Update applies the keyframes whose time has come, and Completed
    /// is raised once the play time is over.
    /// </summary>
    public abstract class ModelAnimationPlayerBase
    {
        ModelAnimationClip clip;
        float playbackRate;
        TimeSpan duration;
        TimeSpan elapsed;
        TimeSpan position;
        int nextKeyframe;

        public event EventHandler Completed;

        /// <summary>
        /// Starts a clip at the given rate; a zero duration plays the clip once, a longer one plays
        /// it round for that long.
        /// </summary>
        public void StartClip(ModelAnimationClip clip, float playbackRate, TimeSpan duration)
        {
            this.clip = clip;
            this.playbackRate = playbackRate;
            this.duration = duration > TimeSpan.Zero ? duration : clip.Duration;
            elapsed = TimeSpan.Zero;
            position = TimeSpan.Zero;
            nextKeyframe = 0;
            ApplyDue();
        }

        public void Update(GameTime gameTime)
        {
            if (clip == null)
                return;
            TimeSpan step = TimeSpan.FromTicks((long)(gameTime.ElapsedGameTime.Ticks * playbackRate));
            elapsed += step;
            position += step;
            if (clip.Duration > TimeSpan.Zero)
            {
                while (position >= clip.Duration && elapsed < duration)
                {
                    ApplyUpTo(clip.Duration);
                    position -= clip.Duration;
                    nextKeyframe = 0;
                }
            }
            ApplyDue();

            if (elapsed >= duration)
            {
                ApplyUpTo(clip.Duration);
                clip = null;
                if (Completed != null)
                    Completed(this, EventArgs.Empty);
            }
        }

        void ApplyDue()
        {
            ApplyUpTo(position);
        }

        void ApplyUpTo(TimeSpan time)
        {
            while (nextKeyframe < clip.Keyframes.Count && clip.Keyframes[nextKeyframe].Time <= time)
            {
                Apply(clip.Keyframes[nextKeyframe]);
                nextKeyframe++;
            }
        }

        protected abstract void Apply(ModelKeyframe keyframe);
    }

    /// <summary>
    /// Plays a clip into one transform per bone.
    /// </summary>
    public class RigidAnimationPlayer : ModelAnimationPlayerBase
    {
        readonly Matrix[] boneTransforms;

        public RigidAnimationPlayer(int boneCount)
        {
            boneTransforms = new Matrix[boneCount];
            for (int i = 0; i < boneCount; i++)
                boneTransforms[i] = Matrix.Identity;
        }

        public Matrix[] GetBoneTransforms()
        {
            return boneTransforms;
        }

        protected override void Apply(ModelKeyframe keyframe)
        {
            if (keyframe.Bone >= 0 && keyframe.Bone < boneTransforms.Length)
                boneTransforms[keyframe.Bone] = keyframe.Transform;
        }
    }

    /// <summary>
    /// Plays a clip's keyframes into the one transform that moves the whole model.
    /// </summary>
    public class RootAnimationPlayer : ModelAnimationPlayerBase
    {
        Matrix currentTransform = Matrix.Identity;

        public Matrix GetCurrentTransform()
        {
            return currentTransform;
        }

        protected override void Apply(ModelKeyframe keyframe)
        {
            currentTransform = keyframe.Transform;
        }
    }
}
