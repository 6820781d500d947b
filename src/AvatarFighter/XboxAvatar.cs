/*
 * Drives an Xbox Live avatar model from the fighter object held in `avatar` and draws it. Setting
 * Description creates the AvatarRenderer, and the constructor then loads one custom animation into
 * slot 0. Each frame, Update picks a facial expression from the fighter's state, scrubs that
 * animation to the fighter's frame, copies position and facing, advances the clip and stores its
 * bone transforms. Draw, Draw3 and DrawCharSelect then build a world matrix, set lighting and
 * render, but only once Update has produced bone transforms. Game1.avatarsLoaded goes up on every
 * Description set and down on every UnloadAvatar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using MyFightEngine;

namespace AvatarFighter
{
    /// <summary>
    /// An Xbox Live avatar and animations that it should use.
    /// </summary>
    public class XboxAvatar
    {
        /// <summary>
        /// Fighter whose state drives this avatar: hurt, dead and attacking flags, animation frame
        /// index, position, facing direction and character stats.
        /// </summary>
        private Avatar avatar = null;

        /// <summary>
        /// Renderer for this avatar.
        /// </summary>
        public AvatarRenderer avatarRenderer;

        /// <summary>
        /// Description of this avatar.
        /// </summary>
        private AvatarDescription avatarDescription;

        /// <summary>
        /// Idle animations in the avatar animation system.
        /// </summary>
        public AvatarAnimation[] idleAnimations = new AvatarAnimation[4];
        /// <summary>
        /// Overridden animations that we created for gameplay purposes.
        /// Only one animation is playing at a time, this contains the animations and the status.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer[]
            customAnimations = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[99];

        /// <summary>
        /// Avatars match face animation to the body animation.
        /// We can define a custom face by modifying this object.
        /// </summary>
        public AvatarExpression customExpression = new AvatarExpression();

        /// <summary>
        /// World position.
        /// </summary>
        public Vector3 Position = Vector3.Zero;

        /// <summary>
        /// World rotation.
        /// </summary>
        public Vector3 Rotation = Vector3.Zero;

        /// <summary>
        /// Scaling of the avatar model.
        /// </summary>
        public float Scale = 200f;

        private static TimeSpan ANIM_START_TIME = TimeSpan.FromSeconds(1.0 / 30.0);

        /// <summary>
        /// Each component is multiplied by 1.65, giving (1.2375, 1.2375, 1.0725), so the
        /// directional light goes above 1 in every channel; every draw method writes this to the
        /// renderer.
        /// </summary>
        Vector3 lightColor = new Vector3(0.75f, 0.75f, 0.65f) * 1.65f;

        /// <summary>
        /// Default ambient colour, set in the constructor and restored by DrawCharSelect.
        /// </summary>
        protected Vector3 regAmbientLightColor = new Vector3(0.45f, 0.45f, 0.55f);

        /// <summary>
        /// Order matters here: the Description setter creates avatarRenderer, and the
        /// AmbientLightColor setter writes through to it, so swapping these two lines would
        /// dereference a null renderer.
        /// </summary>
        public XboxAvatar(AvatarDescription desc, Avatar a)
        {
            avatar = a;


            Description = desc;
            AmbientLightColor = regAmbientLightColor;
            // View and Projection read FightEngine.Instance, so the camera is copied only when an
            // engine exists.
            if (FightEngine.Instance != null)
            {
                avatarRenderer.View = View;
                avatarRenderer.Projection = Projection;
            }
            InitAnims();
        }

        /// <summary>
        /// The type argument is ignored; every call overwrites slot 0, the only slot that
        /// CustomAnimation, Update and PlayOtherAnimation use.
        /// </summary>
        void AssignCustomAnimation(AnimationType type, CustomAvatarAnimation.CustomAvatarAnimationPlayer anim)
        {
            customAnimations[0] = anim;
        }



        public void InitAnims()
        {
            // The loaded animation data supplies the name, length, body keyframes and expression
            // keyframes from which the player is built.
            var def = Game1.Instance.Content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(@"anims/avatar");
            AssignCustomAnimation(            AnimationType.JumpKick,    new CustomAvatarAnimation.CustomAvatarAnimationPlayer(def.Name, def.Length, def.Keyframes, def.ExpressionKeyframes));
        }

        /// <summary>
        /// Plays the gameplay animation from the fighter's current frame.
        /// </summary>
        /// <param name="type">The animation type being played.</param>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer PlayOtherAnimation(AnimationType type)
        {
            // The index is fixed at 0, so whatever the type, the single loaded clip is returned;
            // the type is only recorded in currentType.
            int animationIndex = 0;
            if (animationIndex < 0 || animationIndex >= customAnimations.Length)
                throw new ArgumentOutOfRangeException("animationIndex");

            // Scrubs the clip to the fighter's current frame so the body pose matches gameplay
            // timing.
            customAnimations[animationIndex].CurrentPosition = FrameToTimeSpan(avatar.animation.MayaFrameIdx);
            currentType = type;

            return customAnimations[animationIndex];
        }

        /// <summary>
        /// Frames are taken as 24 per second, and the division is in float: frame 48 gives 2 s and
        /// frame 5 gives about 0.208 s.
        /// </summary>
        private TimeSpan FrameToTimeSpan(int frame)
        {
            return TimeSpan.FromSeconds(frame / 24f);
        }

        /// <summary>
        /// Static, so the offset is shared by every avatar; Update subtracts it from Y and SHWorld
        /// uses it alone as Y.
        /// </summary>
        private static int posYOff = 0;

        public void Update(GameTime gameTime)
        {
            // Expression priority: hurt or dead wins over attacking, which wins over the Win
            // animation, with neutral as the fallback; the expression object is handed to the
            // renderer in every draw.
            if(avatar.IsHurt || avatar.Dead)
            {
                customExpression.Mouth = AvatarMouth.Sad;
                customExpression.LeftEye = AvatarEye.Squint;
                customExpression.RightEye = AvatarEye.Squint;
                customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                customExpression.RightEyebrow = AvatarEyebrow.Angry;
            }
            else if(avatar.IsAttacking)
            {
                customExpression.Mouth = AvatarMouth.Angry;
                customExpression.LeftEye = AvatarEye.Angry;
                customExpression.RightEye = AvatarEye.Angry;
                customExpression.LeftEyebrow = AvatarEyebrow.Angry;
                customExpression.RightEyebrow = AvatarEyebrow.Angry;
            }
            else if(avatar.AnimationType == AnimationType.Win)
            {
                customExpression.Mouth = AvatarMouth.Happy;
                customExpression.LeftEye = AvatarEye.Happy;
                customExpression.RightEye = AvatarEye.Happy;
                customExpression.LeftEyebrow = AvatarEyebrow.Raised;
                customExpression.RightEyebrow = AvatarEyebrow.Raised;
            }
            else
            {
                customExpression.Mouth = AvatarMouth.Neutral;
                customExpression.LeftEye = AvatarEye.Neutral;
                customExpression.RightEye = AvatarEye.Neutral;
                customExpression.LeftEyebrow = AvatarEyebrow.Neutral;
                customExpression.RightEyebrow = AvatarEyebrow.Neutral;
            }

            

            // Scales elapsed time by 30/24 = 1.25, so a 1/60 s frame advances the clip by about
            // 0.0208 s.
            TimeSpan elapsedTime = TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds * 30f / 24);


            // The clip is set to the fighter's frame first, so the advance on the Update call
            // below runs from that synced position.
            customAnimations[0].CurrentPosition = FrameToTimeSpan(avatar.animation.MayaFrameIdx);

            // The fighter's Y is negated and Z is forced to 0, keeping the model in the z = 0
            // plane.
            Position = new Vector3(avatar.Position.X, -avatar.Position.Y - posYOff, 0);
            // A fighter with direction -1 gets yaw +π/2 and any other gets -π/2; during the Win
            // animation the yaw is always -π/2.
            Rotation = avatar.direction == -1 && avatar.AnimationType != AnimationType.Win ? new Vector3(0, (float)Math.PI/2f, 0): new Vector3(0, -(float)Math.PI / 2f, 0);
         
            CustomAnimation.Update(elapsedTime, false);
            // The draw methods render nothing while this is null, so nothing is drawn before the
            // first Update.
            currentBoneTransforms = CustomAnimation.BoneTransforms;
            
        }

        public Matrix World
        {

            get
            {

                // XNA multiplies row vectors, so the model is scaled first, then rotated, then
                // moved to Position.
                return Matrix.CreateScale( Scale) *
                Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) *
                Matrix.CreateTranslation(Position);
                
            }
        }

        public Matrix SHWorld
        {

            get
            {

                // Uses a fixed scale of 2 instead of Scale, keeps X and Z, and replaces the height
                // with -posYOff.
                return Matrix.CreateScale(2f) *
                Matrix.CreateFromYawPitchRoll(Rotation.Y, Rotation.X, Rotation.Z) *
                Matrix.CreateTranslation(new Vector3(Position.X, -posYOff, Position.Z));

            }
        }

        public AvatarDescription Description
        {
            get { return avatarDescription; }
            set
            {
                // Replacing a description disposes the old renderer first; UnloadAvatar's
                // decrement and the increment below leave the counter unchanged for a swap.
                if (avatarRenderer != null)
                {
                    UnloadAvatar();
                }

                Game1.avatarsLoaded++;
                this.avatarDescription = value;

                avatarRenderer = new AvatarRenderer(avatarDescription, true);

            }
        }

        /// <summary>
        /// Ambient light color of the scene.
        /// </summary>
        public Vector3 AmbientLightColor
        {
            // These lighting properties pass straight through to avatarRenderer, so they need a
            // renderer to exist; after UnloadAvatar it is null.
            get { return avatarRenderer.AmbientLightColor; }
            set { avatarRenderer.AmbientLightColor = value; }
        }

        /// <summary>
        /// Directional light color of the scene
        /// </summary>
        public Vector3 LightColor
        {
            get { return avatarRenderer.LightColor; }
            set { avatarRenderer.LightColor = value; }
        }

        /// <summary>
        /// Directional light dir of the scene.
        /// </summary>
        public Vector3 LightDirection
        {
            get { return avatarRenderer.LightDirection; }
            set { avatarRenderer.LightDirection = value; }
        }

        /// <summary>
        /// Logs the description bytes as a C# array initializer, 32 values per line with a comma
        /// after each: 1000 bytes give 31 full lines and one of 8.
        /// </summary>
        public void PrintAvatar()
        {
            Game1.Log("byte[] description = new byte[" + avatarDescription.Description.Length + "] {");
            for (int i = 0; i < avatarDescription.Description.Length; )
            {
                int j = 0;
                string line = "";

                for (; i+ j < avatarDescription.Description.Length && j < 32; j++ )
                    line += String.Format("{0},", avatarDescription.Description[i + j]);
                i += j;
                Game1.Log(String.Format("{0}",line));

                
            }
            Game1.Log("};");
        }
        /// <summary>
        /// Gets the gameplay animations.
        /// </summary>
        public CustomAvatarAnimation.CustomAvatarAnimationPlayer CustomAnimation { get { return customAnimations[0]; } }

        /// <summary>
        /// Set by PlayOtherAnimation to the type last requested.
        /// </summary>
        public AnimationType currentType;

        /// <summary>
        /// Both camera properties read FightEngine.Instance and need it to be non-null.
        /// </summary>
        public Matrix View
        {
            get
            {
                return FightEngine.Instance.view;
            }
        }

        public Matrix Projection
        {
            get
            {
                return FightEngine.Instance.projection;
            }
        }

        public enum EnemyType
        {
            Normal,
            Short
        }

        /// <summary>
        /// Unloads the avatar.
        /// </summary>
        public void UnloadAvatar()
        {
            // The counter is lowered even when no renderer is present.
            Game1.avatarsLoaded--;
            if (avatarRenderer != null)
            {

                avatarRenderer.Dispose(); 
                avatarRenderer = null;

            }
        }

        /// <summary>
        /// Filled by Update from the custom animation's current pose.
        /// </summary>
        public IList<Matrix> currentBoneTransforms = null;

        public void Draw3(Matrix v, Matrix p)
        {

            Vector3 pos = Position;
            Vector3 rot = Rotation;

            // Angle in the XZ plane from the camera to the avatar. It is added to the yaw so the
            // model turns with the camera's viewing angle: the fight's camera while an engine
            // runs (afterimages turn as the fighter does on screen), else the camera of v.
            float camX = FightEngine.Instance != null ? FightEngine.Instance.camPos.X : Matrix.Invert(v).Translation.X;
            // The Z difference uses the view matrix's translation and the X difference uses the
            // camera X. If Z differs by 0 and the avatar is 100 units right of the camera,
            // atan2(0, 100) = 0, and yaw is rot.Y + 3π/2; with rot.Y = π/2 that is 2π, the same as
            // no turn.
            float camAngleY = (float)Math.Atan2(pos.Z - v.Translation.Z, pos.X - camX);

            Matrix modelWorld =
                Matrix.CreateScale(Scale) *
                Matrix.CreateFromYawPitchRoll(rot.Y + camAngleY + 3*(float)Math.PI/2f, rot.X, rot.Z) *
                Matrix.CreateTranslation(pos);

            // Drawing is skipped silently if the avatar is unloaded or Update has not run yet.
            if (avatarRenderer != null)
            {
                if (currentBoneTransforms != null)
                {
                    avatarRenderer.LightColor = lightColor;
                    avatarRenderer.LightDirection = FightEngine.lightDir;
                    // The getter reads the renderer's own value, so this leaves the ambient colour
                    // as last set, including a value set by DrawCharSelect.
                    avatarRenderer.AmbientLightColor = AmbientLightColor;

                    avatarRenderer.Projection = p;
                    avatarRenderer.World = modelWorld;
                    avatarRenderer.View = v;

                    avatarRenderer.Draw(currentBoneTransforms, customExpression);
                }
            }
        }

        /// <summary>
        /// Same as Draw3, but the camera position, view and projection all come from
        /// FightEngine.Instance, which must exist.
        /// </summary>
        public void Draw()
        {

            Vector3 pos = Position;
            Vector3 rot = Rotation;

            float camAngleY = (float)Math.Atan2(pos.Z - FightEngine.Instance.view.Translation.Z, pos.X - FightEngine.Instance.camPos.X);

            Matrix modelWorld =
                Matrix.CreateScale(Scale) *
                Matrix.CreateFromYawPitchRoll(rot.Y + camAngleY + 3 * (float)Math.PI / 2f, rot.X, rot.Z) *
                Matrix.CreateTranslation(pos);

            if (avatarRenderer != null)
            {
                if (currentBoneTransforms != null)
                {
                    avatarRenderer.LightColor = lightColor;
                    avatarRenderer.LightDirection = FightEngine.lightDir;
                    avatarRenderer.AmbientLightColor = AmbientLightColor;

                    avatarRenderer.Projection = Projection;
                    avatarRenderer.World = modelWorld;
                    avatarRenderer.View = View;

                    avatarRenderer.Draw(currentBoneTransforms, customExpression);
                }
            }
        }

        /// <summary>
        /// Facing comes from dir instead of Rotation, with no camera-angle term and zero pitch and
        /// roll.
        /// </summary>
        public void DrawCharSelect(Matrix v, Matrix p, int dir)
        {

            Vector3 pos = Position;
            Vector3 rot = dir == -1 ? new Vector3(0, (float)Math.PI / 2f, 0) : new Vector3(0, -(float)Math.PI / 2f, 0);

            var modelWorld =
                Matrix.CreateScale(Scale) *
                Matrix.CreateFromYawPitchRoll(rot.Y, 0, 0) *
                Matrix.CreateTranslation(pos);

            if (avatarRenderer != null)
            {
                if (currentBoneTransforms != null)
                {
                    avatarRenderer.LightColor = lightColor;
                    avatarRenderer.LightDirection = FightEngine.lightDir;
                    // In trial mode only Abe, Li and Alien get the normal ambient; Jeffy and every
                    // other character get an ambient of -10000 per channel, far below zero.
                    if (Game1.isTrial)
                    {
                        switch (avatar.stats.character)
                        {
                            case CharacterType.Jeffy:
                            default:
                                avatarRenderer.AmbientLightColor = new Vector3(-10000, -10000, -10000); break;
                            case CharacterType.Abe:
                            case CharacterType.Li:
                            case CharacterType.Alien:
                                avatarRenderer.AmbientLightColor = regAmbientLightColor; break;
                        }
                    }
                    else
                        avatarRenderer.AmbientLightColor = regAmbientLightColor;

                    avatarRenderer.Projection = p;
                    avatarRenderer.World = modelWorld;
                    avatarRenderer.View = v;

                    avatarRenderer.Draw(currentBoneTransforms, customExpression);
                }
            }
        }
    }
}
