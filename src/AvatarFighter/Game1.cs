/*
 * Sets up the game's device and shared resources and runs one loop that either drives menus and
 * scene from locally polled input or hands each frame to the network component. Initialize builds
 * the two root clips, registers gamer services and the sign-in handlers, and fixes a 1280x720 back
 * buffer. It then makes a 1x1 white texture and starts either the loading clip or a direct
 * two-player versus menu. Update polls both players, then steps a pending buy menu alone, or
 * otherwise the menus and then the scene; Draw renders scene, menus and buy menu in that order
 * inside one SpriteBatch. GameUpdate is the step the network code calls with inputs it supplies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MovieClips;
using MyInput;

namespace AvatarFighter
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        public static GamerServicesComponent GamerServices;
        
        public static int avatarsLoaded = 0;
        public static bool slowMo = false;
        public static bool musicEnabled = true;
        public static bool sfxEnabled = true;

        public static SpriteFont pixelFontBig;
        public static SpriteFont pixelFontSml;
        public static SpriteFont messyFont;

        public static SpriteFont MainMenuFont;

        GraphicsDeviceManager graphics;
        
        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return graphics; }
        }

        SpriteBatch spriteBatch;

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// Assigned in the constructor; Scene and Menus read through it and return null until
        /// Initialize creates the clips.
        /// </summary>
        public static Game1 Instance;

        public static MovieClip Scene
        {
            get { return Instance.scene; }
        }

        public static MovieClip Menus
        {
            get { return Instance.menus; }
        }

        public static Player Player;
        public static Player Player2;
        /// <summary>
        /// Both accessors read the first player's input, so they throw while Player is still null.
        /// </summary>
        public static Input Input { get { return Player.Input; } }
        public static Input PrevInput { get { return Player.PrevInput; } }

        public static Texture2D pixel;

        /// <summary>
        /// Read from the Guide in Initialize; Update only ever changes it from true to false, when
        /// the game leaves trial mode.
        /// </summary>
        public static bool isTrial = false;

        protected MovieClip scene;
        protected MovieClip menus;
        /// <summary>
        /// While set, Update steps only this clip, freezing menus and scene, and Draw renders it
        /// over them.
        /// </summary>
        public static MovieClip buyMenu;

        public static Microsoft.Xna.Framework.Audio.Cue music;

        NetworkComponent networkComponent;
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferMultiSampling = true;
            // The handler runs whenever device settings are prepared and sets the sample count on
            // top of PreferMultiSampling.
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PrepareDevice);

            Content.RootDirectory = "Content";
            Instance = this;
        }
        /// <summary>
        /// Asks for the 4 samples the console gave; a desktop driver offers no 32-sample visual.
        /// </summary>
        void PrepareDevice(object sender, PreparingDeviceSettingsEventArgs e)
        {
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleCount = 4;
        }
        public static void Log(string msg)
        {
            System.Diagnostics.Debug.WriteLine(msg);
        }
        public static event EventHandler<SignedOutEventArgs> signedOutHandler;
        public static event EventHandler<SignedInEventArgs> signedInHandler;

        public void AddSignOutEvent()
        {
            SignedInGamer.SignedIn += signedInHandler;
            SignedInGamer.SignedOut += signedOutHandler;
        }

        /// <summary>
        /// Matches the signed-out gamer's PlayerIndex against each player's input. A match drops
        /// the gamer, clears that player's custom character choice and gives a random avatar. The
        /// first player clears both the single-player slot and VS slot 1.
        /// </summary>
        void SignedOut(object sender, SignedOutEventArgs e)
        {
            if (Player != null && e.Gamer.PlayerIndex == Player.Input.playerIndex)
            {
                Player.gamer = null;
                global::Menus.CharacterMenu.custom = null;
                global::Menus.VSCharacterMenu.custom_1 = null;
                Player.description = AvatarDescription.CreateRandom();
            }
            if (Player2 != null && e.Gamer.PlayerIndex == Player2.Input.playerIndex)
            {
                Player2.gamer = null;
                global::Menus.VSCharacterMenu.custom_2 = null;
                Player2.description = AvatarDescription.CreateRandom();
            }
        }
        /// <summary>
        /// A match stores the gamer and starts an asynchronous avatar fetch; the old description
        /// stays in use until Player.GetDescCallback replaces it.
        /// </summary>
        void SignedIn(object sender, SignedInEventArgs e)
        {
            if (Player != null &&
                e.Gamer.PlayerIndex == Player.Input.playerIndex)
            {
                Player.gamer = e.Gamer;
                AsyncCallback callback = new AsyncCallback(Player.GetDescCallback);
                AvatarDescription.BeginGetFromGamer(e.Gamer, callback, null);
            }
            if (Player2 != null &&
                e.Gamer.PlayerIndex == Player2.Input.playerIndex)
            {
                Player2.gamer = e.Gamer;
                AsyncCallback callback = new AsyncCallback(Player2.GetDescCallback);
                AvatarDescription.BeginGetFromGamer(e.Gamer, callback, null);
            }
        }

        protected override void Initialize()
        {
            isTrial = Guide.IsTrialMode;
            scene = new MovieClip();
            menus = new MovieClip();
            GamerServices = new GamerServicesComponent(this);
            Components.Add(GamerServices);

            signedOutHandler = new EventHandler<SignedOutEventArgs>(SignedOut);
            signedInHandler = new EventHandler<SignedInEventArgs>(SignedIn);
            AddSignOutEvent();

            // Not added to Components; it runs only when Update calls it on the netTest path.
            networkComponent = new NetworkComponent(this);

            
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();

            base.Initialize();

            // A 1x1 white texture that drawing code can stretch and tint into solid rectangles.
            pixel = new Texture2D(GraphicsDevice, 1, 1);
            pixel.SetData<Color>(new Color[] { Color.White });

            Sound.Initialize();

            // The netTest path skips the loading clip: it clears the scene, preloads, creates
            // players 1 and 2 if missing and opens the VS menu directly.
            if (netTest)
            {
                Scene.Clear();
                Loading.Preload();

                if (Player == null)
                {
                    Player = new Player();
                    Player.playerNum = 1;
                }
                if(Player2 == null)
                {
                    Player2 = new Player();
                    Player2.playerNum = 2;

                }
                global::Menus.VSCharacterMenu.AddVSMenu();
            }
            else
            {
                Scene.addChild(new Loading());
            }        
        }

        protected override void LoadContent()
        {
            //this would be a logical spot to load most anything you need
            spriteBatch = new SpriteBatch(GraphicsDevice);
            

            pixelFontBig = Instance.Content.Load<SpriteFont>("fonts/pixel_48");
            pixelFontSml = Instance.Content.Load<SpriteFont>("fonts/pixel_32");
            
            messyFont = Content.Load<SpriteFont>("fonts/Boycott");
            MainMenuFont = Content.Load<SpriteFont>("fonts/Boycott");
        }

        protected override void UnloadContent()
        {   
            //unload content here
            //note: usually only youy content.load above should be unloaded
            //assuming they are bot in use, of course
            
        }
        /// <summary>
        /// Counts GameUpdate calls only; NetworkComponent compares it with the frame number carried
        /// in each host packet.
        /// </summary>
        public static int frame = 0;

        bool netTest = false;
        /// <summary>
        /// Set by the host to its update interval and decremented by every GameUpdate; on the
        /// netTest path, Update runs extra local steps while it stays above zero.
        /// </summary>
        public static int extraUpdate = 0;
        /// <summary>
        /// Rotates each player's input: PrevInput is rebuilt from the current Input before Input is
        /// rebuilt from the supplied one, so PrevInput holds the last step's buttons. Both players
        /// must exist. Unlike Update, it ignores the Guide and the buy menu and always steps menus
        /// and then scene.
        /// </summary>
        public void GameUpdate(GameTime gameTime, Input p1Input, Input p2Input)
        {
            frame++;
            extraUpdate--;
            Player.PrevInput = new Input(Player.Input);
            Player.Input = new Input(p1Input);
            Player2.PrevInput = new Input(Player2.Input);
            Player2.Input = new Input(p2Input);
            menus.Update(gameTime);
            scene.Update(gameTime);
            base.Update(gameTime);
        }


        protected override void Update(GameTime gameTime)
        {
            Sound.Update();
            if (Guide.IsTrialMode != isTrial && Guide.IsTrialMode == false)
                isTrial = false;

            // While extraUpdate is above zero, a step repeats with the players' current inputs;
            // otherwise the network component decides. Either way, the local polling below is
            // skipped.
            if (netTest)
            {                
                if (extraUpdate > 0)
                {
                    GameUpdate(gameTime, Player.Input, Player2.Input);

                }
                else
                {
                    networkComponent.Update(gameTime);
                    base.Update(gameTime);
                }
                return;
            }

            // While the Guide overlay is shown, only components update; player input and clips are
            // paused.
            if (Guide.IsVisible)
            {
                base.Update(gameTime);
                return;
            }
            if (Player != null)
            {
                Player.UpdateInput(gameTime);
            }
            if (Player2 != null)
            {
                Player2.UpdateInput(gameTime);
            }

            if(buyMenu != null)
            {
                buyMenu.Update(gameTime);
            }
            else
            {
                menus.Update(gameTime);
                scene.Update(gameTime);
            }
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // SpriteBatch.Begin with default settings draws in call order, so the menus cover the
            // scene and the buy menu covers both.
            GraphicsDevice.Clear(Color.CornflowerBlue);

            spriteBatch.Begin();

            scene.Render(Vector2.Zero);
            menus.Render(Vector2.Zero);

            if(buyMenu != null)
            {
                buyMenu.Render(Vector2.Zero);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
