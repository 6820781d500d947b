/*
 * Runs the title screen and the 3D city scene behind it. StartMenu watches all four pads for A or
 * Start and builds Game1.Player for the pad that pressed. It then steps a small state machine
 * through sign-in and storage phases, each waiting while the Guide overlay is open. After a few
 * frames it swaps the menus for MainMenu. MenuBG is added to Game1.Scene only when the scene is
 * empty; it loops a camera through three timed shots over the city model and lays a bar overlay on
 * top.
 */
using System;
using MovieClips;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using MyInput;

namespace Menus
{
    public class StartMenu : Menu
    {
        /// <summary>
        /// The flow runs PressStart, SignIn_1/2, SelectStorage_1/2, then GoMain; the two warning
        /// states send it back to PressStart.
        /// </summary>
        enum MenuState { PressStart, SignIn_1, SignIn_2, SelectStorage_1, SelectStorage_2, NoProfileWarning, NoStorageWarning, GoMain }
        Texture2D bg;
        MenuState state = MenuState.PressStart;
        /// <summary>
        /// Counts the calls spent in GoMain before MainMenu is built.
        /// </summary>
        int delay;
        float rot;

        public StartMenu()
            : base()
        {
            // Returning to the title clears any second player.
            Game1.Player2 = null;

            // The background is added only into an empty scene, so coming back here does not stack
            // a second copy.
            if (Game1.Scene.Count == 0)
            {
                Game1.Scene.addChild(new MenuBG());
            }
            font = Game1.pixelFontBig;

            delay = 0;

            x = 640;
            y = 400;
            text1 = "";

            // The only item; its action moves the state on to SignIn_1.
            Add(new MenuItem(new Vector2(640, 520), "Press START", HitStart, this, FontAlignment.Center));

            bg = Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu");
        }

        void HitStart()
        {
            state = MenuState.SignIn_1;
        }

        public void ProcessState(GameTime gameTime)
        {
            switch (state)
            {
                default:
                    break;
                case MenuState.PressStart:
                    // Only this state runs the base menu update, so the item can be chosen only
                    // while the prompt shows.
                    base.Update(gameTime);
                    break;
                case MenuState.SignIn_1:
                    // If a gamer is already signed in on that pad, the sign-in wait is skipped and
                    // the gamer is kept on Game1.Player.
                    if (Gamer.SignedInGamers[playerIndex] == null)
                    {
                        state = MenuState.SignIn_2;
                    }
                    else
                    {
                        Game1.Player.gamer = Gamer.SignedInGamers[playerIndex];
                        state = MenuState.SelectStorage_1;
                    }
                    break;
                case MenuState.SignIn_2:
                    // Waits until the Guide closes, then takes whatever gamer the slot holds.
                    if (!Guide.IsVisible)
                    {
                        Game1.Player.gamer = Gamer.SignedInGamers[playerIndex];
                        state = MenuState.SelectStorage_1;
                    }
                    break;
                case MenuState.SelectStorage_1:
                    if (!Guide.IsVisible)
                    {
                        state = MenuState.SelectStorage_2;
                    }
                    break;
                case MenuState.SelectStorage_2:
                    if (!Guide.IsVisible)
                    {
                        state = MenuState.GoMain;
                    }
                    break;
                case MenuState.NoProfileWarning:
                    state = MenuState.PressStart;
                    break;
                case MenuState.NoStorageWarning:
                    state = MenuState.PressStart;
                    break;
                case MenuState.GoMain:
                    // delay goes from 0 to 5 over five calls, so MainMenu is built on the sixth
                    // call in GoMain.
                    if (delay < 5)
                    {
                        delay++;
                        break;
                    }

                    MainMenu newMenu = new MainMenu();

                    // Replacing the menu list drops this StartMenu in favour of the new MainMenu.
                    Game1.Menus.Clear();
                    Game1.Menus.addChild(newMenu);

                    break;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Any of the four pads can start; the last one pressing in a frame becomes player 1.
            // Once START was taken, the sign-in steps keep that player.
            for (int i = 0; i < 4; i++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)i);

                // Inside the loop, the local state is the pad's GamePadState, while this.state is
                // the menu state.
                if (this.state == MenuState.PressStart && (state.Buttons.A == ButtonState.Pressed || GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed))
                {
                    // While the Guide is open, the whole update is skipped for this frame,
                    // ProcessState included.
                    if (Guide.IsVisible) return;
                    if (Gamer.SignedInGamers[(PlayerIndex)i] != null)
                    {
                        Game1.Player = new Player(Gamer.SignedInGamers[(PlayerIndex)i]);
                    }
                    else
                    {
                        Game1.Player = new Player((PlayerIndex)i);
                    }
                    Game1.Player.playerNum = playerNum = 1;
                    // A is set on the new player's input so that base.Update, run by ProcessState
                    // just below, sees A pressed in the same frame.
                    Game1.Player.Input.buttons[Input.A] = true;
                }

            }

            ProcessState(gameTime);
            rot += .02f;
        }

        public override void Render(Vector2 offs)
        {
            SpriteBatch.Draw(bg, Vector2.Zero, Color.White);

            // The items, and with them the prompt, are drawn only while waiting for START; the
            // backdrop is drawn in every state.
            if (state == MenuState.PressStart)
            {
                base.Render(offs);
            }
        }


    }

    public class MenuBG : MovieClip
    {
        Matrix view;
        Matrix projection;
        Vector3 camPos;
        Vector3 camTarg;
        Model city;
        Texture2D bars;
        float timer;

        public MenuBG()
        {
            bars = Game1.Instance.Content.Load<Texture2D>("gfx/ui_barsMainBG");
            city = Game1.Instance.Content.Load<Model>("city");

            // A lerp amount of 0 gives exactly the first point, so the camera starts where the
            // first shot's path begins.
            camPos = Vector3.Lerp(new Vector3(-490.513f, 395.127f,636.083f), new Vector3(-403.33f, 395.127f, 636.083f), 0);
            camTarg = Vector3.Lerp(new Vector3(-350.799f, 152.402f, -1.463f), new Vector3(-311.338f, 127.848f, -74.741f), 0);
        }

        public override void Update(GameTime gameTime)
        {
            float timerMax = 7;

            // One cycle is three shots of timerMax (7) seconds, 21 s in all.
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (timer < timerMax)
            {
                // The first shot's amount is (timer + 3) / 7: 3/7 at timer 0, 1 at timer 4, and
                // near 10/7 close to timer 7. Past 1, Lerp carries the camera beyond the second
                // point along the same line.
                float t = timer + 3;

                camPos = Vector3.Lerp(new Vector3(-490.513f, 395.127f, 636.083f), new Vector3(-403.33f, 395.127f, 636.083f), t / timerMax);
                camTarg = Vector3.Lerp(new Vector3(-350.799f, 152.402f, -1.463f), new Vector3(-311.338f, 127.848f, -74.741f), t / timerMax);
            }
            else if (timer < timerMax * 2)
            {
                // Shots two and three each run their amount from 0 to 1 over their own 7 s.
                camPos = Vector3.Lerp(new Vector3(137.074f, 233.118f, 467.09f), new Vector3(112.061f, 233.118f, 467.09f), (timer - timerMax) / timerMax);
                camTarg = Vector3.Lerp(new Vector3(124.108f, 127.603f, -75.473f), new Vector3(-112.345f, 127.603f, 47.121f), (timer - timerMax) / timerMax);
            }
            else if (timer < timerMax * 3)
            {
                camPos = Vector3.Lerp(new Vector3(26.730f, 75.620f, -51.859f), new Vector3(-152.012f, 75.620f, -10.209f), (timer - timerMax * 2) / timerMax);
                camTarg = Vector3.Lerp(new Vector3(-44.097f, 51.147f, -461.347f), new Vector3(-222.839f, 51.147f, -419.698f), (timer - timerMax * 2) / timerMax);
            }
            else
            {
                // The reset keeps the last camera for this frame and drops any seconds past 21.
                timer = 0;
            }

            base.Update(gameTime);
        }

        void DrawModel(Model m)
        {
            GraphicsDevice d = Game1.Instance.GraphicsDevice;

            // Both rotations are 0 degrees, so world is the identity.
            Matrix world = Matrix.CreateRotationX(MathHelper.ToRadians(0)) *
                        Matrix.CreateRotationY(MathHelper.ToRadians(0));

            Matrix[] transforms = new Matrix[m.Bones.Count];

            float aspectRatio = (float)d.Viewport.Width / d.Viewport.Height;

            m.CopyAbsoluteBoneTransformsTo(transforms);

            // Uses a 45° field of view at the viewport's aspect ratio, drawing depths from 1 to
            // 10000.
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                aspectRatio,
                1, 10000);

            view = Matrix.CreateLookAt(
                camPos,
                camTarg,
                Vector3.Up);

            foreach (ModelMesh meshPart in m.Meshes)
            {
                foreach (Effect effect in meshPart.Effects)
                {
                    // Every mesh effect must be a BasicEffect, or the cast throws.
                    BasicEffect b = ((BasicEffect)effect);

                    b.EnableDefaultLighting();
                    b.AmbientLightColor = Vector3.One / 2;
                    b.View = view;
                    b.Projection = projection;
                    b.World = world * transforms[meshPart.ParentBone.Index] *
                        Matrix.CreateTranslation(Vector3.Zero);
                }

                meshPart.Draw();
            }

            // The bar art is drawn in its own batch after the meshes, so it lies over the city.
            SpriteBatch.Begin();
            SpriteBatch.Draw(bars, Vector2.Zero, Color.White);
            SpriteBatch.End();
        }

        public override void Render(Vector2 offs)
        {
            base.Render(offs);

            GraphicsDevice device = Game1.Instance.GraphicsDevice;

            // The batch that is open on entry is ended here, and a new one is begun at the end, so
            // the caller must have one open. The new Begin uses default settings.
            SpriteBatch.End();

            // These restore the blending, depth testing, culling and sampling that SpriteBatch
            // changes, so the model is depth-tested and back faces are culled.
            device.BlendState = BlendState.AlphaBlend;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
            device.SamplerStates[0] = SamplerState.LinearClamp;

            DrawModel(city);
            SpriteBatch.Begin();
        }
    }
}
