/*
 * Runs one two-fighter match as a scene. The constructor frees anything a previous match left in
 * the static snapshot lists and render-target pool, rebuilds them, loads particles and ground
 * resources, and enters StartRound. Update scales or replaces each frame's elapsed time according
 * to GameSpeed and slowMo, then hands it to ProcessState. ProcessState moves StartRound to
 * Fighting and then to EndRound, and from there to the next StartRound or to FightOver; along the
 * way it steps avatars, fireballs, hit resolution, the round clock and the afterimage snapshots.
 * Render draws in a fixed order: shadow pass, ground and city, particles, ult dimming, additive
 * afterimages, KO model, avatars, HUD, 3D avatars, fireballs, particles again, then the
 * end-of-round text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using MyFightEngine.Fighters;
using AvatarFighter;
using MovieClips;
using MyInput;

using ProjectMercury;
using ProjectMercury.Modifiers;
using ProjectMercury.Renderers;

using MyFightEngine;

using AvatarShadows;
using CustomModelAnimation;

namespace MyFightEngine
{
    public class FightEngine : MovieClip
    {
        /// <summary>
        /// The constructor sets this to random.Next(3), so it is 0, 1 or 2 for the whole match, and
        /// every StartRound reads it.
        /// </summary>
        public static int musicIdx = -1;

        const float CameraDefaultArc = 0.31415927f;
        /// <summary>
        /// Pi radians; seeds cameraRotation.
        /// </summary>
        const float CameraDefaultRotation = 3.1415927f;
        /// <summary>
        /// Seeds cameraDistance.
        /// </summary>
        const float CameraDefaultDistance = 3.15f;

        /// <summary>
        /// The number of round wins that ends the match. AwardWin and the EndRound branch compare
        /// the win counts with == against it, and a draw or double KO gives both sides a win.
        /// </summary>
        public static int NUM_ROUNDS = 2;

        /// <summary>
        /// Horizontal arena limits in world units; the camera and avatar bounds below are derived
        /// from them.
        /// </summary>
        public static int MIN_X = -1300;
        public static int MAX_X = 1300;

        /// <summary>
        /// The camera centre is kept 640 units inside each arena edge, which is half of the
        /// 1280-pixel width the HUD draws on. With the defaults this gives CAM_MIN_X = -660 and
        /// CAM_MAX_X = 660.
        /// </summary>
        public static int CAM_MIN_X = MIN_X + 640;
        public static int CAM_MAX_X = MAX_X - 640;

        /// <summary>
        /// Multiplier on elapsed time. Update treats any value below 1 with slowMo off as a
        /// hit-stop, and ProcessState raises it by 0.04 per Fighting frame in that same case.
        /// </summary>
        public static float GameSpeed = 1;

        /// <summary>
        /// When false, roundTimer still runs while it is above 98, so the opening "START FIGHTING!"
        /// banner times out, and then it stops counting.
        /// </summary>
        public static bool ROUNDTIMELIMIT = true;

        /// <summary>
        /// Set when EndRound is entered with the clock at zero. While it is true, EndRound no
        /// longer runs the Fighting simulation, so the scene stays frozen.
        /// </summary>
        private bool timeOver = false;

        /// <summary>
        /// Not set anywhere in this class. When true, it lengthens the post-KO delay to 2 s,
        /// enables the KO sign and allows the kill-flash frames in Render.
        /// </summary>
        public bool impressiveFinish = false;
        /// <summary>
        /// When true, it also lengthens the post-KO delay to 2 s, and Render fades the screen to
        /// black at the end of a decisive round.
        /// </summary>
        public bool lastRound = false;

        /// <summary>
        /// Selects the result banner Render draws; it stays None while a round is live.
        /// </summary>
        private FightEnding endState = FightEnding.None;

        /// <summary>
        /// Non-zero marks the round as decided (see RoundOver). Only StartRound resets it in this
        /// class.
        /// </summary>
        public int playerDied = 0;
        /// <summary>
        /// Becomes 1 or 2 when exactly one side has reached NUM_ROUNDS wins; otherwise it stays 0.
        /// </summary>
        public int playerWon = 0;

        /// <summary>
        /// Ultimate cooldowns saved when a round ends and restored at the next StartRound. -1 means
        /// no earlier round exists in this match.
        /// </summary>
        float p1UltCD = -1;
        float p2UltCD = -1;

        /// <summary>
        /// Counts down each Fighting frame while playerDied is non-zero. The KO sign loads only on
        /// a frame where it still equals exactly 2, and that check runs before the decrement in
        /// ProcessState.
        /// </summary>
        public float playerDiedTimer = 0;

        /// <summary>
        /// Incremented once per unpaused Update. A snapshot is taken on every 6th frame, and the
        /// HUD text alternates colour every 5 frames.
        /// </summary>
        public int textFlicker = 0;

        /// <summary>
        /// Reads through the static Instance and indexes avatars 0 and 1, so it needs a live engine
        /// holding both fighters.
        /// </summary>
        public static float CENTER_X
        {
            get { return (Instance.avatars[0].Position.X + Instance.avatars[1].Position.X) / 2f; }
        }

        public static float AVA_MIN_X
        {
            // The limit is 500 units left of the fighters' midpoint, kept at least 150 inside
            // MIN_X. For example, a centre of -1000 gives max(-1500, -1150) = -1150.
            get { return MathHelper.Max((CENTER_X - 500), MIN_X + 150); }
        }

        public static float AVA_MAX_X
        {
            // The mirror of AVA_MIN_X. A centre of 1000 gives min(1500, 1150) = 1150.
            get { return MathHelper.Min((CENTER_X + 500), MAX_X - 150); }
        }

        // Match state.
        public static FightEngine Instance;

        /// <summary>
        /// Afterimage snapshots for each player, indexed by PlayerNum - 1. Every entry holds a
        /// render target borrowed from rtargs until it expires or is cleared.
        /// </summary>
        private static List<HistorySnap>[] history;
        /// <summary>
        /// Pool of reusable 320x320 render targets. It is filled in the constructor, TakeSnapShot
        /// takes targets from its front, and expired snapshots hand theirs back.
        /// </summary>
        private static List<RenderTarget2D> rtargs;

        /// <summary>
        /// Updated while fighting and removed once their own timer passes 1 second.
        /// </summary>
        public List<PopUp> popups = new List<PopUp>();

        /// <summary>
        /// Index 0 is player one and index 1 is player two or the computer enemy. Many members
        /// index both slots directly, so the list must hold two fighters during play.
        /// </summary>
        public List<Avatar> avatars = new List<Avatar>();

        GraphicsDeviceManager graphics
        {
            get { return Game1.Instance.GraphicsDeviceManager; }
        }
        public GraphicsDevice GraphicsDevice
        {
            get { return Game1.Instance.GraphicsDevice; }
        }
        
        static Player Player
        {
            get { return Game1.Player; }
        }
        static Player Player2
        {
            get { return Game1.Player2; }
            set { Game1.Player2 = value; }
        }

        public List<Fireball> fireballs = new List<Fireball>();

        public static Input Input { get { return Player.Input; } }
        public static Input PrevInput { get { return Player.PrevInput; } }

        /// <summary>
        /// 1-based. StartRound plays the announcer sound Sounds.Round1 + (Round - 1).
        /// </summary>
        public int Round = 1;

        public float cameraRotation = CameraDefaultRotation;
        private float cameraDistance = CameraDefaultDistance;
        private float lightRotation = MathHelper.PiOver4;

        float MAXHEALTH = 100;

        /// <summary>
        /// The camera sits at z = 850 * 1.57 = 1334.5 for both the match view and the snapshots.
        /// </summary>
        int camOffs = 850;

        /// <summary>
        /// Smoothed camera centre. X is in world units; Y is halved wherever it becomes a screen
        /// offset.
        /// </summary>
        public Vector2 camPos = new Vector2(0, 0);

        public FightState gameState;

        Random random = new Random();

        /// <summary>
        /// Clears only the static Instance reference. The GPU resources are released by Dispose,
        /// which the Quit state calls.
        /// </summary>
        public void Quit()
        {
            Instance = null;
        }

        /// <summary>
        /// Fires the effect stored in the slot that matches the ParticleType value, at the given
        /// world position.
        /// </summary>
        public void TriggerParticle(ParticleType type, Vector2 pos)
        {
            particleEffect[(int)type].Trigger(pos);
        }

        /// <summary>
        /// Draws a model using an animation player.
        /// </summary>
        /// <param name="rigidAnimationPlayer">The rigid animation player that holds the pose for rigid "puppeteering" (closed in and out mouth, etc)</param>
        /// <param name="rootAnimationPlayer">The root animation player that holds root motion (movement of the whole model)</param>
        /// <param name="rigidWorld">The outermost world transform applied to the model.</param>
        void DrawRigidModel(Model model, RigidAnimationPlayer rigidAnimationPlayer, RootAnimationPlayer rootAnimationPlayer, Matrix rigidWorld)
        {
            Matrix[] bones = null;
            if (rigidAnimationPlayer != null)
            {
                bones = rigidAnimationPlayer.GetBoneTransforms();
            }
            Matrix rootTransform = Matrix.Identity;
            if (rootAnimationPlayer != null)
            {
                rootTransform = rootAnimationPlayer.GetCurrentTransform();
            }

            // This fixed view and projection ignore the match camera, so the model drawn here
            // stays in the same screen position whatever the fighters do.
            Matrix View = Matrix.CreateLookAt(new Vector3(0.0f, 0.0f, 900), new Vector3(0.0f, 0.0f, 0.0f), Vector3.Up);
            Matrix Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), Game1.Instance.GraphicsDevice.Viewport.AspectRatio, 0.01f, 20000.0f);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect basicEffect = effect as BasicEffect;
                    // Copy over the matrices we need from the AnimationPlayer into our effect
                    basicEffect.EnableDefaultLighting();
                    basicEffect.AmbientLightColor = new Vector3(1, 1, 1);
                    basicEffect.Projection = Projection;
                    basicEffect.View = View;
                    if (bones != null)
                    {
                        // XNA multiplies row vectors left to right, so the bone pose is applied
                        // first, then root motion, then the outer world transform.
                        basicEffect.World = bones[mesh.ParentBone.Index] * rootTransform * rigidWorld;
                    }
                    else
                    {
                        basicEffect.World = rootTransform * rigidWorld;
                    }
                }
                mesh.Draw();
            }
        }

        void DrawModel(Model m, Vector3 Position)
        {
            // Both rotations are zero degrees, so the result is the identity. The field is rebuilt
            // on every call.
            gameWorldRotation = Matrix.CreateRotationX(MathHelper.ToRadians(0)) * Matrix.CreateRotationY(MathHelper.ToRadians(0));

            Matrix[] transforms = new Matrix[m.Bones.Count];

            // Absolute transforms give each bone its model-space matrix, so meshes attached to
            // child bones are placed correctly.
            m.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in m.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.AmbientLightColor = Vector3.One / 2;
                    effect.View = view;
                    effect.Projection = projection;
                    // Bone transform first, then the translation to Position, under the shared
                    // match view and projection.
                    effect.World = gameWorldRotation * transforms[mesh.ParentBone.Index] * Matrix.CreateTranslation(Position);
                }
                mesh.Draw();
            }
        }


        /// <summary>
        /// Drawn every frame unless the KO flash replaces the scene.
        /// </summary>
        Model city;

        /// <summary>
        /// A four-vertex ground quad, drawn as a two-triangle strip by DrawGround.
        /// </summary>
        VertexBuffer groundVertices;
        GroundEffect groundEffect;
        /// <summary>
        /// A back-buffer-sized Alpha8 target. DrawAvatarShadows fills it each frame, and DrawGround
        /// hands it to the ground effect.
        /// </summary>
        RenderTarget2D shadowTarget;

        public Character charP1;
        public Character charP2;

        /// <summary>
        /// Indexed by (int)ParticleType. The same array is updated in ProcessState and drawn twice
        /// in Render.
        /// </summary>
        public ParticleEffect[] particleEffect;

        public Renderer particleRenderer;
        public bool TwoPlayers;

        public FightEngine(int players, Character p1, Character p2)
        {
            // history and rtargs are static, so a previous match's targets are still here. Each
            // one is disposed before the lists are rebuilt. After Dispose has run, history is null
            // and this step is skipped.
            if (history != null)
            {
                foreach (List<HistorySnap> snaps in history)
                {
                    foreach (var v in snaps)
                    {
                        if (v.rtarg != null)
                        {
                            if (!v.rtarg.IsDisposed)
                            {
                                v.rtarg.Dispose();
                            }
                        }
                    }

                    snaps.Clear();
                }

                history[0] = null;
                history[1] = null;

                // Pooled targets that were never lent out are disposed as well.
                foreach (RenderTarget2D r in FightEngine.rtargs)
                {
                    r.Dispose();
                }
            }

            history = new List<HistorySnap>[2];

            history[0] = new List<HistorySnap>();
            history[1] = new List<HistorySnap>();

            rtargs = new List<RenderTarget2D>();

            // Thirty targets with depth buffers. Together they cap the live afterimages of both
            // players, and TakeSnapShot simply returns when none are left.
            for (int i = 0; i < 30; i++)
            {
                FightEngine.rtargs.Add(new RenderTarget2D(Game1.Instance.GraphicsDevice, 320, 320, false, SurfaceFormat.Color, DepthFormat.Depth24));
            }

            // 0, 1 or 2; it selects one of three consecutive fight-music entries.
            musicIdx = random.Next(3);

            NetworkComponent.Instance.WaitForAck();

            particleEffect = new ParticleEffect[(int)ParticleType.MAX];
            particleEffect[(int)ParticleType.FallDust] = Game1.Instance.Content.Load<ParticleEffect>("particles/Dust");
            particleEffect[(int)ParticleType.FireballTrail] = Game1.Instance.Content.Load<ParticleEffect>("particles/FireballTrail");
            particleEffect[(int)ParticleType.FireballHit] = Game1.Instance.Content.Load<ParticleEffect>("particles/FireballHit");
            particleEffect[(int)ParticleType.FireSmoke] = Game1.Instance.Content.Load<ParticleEffect>("particles/FireSmoke");
            particleEffect[(int)ParticleType.Teleport] = Game1.Instance.Content.Load<ParticleEffect>("particles/Teleport");
            particleEffect[(int)ParticleType.Block] = Game1.Instance.Content.Load<ParticleEffect>("particles/Regular3");
            particleEffect[(int)ParticleType.HeavyHit] = Game1.Instance.Content.Load<ParticleEffect>("particles/HeavyHit");
            particleEffect[(int)ParticleType.LightHit] = Game1.Instance.Content.Load<ParticleEffect>("particles/Sparks3");
            particleEffect[ (int)ParticleType.Flame ] = Game1.Instance.Content.Load<ParticleEffect>("particles/Flame");
            particleEffect[ (int)ParticleType.Magic ] = Game1.Instance.Content.Load<ParticleEffect>("particles/Magic");
            particleEffect[ (int)ParticleType.GreenFire ] = Game1.Instance.Content.Load<ParticleEffect>("particles/Fire");
            particleEffect[ (int)ParticleType.Uppercut ] = Game1.Instance.Content.Load<ParticleEffect>("particles/Uppercut");
            particleEffect[ (int)ParticleType.Zoom ] = Game1.Instance.Content.Load<ParticleEffect>("particles/Zoom");

            particleRenderer = new SpriteBatchRenderer { GraphicsDeviceService = graphics };


            // Each effect is initialised and loaded before the shared renderer loads its own
            // content.
            foreach (ParticleEffect par in particleEffect)
            {
                par.Initialise();
                par.LoadContent(Game1.Instance.Content);
            }
            particleRenderer.LoadContent(Game1.Instance.Content);

            // Instance is published here, before ChangeState below builds the avatars, so code
            // reached from there can find the engine through it.
            Instance = this;
            city = Game1.Instance.Content.Load<Model>("city_noGround");
            if (players == 2)
            {
                TwoPlayers = true;

            }
            else
            {
                TwoPlayers = false;
            }

            charP1 = p1;
            charP2 = p2;

            // Wins, GameSpeed and slowMo are reset here because the statics and counters would
            // otherwise carry over from an earlier match.
            p1wins = 0;
            p2wins = 0;

            GameSpeed = 1;

            slowMo = false;

            // StartRound runs before LoadContent, so HandleCameraInput sets view here while
            // projection is assigned only in LoadContent.
            ChangeState(FightState.StartRound);

            LoadContent();
        }

        protected void LoadContent()
        {
            Viewport view = graphics.GraphicsDevice.Viewport;
            float aspectRatio = (float)view.Width / graphics.GraphicsDevice.Viewport.Height;

            // A 30-degree vertical field of view, with a near plane of 1 and a far plane of 10000,
            // matched to the back buffer's aspect ratio.
            projection = Matrix.CreatePerspectiveFieldOfView
            (
                MathHelper.ToRadians(30),
                aspectRatio,
                1.0f, 10000.0f
            );

            // The quad spans 3660 by 2660 units on the y = 0 plane. U runs to 1.38, so the texture
            // repeats horizontally; Render sets a wrapping sampler before drawing it.
            groundVertices = new VertexBuffer(GraphicsDevice, typeof(VertexPositionColorTexture), 4, BufferUsage.WriteOnly);
            groundVertices.SetData(new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(-1830, 0, -1330), Color.Black, new Vector2(0, 0)),
                new VertexPositionColorTexture(new Vector3( 1830, 0, -1330), Color.Black, new Vector2(1.38f, 0)),
                new VertexPositionColorTexture(new Vector3(-1830, 0,  1330), Color.Black, new Vector2(0, 1)),
                new VertexPositionColorTexture(new Vector3( 1830, 0,  1330), Color.Black, new Vector2(1.38f, 1)),
            });

            groundEffect = new GroundEffect(Game1.Instance.Content.Load<Effect>("GroundEffect"));
            groundEffect.Texture = Game1.Instance.Content.Load<Texture2D>("ground");

            var pp = GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            // The target stores alpha only and has no depth buffer. It is sized to the back
            // buffer.
            shadowTarget = new RenderTarget2D(
                GraphicsDevice,
                width, height,
                false,
                SurfaceFormat.Alpha8,
                DepthFormat.None);
        }

        public static Avatar CreateAvatar(Player ply, CharacterType chr, Vector2 pos)
        {
            // Maps the selected type to its fighter class; Kelly maps to Somegirl. ply is null for
            // the computer enemy, and any value not listed returns null.
            switch( chr )
            {
                case CharacterType.Abe: return new Abe(ply, pos);
                case CharacterType.Li: return new Li(ply, pos);
                case CharacterType.Jeffy: return new Jeffy( ply, pos );
                case CharacterType.Alien: return new Alien(ply, pos);
                case CharacterType.Kelly: return new Somegirl(ply, pos);
                case CharacterType.Boxer: return new Boxer(ply, pos);
                case CharacterType.Custom: return new CustomFighter( ply, pos );
            }

            return null;
        }

        public static string CharacterName(CharacterType chr, Player plyr)
        {
            switch (chr)
            {
                case CharacterType.Abe: return "RYAN";
                case CharacterType.Li: return "ALEX";
                case CharacterType.Jeffy: return "BILL";
                case CharacterType.Alien: return "JIMMY";
                case CharacterType.Kelly: return "CYNDI";
                case CharacterType.Boxer: return "MIKE";
                // The Custom fighter shows the player's gamer tag in upper case when one is signed
                // in, and "CUSTOM" otherwise.
                case CharacterType.Custom: return (plyr != null && plyr.gamer != null) ? plyr.gamer.Gamertag.ToUpper() : "CUSTOM";
            }

            // A type not listed above falls back to its enum name in upper case.
            return chr.ToString().ToUpper();
        }


        /// <summary>
        /// Non-null while the KO animation is playing. The Completed handler clears it, and both
        /// ProcessState and Render check it before using the model.
        /// </summary>
        Model koSign;

        RigidAnimationPlayer koPlayer;


        /// <summary>
        /// Called from ProcessState during an impressive finish. It loads the model, takes the
        /// named clip from the model's Tag data and starts the clip at normal speed with no offset.
        /// </summary>
        private void KOSign()
        {
            // Load data for rigid model.
            koSign = Game1.Instance.Content.Load<Model>("anims/ko");
            // Prepare animation, the name is present in the .fbx file.
            ModelAnimationClip clip = (koSign.Tag as ModelData).ModelAnimationClips["Take 001"];
            // Create the animation player.
            koPlayer = new RigidAnimationPlayer(koSign.Bones.Count);
            // Start animations
            koPlayer.Completed += new EventHandler( removeKOSign );
            koPlayer.StartClip(clip, 1.0f, TimeSpan.Zero);
        }

        /// <summary>
        /// Only the model reference is cleared. koPlayer stays assigned, but ProcessState updates
        /// it only while koSign is set.
        /// </summary>
        private void removeKOSign(object sender, EventArgs e)
        {
            koSign = null;
        }

        /// <summary>
        /// gameState is assigned after the switch, so inside each case it still holds the previous
        /// state. The EndRound case uses this to score only on entry.
        /// </summary>
        public void ChangeState(FightState nextState)
        {
            switch (nextState)
            {
                case FightState.StartRound:

                    // Assumes the round sounds follow Round1 in order; round 2 plays Round1 + 1.
                    Sound.Play(Sounds.Round1 + (Round-1));

                    // musicIdx is picked once per match (0..2) and offsets from FightMusic1. The
                    // track restarts only on round one or when no music is playing.
                    Sounds music = Sounds.FightMusic1 + musicIdx;
                    if (Game1.music == null || Round == 1)
                        Sound.PlayMusic(music);

                    // From the second round on, the old fighters still exist. Their ultimate
                    // cooldowns are saved, and their 3D avatars are unloaded before being
                    // replaced.
                    if (avatars.Count == 2)
                    {
                        p1UltCD = avatars[0].ultCooldown;
                        p2UltCD = avatars[1].ultCooldown;
                        UnloadFighters();
                    }

                    // List Reset
                    timeOver = false;
                    impressiveFinish = false;
                    endState = FightEnding.None;
                    playerDied = 0;
                    playerDiedTimer = 0;
                    lastRound = false;

                    avatars.Clear();
                    fireballs.Clear();

                    perfect = false;

                    camPos = Vector2.Zero;

                    // Character potentially chosen at character select screen.
                    Player.myAvatar = CreateAvatar( Player, charP1.type, new Vector2(-400, 0) );
                    avatars.Add(Player.myAvatar);
                    if (TwoPlayers)
                    {
                        Player2.myAvatar = CreateAvatar( Player2, charP2.type, new Vector2(400, 0) );
                        avatars.Add( Player2.myAvatar );
                    }
                    else
                    {
                        // In a single-player match the opponent is created with no Player
                        // attached.
                        AddEnemy(new Vector2(400, 0), charP2.type);
                    }





                    // Runs after the new avatars are added because it finds each history list
                    // through their PlayerNum. Every leftover afterimage target goes back to the
                    // pool.
                    ClearSnapshots();

                    // The first round starts each cooldown at a quarter of ULT_COOLDOWN; for
                    // example, 20 becomes 5. Later rounds restore the value saved above.
                    avatars[0].ultCooldown = p1UltCD == -1 ? avatars[0].ULT_COOLDOWN / 4f : p1UltCD;
                    avatars[1].ultCooldown = p2UltCD == -1 ? avatars[1].ULT_COOLDOWN / 4f : p2UltCD;

                    timer = 0;
                    roundTimer = 99;

                    lifebars = new Lifebars();
                    // Places the camera on the new starting positions at once, so the first frame
                    // does not begin from the previous round's view.
                    HandleCameraInput();

                    break;

                case FightState.Fighting:

                    timer = 0;

                    break;

                case FightState.EndRound:

                    // Scores only on entry. Later calls from the Fighting body, which EndRound
                    // reuses, leave the result alone.
                    if (gameState != FightState.EndRound)
                    {
                        timer = 0;

                        // When time has run out, scoring waits: ProcessState calls AwardWin 3
                        // seconds later.
                        if (roundTimer <= 0)
                        {
                            timeOver = true;
                            endState = FightEnding.TimeOver;
                        }
                        else
                        {
                            AwardWin();
                        }
                    }

                    break;


                case FightState.Quit:

                    // Frees this match's targets and fighters before the scene is cleared and the
                    // main menu is added.
                    Dispose();
                    Game1.Scene.Clear();
                    Game1.Menus.addChild(new Menus.MainMenu());
                    break;
            }

            gameState = nextState;
        }

        private void UnloadFighters()
        {
            // Unloads the 3D avatar of every fighter currently in the list.
            foreach (Avatar av in avatars)
            {
                av.xboxAvatar.UnloadAvatar();
            }
        }

        bool perfect = false;

        private void AwardWin()
        {
            // Closely missed win
            int h0 = (int)avatars[0].Health;
            int h1 = (int)avatars[1].Health;

            #region Refund nearly missed hits
            // A fighter left between 0 and 1 would truncate to 0 and read as knocked out. Such a
            // fighter is counted as 1 instead; for example, 0.6 becomes 1.
            if (avatars[0].Health < 1.0f && avatars[0].Health > 0f)
            {
                h0 = 1;
            }
            if (avatars[1].Health < 1.0f && avatars[1].Health > 0f)
            {
                h1 = 1;
            }
            #endregion

            Sound.Play(Sounds.Gong);

            if (h0 > h1)
            {
                lifebars.AddWin(1);
                endState = FightEnding.Win_P1;
                p1wins++;

                // Perfect requires the winner's truncated health to equal MAXHEALTH and the loser
                // to be at or below zero.
                if (h0 == MAXHEALTH && h1 <= 0)
                {
                    Sound.Play(Sounds.Perfect);
                    perfect = true;
                }
            }
            else if (h1 > h0)
            {
                lifebars.AddWin(2);
                endState = FightEnding.Win_P2;
                p2wins++;

                // The same test as for player one, except it is skipped when the second fighter is
                // the computer.
                if (h1 == MAXHEALTH && h0 <= 0 && !avatars[1].IsAI)
                {
                    Sound.Play(Sounds.Perfect);
                    perfect = true;
                }
            }
            else if (h1 <= 0 && h0 <= 0)
            {
                endState = FightEnding.DoubleKO;
                p1wins++;
                p2wins++;
            }
            else if (h1 == h0)
            {
                endState = FightEnding.Draw;
                p1wins++;
                p2wins++;
            }


            // A round where both sides score can bring both to NUM_ROUNDS together. In that case
            // playerWon stays 0, although EndRound still ends the match.
            if (p1wins == FightEngine.NUM_ROUNDS && p2wins < NUM_ROUNDS)
            {
                playerWon = 1;
            }
            else if (p2wins == FightEngine.NUM_ROUNDS && p1wins < NUM_ROUNDS)
            {
                playerWon = 2;
            }
            else
            {
                playerWon = 0;
            }
        }


        public bool RoundOver
        {
            // Only playerDied decides this; health is not checked.
            get { return playerDied != 0; }
        }

        /// <summary>
        /// Returns the first fighter in list order whose health is above zero, or null if there is
        /// none.
        /// </summary>
        public Avatar AliveAvatar
        {
            get
            {
                foreach (Avatar av in avatars)
                {
                    if (av.Health > 0)
                        return av;
                }

                return null;
            }
        }

        /// <summary>
        /// Takes the front target from the pool and draws the avatar into it. The camera is aimed
        /// at the avatar, 300 units above it, and the projection is stretched 2x horizontally and
        /// 1.125x vertically and shifted up half a clip unit. The snapshot is stored with 0.75
        /// seconds to live. The back buffer is restored afterwards.
        /// </summary>
        private void TakeSnapShot(Avatar av)
        {
            if (rtargs.Count == 0)
                return;

            RenderTarget2D renderTarg = rtargs[0];
            rtargs.RemoveAt(0);
            GraphicsDevice.SetRenderTarget(renderTarg);
            GraphicsDevice.Clear(Color.Transparent);
            int offs = -300;
            Matrix view = Matrix.CreateLookAt(new Vector3(av.Position.X, -av.Position.Y - offs, camOffs * 1.57f), new Vector3(av.Position.X, -av.Position.Y - offs - 70, 0), Vector3.Up);
            Matrix projection = this.projection * Matrix.CreateScale(new Vector3(2f, 1.125f, 1.0f)) * Matrix.CreateTranslation(new Vector3(0, 0.5f, 0));
            av.xboxAvatar.Draw3(view, projection);
            GraphicsDevice.SetRenderTarget(null);

            history[av.PlayerNum - 1].Add(new HistorySnap() { position = av.Position, rtarg = renderTarg, time = 0.75f });
        }

        private void ClearSnapshots()
        {
            foreach (Avatar av in avatars)
            {
                List<HistorySnap> rtarg = history[av.PlayerNum - 1];

                // Each Remove shifts the list down, so q-- keeps the index at 0 until the list is
                // empty. Every target goes back to the pool.
                for (int q = 0; q < rtarg.Count; q++)
                {
                    HistorySnap r = rtarg[q];
                    rtarg.Remove(r);
                    q--;

                    FightEngine.rtargs.Add(r.rtarg);
                }
            }
        }

        /// <summary>
        /// Returns the oldest snapshot's target to the pool and drops that snapshot; an empty list
        /// is left alone.
        /// </summary>
        private void RemoveSnap(List<HistorySnap> hs)
        {
            if (hs.Count > 0)
            {
                rtargs.Add(hs[0].rtarg);
                hs.RemoveAt(0);
            }
        }

        private void Update3DAvatars( GameTime gameTime )
        {
            foreach( Avatar av in avatars )
            {
                av.xboxAvatar.Update( gameTime );
            }
        }

        public void CancelThrow()
        {
            // Both fighters get a Deflected reaction pushing them against their own facing. For
            // direction 1 the vectors are (-15, 0) and (-100, 0).
            HitTakenInfo take1 = new HitTakenInfo(AnimationType.Deflected, new Vector2(avatars[0].direction * -15, 0), new Vector2(avatars[0].direction * -100, 0), 0, AnimationType.Default);
            HitTakenInfo take2 = new HitTakenInfo(AnimationType.Deflected, new Vector2(avatars[1].direction * -15, 0), new Vector2(avatars[1].direction * -100, 0), 0, AnimationType.Default);

            avatars[0].takeHitInfo = take1;
            avatars[1].takeHitInfo = take2;
        }

        /// <summary>
        /// When true, Update scales time by GameSpeed. When false, a GameSpeed below 1 triggers the
        /// fixed-step hit-stop instead.
        /// </summary>
        public static bool slowMo = false;
        /// <summary>
        /// Counts hit-stop frames. At 14, Update restores full speed. A successful CheckHit resets
        /// it, which extends the hit-stop.
        /// </summary>
        public int slowMoCount;

        private void ProcessState(GameTime gameTime)
        {
            // Accumulates scaled time in the current state. Fighting holds it at zero until the
            // round is decided.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            switch (gameState)
            {
                case FightState.StartRound:
                    {
                        // Before the fight starts, only animations and 3D avatars advance;
                        // fighters are not moved and hits are not checked.
                        foreach( Avatar av in avatars )
                        {
                            av.animation.Update(gameTime.ElapsedGameTime);

                            if( av.xboxAvatar != null )
                                av.xboxAvatar.Update(gameTime);
                        }

                        // The fight begins 3.25 s in, a quarter second after Render starts showing
                        // "START FIGHTING!" at 3 s.
                        if (timer > 3.25f)
                            ChangeState(FightState.Fighting);

                        break;
                    }

                case FightState.Fighting:
                    {
                        foreach (Avatar av in avatars)
                        {
                            List<HistorySnap> hs = history[av.PlayerNum - 1];

                            // Expired snapshots return their target to the pool, and q-- makes up
                            // for the removal. Live snapshots age by the elapsed time. Because
                            // HistorySnap is a class, the subtraction changes the stored entry.
                            for (int q = 0; q < hs.Count; q++)
                            {
                                HistorySnap r = hs[q];
                                if (r.time <= 0)
                                {
                                    hs.Remove(r);


                                    rtargs.Add(r.rtarg);
                                    q--;
                                }
                                else
                                {
                                    r.time -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                                }
                            }

                            // A ghosting fighter leaves an afterimage every 6th frame, as long as
                            // the pool still has targets.
                            if (av.IsGhosting && textFlicker % 6 == 0)
                            {
                                TakeSnapShot(av);
                            }
                        }

                        foreach (ParticleEffect par in particleEffect)
                        {
                            // When the game is slowed, particles advance a fixed 1/120 s per
                            // frame, so effects keep moving during a hit-stop.
                            if (GameSpeed < 1.0f)
                                par.Update(1.0f / 120.0f);
                            else
                                par.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                        }

                        #region Ult pause/slowdown

                        // During an ult pause the rest of this branch is skipped, which freezes
                        // hits, the clocks and the lifebars. In the Animate phase only the fighter
                        // who triggered it moves; the others get a zero-length GameTime.
                        if (ultPause.inProgress)
                        {
                            ultPause.Update(gameTime);

                            if (ultPause.state == UltPauseInfo.State.Animate)
                            {
                                GameTime hasntMoved = new GameTime();
                                GameTime moreTime = new GameTime(gameTime.TotalGameTime, TimeSpan.FromSeconds(gameTime.ElapsedGameTime.TotalSeconds / 1.0));

                                for (int i = 0; i < avatars.Count; i++)
                                {
                                    if (i != ultPause.player - 1)
                                    {
                                        avatars[i].Update(hasntMoved);
                                    }
                                    else
                                    {
                                        avatars[i].Update(moreTime);
                                    }
                                }

                                Update3DAvatars(gameTime);
                            }

                            return;
                        }

                        #endregion

                        if (koSign != null)
                        {
                            koPlayer.Update(gameTime);
                        }

                        // Fires the KO sign on the frame where the timer still holds exactly 2,
                        // before the decrement below.
                        if (playerDiedTimer == 2f && impressiveFinish)
                        {
                            KOSign();
                        }

                        if (playerDied != 0)
                        {
                            playerDiedTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }

                        lifebars.Update(gameTime, avatars[0].Health, avatars[1].Health, avatars[0].IsHurt, avatars[1].IsHurt);

                        // While the round is live, timer is held at 0. The win delay below
                        // therefore measures time since the round was decided.
                        if (!RoundOver)
                        {
                            timer = 0;
                            if (ROUNDTIMELIMIT  || roundTimer > 98)
                                roundTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        }

                        foreach (PopUp p in popups)
                        {
                            p.Update(gameTime);
                        }
                       
                        // Follows Update's hit-stop. With slowMo off, the 0 that Update set
                        // becomes 0.04, and the count in Update ends the stop.
                        if (GameSpeed < 1f && !slowMo)
                        {
                            GameSpeed = MathHelper.Clamp(GameSpeed + 0.04f, -10, 1f);
                        }

                        // The camera is placed from last frame's positions because the fighters
                        // update after it.
                        HandleCameraInput();

                        for (int i = 0; i < avatars.Count; i++)
                        {
                            avatars[i].Update(gameTime);
                        }

                        foreach (Fireball f in fireballs)
                        {
                            f.Update(gameTime);
                        }

                        foreach (Avatar av in avatars)
                        {
                            // These flags last one frame; they are cleared here before this
                            // frame's hit checks.
                            av.animation.justHit = false;
                            av.animation.justBlocked = false;

                            if (av.animation.HitArea != Rectangle.Empty)
                            {
                                // Multi-hit moves re-arm their hitbox on every new animation
                                // frame, so one attack can connect several times.
                                if (av.IsMultiHit && av.animation.CurrFrame != av.prevFrame)
                                {
                                    av.animation.Connected = false;
                                }

                                if (!av.animation.Connected)
                                {
                                    if (av.CheckHit())
                                        slowMoCount = 0;
                                }
                            }
                        }

                        // When both fighters have a pending hit and both are throws, the throws
                        // cancel. If only one is a throw, that fighter's thrown result is dropped
                        // and the strike against the other fighter still lands.
                        if ( avatars[0].takeHitInfo != HitTakenInfo.Empty && avatars[1].takeHitInfo != HitTakenInfo.Empty )
                        {
                            if( avatars[0].takeHitInfo.isThrown || avatars[1].takeHitInfo.isThrown )
                            {
                                // Both are throws!
                                if (avatars[0].takeHitInfo.isThrown && avatars[1].takeHitInfo.isThrown)
                                {
                                    CancelThrow();
                                }
                                else if (avatars[0].takeHitInfo.isThrown)
                                {
                                    avatars[0].takeHitInfo = HitTakenInfo.Empty;
                                }
                                else if (avatars[1].takeHitInfo.isThrown)
                                {
                                    avatars[1].takeHitInfo = HitTakenInfo.Empty;
                                }
                            }
                        }

                        foreach (Avatar av in avatars)
                        {
                            if (av.takeHitInfo != HitTakenInfo.Empty)
                            {
                                av.TakeHit();                                    
                            }
                        }

                        Update3DAvatars(gameTime);

                        // Exploded fireballs fire the hit effect at their position and are
                        // removed. i-- keeps the loop from skipping the next one.
                        for (int i = 0; i < fireballs.Count; i++)
                        {
                            if (fireballs[i].explode)
                            {
                                FightEngine.Instance.particleEffect[(int)ParticleType.FireballHit].Trigger(fireballs[i].Position);
                                fireballs.RemoveAt(i--);
                            }
                        }

                        // The conditional operator binds last. Impressive or final rounds wait
                        // more than 2 s after the round is decided; other rounds wait more than
                        // 0.25 s.
                        bool win = impressiveFinish || lastRound ? timer > 2 : timer > 0.25;

                        for (int i = 0; i < popups.Count; i++)
                        {
                            PopUp pu = popups[i];
                            if (pu.timer > 1)
                            {
                                popups.RemoveAt(i);
                                i--;
                            }
                            else
                            {
                                pu.timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                            }
                        }

                        // A live round can also end when the clock runs out, even if nobody has
                        // died.
                        if (win || roundTimer <= 0)
                        {
                            ChangeState(FightState.EndRound);
                        }

                        break;
                    }

                case FightState.EndRound:
                    {
                        lifebars.Update(gameTime, avatars[0].Health, avatars[1].Health, avatars[0].IsHurt, avatars[1].IsHurt);

                        // Time over: after 3 s the round is scored and timer restarts. Scoring
                        // replaces endState, so the 3.5 s branch decides what happens next.
                        if (endState == FightEnding.TimeOver)
                        {
                            if (timer > 3)
                            {
                                timer = 0;
                                AwardWin();
                            }
                        }
                        else if (timer > 3.5)
                        {
                            // Either side at NUM_ROUNDS ends the match; otherwise the next round
                            // starts.
                            if (p1wins == FightEngine.NUM_ROUNDS ||
                                p2wins == FightEngine.NUM_ROUNDS)
                            {
                                ChangeState(FightState.FightOver);
                                // The fall-through below would score the round again.
                                break;
                            }
                            else
                            {
                                Round++;
                                ChangeState(FightState.StartRound);
                            }
                        }

                        // The world keeps simulating during EndRound unless time ran out. After
                        // the StartRound branch above, timeOver is false again, so the new round
                        // also runs the Fighting body once here.
                        if (!timeOver)
                            goto case FightState.Fighting;

                        break;
                    }
            }
        }

        private void HandleCameraInput()
        {
            // The camera targets the fighters' midpoint and the higher fighter divided by 1.5 and
            // raised by 150, clamped to -1000..0. For example, Y -600 gives -250. Each call moves
            // halfway to the goal, so the gap halves every frame.
            Vector2 goalCamPos = Vector2.Zero;
            goalCamPos.X = (avatars[0].Position.X + avatars[1].Position.X) / 2;
            goalCamPos.Y = Math.Min(avatars[0].Position.Y, avatars[1].Position.Y) / 1.5f;
            goalCamPos.X = MathHelper.Clamp(goalCamPos.X, CAM_MIN_X, CAM_MAX_X);
            goalCamPos.Y = MathHelper.Clamp(goalCamPos.Y + 150, -1000, 0.0f);
            camPos = (camPos + goalCamPos) / 2;
            // Shake is proportional to the remaining rumbleTimer; it is up to ±50 units per axis
            // at a value of 1. Update lets the timer go negative, and only positive values shake.
            if( rumbleTimer > 0 )
            {
                camPos.X += (random.Next( 100 ) - 50) * rumbleTimer;
                camPos.Y += (random.Next( 100 ) - 50) * rumbleTimer;
            }

            // The eye sits 300 units above the camera height and looks 70 units lower. The
            // camera's Y enters at half scale, matching the 2D screen offsets.
            view = Matrix.CreateLookAt(new Vector3(camPos.X, 300 - camPos.Y / 2f, camOffs * 1.57f), new Vector3(camPos.X, 230 - camPos.Y / 2f, 0), Vector3.Up);

            foreach (Avatar av in avatars)
            {
                // The shared view goes to every 3D avatar renderer that exists, so 3D and 2D
                // drawing stay aligned.
                if (av.xboxAvatar.avatarRenderer != null)
                    av.xboxAvatar.avatarRenderer.View = view;
            }
        }

        public Avatar AddEnemy(Vector2 pos, CharacterType chr)
        {
            // The enemy has no Player, and it is added after any fighters already in the list.
            Avatar a = CreateAvatar( null, chr, pos );
            
            avatars.Add(a);
            return a;
        }

        public void Dispose()
        {
            // Disposes the snapshot targets that are still lent out, then those still in the pool.
            // It then nulls the statics, so the next constructor finds history null.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < history[i].Count; j++)
                {
                    history[i][j].rtarg.Dispose();
                    history[i][j].rtarg = null;
                }
            }

            for (int d = 0; d < FightEngine.rtargs.Count; d++)
            {
                FightEngine.rtargs[d].Dispose();
            }


            history[0].Clear();
            history[1].Clear();

            history[0] = null;
            history[1] = null;

            history = null;

            rtargs.Clear();
            rtargs = null;

            shadowTarget.Dispose();
            groundVertices.Dispose();

            // Instance is cleared before the fighters unload; UnloadFighters reads only the
            // avatars list.
            Instance = null;
            UnloadFighters();
        }

        /// <summary>
        /// Direction of the light used to flatten the shadows; DrawAvatarShadows negates it.
        /// </summary>
        static public Vector3 lightDir = new Vector3(40, -100, -100);

        /// <summary>
        /// Seconds left in the round. It starts at 99 in each StartRound.
        /// </summary>
        float roundTimer;

        float timer;

        /// <summary>
        /// Shared with the 3D avatar renderers, the ground, the city, the shadow pass and the
        /// snapshots.
        /// </summary>
        public Matrix view;
        public Matrix projection;

        Matrix gameWorldRotation;

        /// <summary>
        /// Seconds of screen shake left. Update decreases it with scaled time.
        /// </summary>
        public float rumbleTimer;

        public int p1wins;
        public int p2wins;
        public Lifebars lifebars;

        public override void Update(GameTime gameTime)
        {
            // Any open menu stops the whole match, including textFlicker and the clocks.
            if (Game1.Menus.Count > 0)
                return;

            textFlicker++;

            // Hit-stop: each frame simulates a fixed 1/200 s, and after 14 such frames full speed
            // returns. That is 0.07 s of simulated time, unless a new hit resets the count.
            if (!slowMo && GameSpeed < 1f )
            {
                slowMoCount++;
                GameSpeed = 0;
                gameTime = new GameTime(gameTime.TotalGameTime, TimeSpan.FromSeconds(1 / 200.0f));
            }
            else
            {
                // Elapsed ticks are scaled by GameSpeed clamped to 0..1. With slowMo at 0.5, a
                // 16.7 ms frame becomes about 8.3 ms, and values above 1 never speed the game up.
                gameTime = new GameTime(gameTime.TotalGameTime, new TimeSpan((long)(gameTime.ElapsedGameTime.Ticks * MathHelper.Clamp(GameSpeed, 0, 1))));
            }

            rumbleTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The check runs after this frame's time is chosen, so the 14th hit-stop frame still
            // uses the fixed step.
            if (slowMoCount >= 14)
            {
                slowMoCount = 0;
                GameSpeed = 1;
            }

            ProcessState(gameTime);
        }

        /// <summary>
        /// A three-phase pause: FadeIn, then Animate for 0.5 s, then FadeOut for fadeSpeed, after
        /// which it ends. Started at FadeIn with timer equal to fadeSpeed, the pause lasts about 1
        /// s. Being a struct in a field, it must be advanced through the field itself.
        /// </summary>
        public struct UltPauseInfo
        {
            public enum State
            {
                FadeIn,
                Animate,
                FadeOut,
            }
            public const float fadeSpeed = 0.25f;

            public State state;
            public float timer;
            public int player;

            public bool inProgress;

            public void Update(GameTime gameTime)
            {
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (timer <= 0)
                {
                    // Incrementing past FadeOut gives an unnamed value, and the check below then
                    // ends the pause.
                    state++;
                    if (state == State.Animate)
                    {
                        timer = 0.5f;
                    }
                    else
                    {
                        timer = fadeSpeed;
                    }
                }

                if (state > State.FadeOut)
                {
                    inProgress = false;
                }
            }
        }

        public UltPauseInfo ultPause;

        /// <summary>
        /// A class rather than a struct, so the aging loop can change time on entries while they
        /// stay in the list.
        /// </summary>
        private class HistorySnap
        {
            public RenderTarget2D rtarg;
            public Vector2 position;
            public float time;
        }

        private void DrawAvatarShadows(Matrix view, Matrix projection, Vector3 lightDirection)
        {
            bool shouldDrawShadows = true;
            // Shadows are drawn only when every avatar renderer reports Ready.
            foreach (Avatar av in avatars)
            {
                if (shouldDrawShadows)
                {
                    shouldDrawShadows = av.xboxAvatar.avatarRenderer.State == AvatarRendererState.Ready;
                }
            }

            GraphicsDevice.SetRenderTarget(shadowTarget);
            // The target is cleared even when shadows are skipped, so the ground never samples an
            // old frame's shadows.
            GraphicsDevice.Clear(Color.Transparent);

            if (!shouldDrawShadows)
            {
                GraphicsDevice.SetRenderTarget(null);
                return;
            }

            // Projects each avatar onto the plane y = 0.001, just above the ground quad, along the
            // light direction.
            var shadow = Matrix.CreateShadow(-lightDirection, new Plane(Vector3.Up, -0.001f));
            foreach (Avatar av in avatars)
            {
                av.xboxAvatar.avatarRenderer.World = av.xboxAvatar.World * shadow;
                av.xboxAvatar.avatarRenderer.View = view;
                av.xboxAvatar.avatarRenderer.Projection = projection;
                av.xboxAvatar.avatarRenderer.Draw(av.xboxAvatar.currentBoneTransforms, av.xboxAvatar.customExpression);
            }

            GraphicsDevice.SetRenderTarget(null);
        }

        private void DrawGround(Matrix view, Matrix projection)
        {
            groundEffect.World = Matrix.Identity;
            groundEffect.View = view;
            groundEffect.Projection = projection;
            groundEffect.Shadow = shadowTarget;

            GraphicsDevice.SetVertexBuffer(groundVertices);
            groundEffect.BaseEffect.CurrentTechnique.Passes[0].Apply();      
            // The four strip vertices form two triangles; only the first pass of the current
            // technique is applied.
            GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
        }

        public override void Render(Vector2 offs)
        {
            bool drawCity = true;

            SpriteFont font = Game1.pixelFontSml;

            // A SpriteBatch is already begun on entry, so it is ended before 3D drawing. The last
            // batch begun below is left open for base.Render.
            SpriteBatch.End();

            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            // The shadow pass draws into its own target and restores the back buffer before the
            // back buffer is cleared.
            DrawAvatarShadows(view, projection, lightDir);

            GraphicsDevice.Clear(Color.CornflowerBlue);

            if (impressiveFinish)
            {
                Texture2D killFlash = Game1.Instance.Content.Load<Texture2D>("gfx/ko_flash");

                // For the first 0.5 s of a slowed KO, flash frames replace the ground and city.
                // Frames are 320x180 cells in two columns, one per 0.1 s, so timer 0.27 picks cell
                // 2 at (0, 180), stretched to 1280x720.
                if (playerDiedTimer > 0 && slowMo && timer < 0.5f)
                {
                    SpriteBatch.Begin();
                    int spriteIndex = (int)MathHelper.Clamp(timer / 0.1f, 0, 5);
                    Rectangle sourceRect = new Rectangle((320 * (spriteIndex % 2)), (180 * (spriteIndex / 2)), 320, 180);
                    drawCity = false;
                    SpriteBatch.Draw(killFlash, new Rectangle(0, 0, 1280, 720), sourceRect, Color.White);
                    SpriteBatch.End();
                }
                else
                {
                    DrawGround(view, projection);
                }
            }
            else
            {
                DrawGround(view, projection);
            }

            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            if (drawCity)
                DrawModel(city, new Vector3(0, 0, 0));






            // Maps world coordinates to the screen so the camera centre lands at x 640, with the
            // camera's Y at half scale.
            Matrix world3 = Matrix.CreateTranslation(new Vector3(640 - camPos.X, 450 - camPos.Y / 2, 0));

            SpriteBatch.Begin();
            foreach (ParticleEffect par in particleEffect)
            {
                particleRenderer.RenderEffect(par, ref world3);
            }

            if (ultPause.inProgress)
            {
                // p rises from 0 to 1 as the phase timer runs down from fadeSpeed. In FadeIn,
                // timer 0.125 gives p = 0.5 and a dim of 0.25 alpha.
                float p = 1 - (ultPause.timer / UltPauseInfo.fadeSpeed);
                switch (ultPause.state)
                {
                    case UltPauseInfo.State.FadeIn:

                        SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, p * 0.5f));

                        break;
                    case UltPauseInfo.State.Animate:

                        SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 0.5f));

                        break;
                    case UltPauseInfo.State.FadeOut:
                        SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, 0.5f - p * 0.5f));

                        break;
                }
            }


            SpriteBatch.End();



            // Afterimages are drawn additively. Each is centred on its stored position relative to
            // the camera, offset to screen point (640, 520), and scaled 2x.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive);

            {


                for (int i = 0; i < 2; i++)
                {
                    for (int j = 0; j < history[i].Count; j++)
                    {
                        // A snapshot with 0.25 s left gives t = 0.5. New snapshots start at 0.75
                        // s, which puts t above 1.
                        float t = history[i][j].time / 0.5f;

                        Color c = Color.Lerp(new Color(0.25f, 0, 1f, 0f), new Color(0.5f, 0.25f, 1f, 1f), t);

                        HistorySnap hs = history[i][j];
                        SpriteBatch.Draw(
                            hs.rtarg,
                            hs.position - new Vector2(camPos.X, camPos.Y / 2) + new Vector2(640, 520),
                            new Rectangle(0, 0, hs.rtarg.Width, hs.rtarg.Height),
                            c, 0f, new Vector2(hs.rtarg.Width, hs.rtarg.Height) / 2, 2, SpriteEffects.None, 0.1f);
                    }
                }
            }
    
            SpriteBatch.End();
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.AnisotropicClamp;
            if (koSign != null)
            {
                // Only depth is cleared, so the KO model draws over the scene while the colour
                // buffer is kept.
                GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1f, 0);
                DrawRigidModel(koSign, koPlayer, null, Matrix.CreateTranslation(new Vector3(-3.0f, 0.0f, 0.0f)));
            }

            // 2D fighter sprites use additive blending in immediate mode, offset by the camera.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
            foreach (Avatar av in avatars)
            {
                av.Render(camPos);
            }
            SpriteBatch.End();

            SpriteBatch.Begin();
            lifebars.Render();

            if (!ROUNDTIMELIMIT)
            {
                // This custom format contains no digit placeholders, so it always prints the
                // literal text 99.
                MyDrawString(Game1.pixelFontBig, roundTimer.ToString("99"), new Vector2(640, 62), FontAlignment.CenterWidth, Color.LightGray, Vector2.One, Vector2.One * 4f, Color.DarkRed, Vector2.Zero);
            }
            else
            {
                // "##" prints the clock rounded to a whole number without leading zeros; a value
                // that rounds to 0 prints as an empty string.
                MyDrawString(Game1.pixelFontBig, roundTimer.ToString("##"), new Vector2(640, 62), FontAlignment.CenterWidth, Color.LightGray, Vector2.One, Vector2.One * 4f, Color.DarkRed, Vector2.Zero);
            }

            MyDrawString(Game1.messyFont, charP1.name, new Vector2(190, 73), FontAlignment.Left, Color.Yellow, Vector2.One, Vector2.One * 2f, Color.DarkRed, Vector2.Zero);

            // Player two's name is shifted left by its measured width so that it ends at about x
            // 1090.
            float width = Game1.messyFont.MeasureString(charP2.name).X;

            MyDrawString(Game1.messyFont, charP2.name, new Vector2(1090 - width, 73), FontAlignment.Left, Color.Yellow, Vector2.One, Vector2.One * 2f, Color.DarkRed, Vector2.Zero);

            #region Timer management

            // Integer division switches colour every 5 frames: frames 0 to 4 are white and 5 to 9
            // are blue.
            Color textColor = (textFlicker / 5) % 2 == 0 ? Color.White : Color.Blue;

            switch (gameState)
            {
                case FightState.Fighting:
                    // roundTimer starts at 99, so this banner shows for about the first second of
                    // the fight.
                    if (roundTimer > 98)
                    {
                        MyDrawString(font, "START FIGHTING!", new Vector2(640, 250), FontAlignment.Center, textColor, Vector2.One * 1.5f, Vector2.One * 4);
                    }
                    break;

                case FightState.StartRound:
                    if (timer > 0.5f && timer < 2)
                    {
                        MyDrawString(font, "ROUND " + Round, new Vector2(640, 250), FontAlignment.Center, Color.LightGray);
                    }

                    if (timer > 3)
                    {
                        // Grows the banner from scale 1 to 1.5 over a quarter second; for example,
                        // timer 3.1 gives t = 0.4 and scale 1.2.
                        float t = MathHelper.Clamp((timer - 3) * 4, 0, 1);

                        MyDrawString(font, "START FIGHTING!", new Vector2(640, 250), FontAlignment.Center, textColor,
                            Vector2.Lerp(Vector2.One, Vector2.One * 1.5f, t), Vector2.One * 4);
                    }

                    break;
            }
            #endregion

            SpriteBatch.End();

            // 3D avatars draw between SpriteBatch passes, after the HUD and before the fireballs.
            foreach (Avatar av in avatars)
            {
                av.xboxAvatar.Draw();
            }

            SpriteBatch.Begin();

            foreach (Fireball f in fireballs)
            {
                f.Render(camPos);
            }

            SpriteBatch.End();

            // Particle test
            world3 = Matrix.CreateTranslation(new Vector3(640 - camPos.X, 450 - camPos.Y / 2, 0));
            // The effects are drawn a second time this frame, now over the 3D avatars and
            // fireballs.
            foreach (ParticleEffect par in particleEffect)
            {
                particleRenderer.RenderEffect(par, ref world3);
            }

            SpriteBatch.Begin();

            lifebars.RenderUltMeters(avatars);


            // After 1.5 s the result text stops flickering and stays white.
            if (timer > 1.5)
            {
                textColor = Color.White;
            }

            switch (endState)
            {
                case FightEnding.Draw:
                    MyDrawString(Game1.pixelFontSml, "DRAW", new Vector2(640, 260), FontAlignment.Center, textColor);
                    break;
                case FightEnding.DoubleKO:
                    MyDrawString(Game1.pixelFontSml, "DOUBLE KO", new Vector2(640, 260), FontAlignment.Center, textColor);
                    break;
                case FightEnding.Win_P1:
                    MyDrawString(Game1.pixelFontSml, charP1.name + " WINS", new Vector2(640, 260), FontAlignment.Center, textColor);
                    if (perfect && timer > 1.5f)
                    {
                        MyDrawString(Game1.pixelFontSml, "PERFECT!", new Vector2(640, 310), FontAlignment.Center, Color.White, Vector2.One * 0.85f, Vector2.One * 2);
                    }
                    break;
                case FightEnding.Win_P2:
                    MyDrawString(Game1.pixelFontSml,charP2.name + " WINS", new Vector2(640, 260), FontAlignment.Center, textColor);
                    if (perfect && timer > 1.5f)
                    {
                        MyDrawString(Game1.pixelFontSml, "PERFECT!", new Vector2(640, 310), FontAlignment.Center, Color.White, Vector2.One * 0.85f, Vector2.One * 2);
                    }
                    break;
                case FightEnding.TimeOver:
                    MyDrawString(Game1.pixelFontSml, "TIME OVER", new Vector2(640, 260), FontAlignment.Center, textColor);
                    break;
            }

            if (lastRound && endState != FightEnding.None && endState != FightEnding.TimeOver && timer > 2.5f)
            {
                // A decisive final round fades to black between 2.5 s and 3 s; at 2.75 s the alpha
                // is 0.5.
                float f = MathHelper.Clamp(timer - 2.5f, 0f, 0.5f);

                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, f * 2));
            }

            foreach (PopUp p in popups)
            {
                p.Render(camPos);
            }


            // Called with the last SpriteBatch still begun.
            base.Render(offs);
        }



        /// <summary>
        /// ProcessState has no branch for FightOver or Quit, so neither state advances anything
        /// there.
        /// </summary>
        public enum FightState
        {
            StartRound,
            Fighting,
            EndRound,
            FightOver,
            Quit
        }

        /// <summary>
        /// Which result banner Render shows; TimeOver lasts until AwardWin replaces it.
        /// </summary>
        public enum FightEnding
        {
            None,
            Win_P1,
            Win_P2,
            DoubleKO,
            TimeOver,
            Draw
        }
    }
}
