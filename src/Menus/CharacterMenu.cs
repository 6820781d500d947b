/*
 * Runs the single-player character select screen: one menu item per character type on a
 * three-column grid, with a 3D avatar preview of the highlighted character and the player's gamer
 * picture in the custom slot. Update fades the screen in, moves the cursor from edge-triggered
 * d-pad presses, and rebuilds the preview whenever the selected index differs from the loaded one.
 * Confirming an item either opens the buy menu for a locked character or starts the win animation,
 * and 1.5 seconds later the menus are cleared and a SingleGame replaces the scene. Backing out
 * fades to black and rebuilds a fresh MainMenu.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AvatarFighter;
using MyFightEngine;
using MyInput;
using MovieClips;

namespace Menus
{
    public class CharacterMenu : Menu
    {
        Texture2D bg_t;
        Texture2D bg_f;
        /// <summary>
        /// Trial and full backgrounds are cached in separate fields, so each texture is loaded
        /// once, on the first draw in that mode, and switching mode picks the other cache.
        /// </summary>
        Texture2D bg { get {
            if (Game1.isTrial && bg_t == null)
            {
                bg_t = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
            }
            if(!Game1.isTrial && bg_f == null)
            {
                bg_f = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            }
            if (Game1.isTrial) return bg_t;
            else return bg_f;
        }
        }
        /// <summary>
        /// In trial mode Abe, Li and Alien are open and Jeffy and every other type are locked;
        /// outside trial mode nothing is locked.
        /// </summary>
        public static bool LockedCharacter(int sIdx)
        {
            if (Game1.isTrial)
            {
                switch ((CharacterType)sIdx)
                {
                    case CharacterType.Abe:
                        return false;
                    case CharacterType.Li:
                        return false;
                    case CharacterType.Jeffy:
                        return true;
                    case CharacterType.Alien:
                        return false;
                }
                return true;
            }
            else return false;
        }
        CharacterType character, character2;
        bool picked;
        public static Texture2D custom;
        float timer;
        float transTimer;
        bool exiting;
        Avatar p1_avatar;
        int h = 200;
        float FOV = 22.5f;
        Random random = new Random();
        /// <summary>
        /// Index of the character whose avatar is loaded; Update compares it with selectedIndex and
        /// reloads on any mismatch.
        /// </summary>
        int loadAvatar = -1;
        /// <summary>
        /// Reads the signed-in gamer's profile picture into the shared static texture; any
        /// exception is logged and leaves the earlier picture in place.
        /// </summary>
        void LoadGamerPic()
        {
            if (Player.gamer != null)
            {
                try
                {
                    GamerProfile profile = Player.gamer.GetProfile();
                    using (System.IO.Stream stream = profile.GetGamerPicture())
                    {
                        Texture2D pic = Texture2D.FromStream(Game1.Instance.GraphicsDevice, stream);
                        // The picture of an earlier visit is freed once the new one has loaded.
                        if (custom != null)
                            custom.Dispose();
                        custom = pic;
                    }
                }
                catch
                {
                    Game1.Log("failed to load gamerpic " + playerNum);
                }
            }
        }
        public CharacterMenu()
        {
            LoadGamerPic();
            Game1.Log("loading avatar");
            var stopwatch = new System.Diagnostics.Stopwatch();
            stopwatch.Start();
            // Matching loadAvatar to index 0 stops the first Update from rebuilding the avatar
            // that was just created.
            loadAvatar = 0;
            p1_avatar = FightEngine.CreateAvatar(Player, CharacterType.Abe, Vector2.Zero);
            stopwatch.Stop();

            Game1.Log(stopwatch.Elapsed.ToString());

            menuWrapping = false;
            float aspectRatio = (float)Game1.Instance.GraphicsDevice.Viewport.Width / Game1.Instance.GraphicsDevice.Viewport.Height;
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV), aspectRatio, 1.0f, 10000);
            view = Matrix.CreateLookAt(new Vector3(0, h, 1334.5f), new Vector3(0, h, 0), Vector3.Up);
            int x = 360;
            int y = 210;
            int spacer = 58;
            // Items are laid out one per 58 pixels in creation order; the grid positions the
            // cursor draws come from Render, not from these positions.
            for (var c = CharacterType.Abe; c < CharacterType.MAX; c++)
            {
                var item = new MenuItem(new Vector2(x, Count * spacer + y), c.ToString(), delegate()
                {
                    // Index 7 is the random slot: it picks index 0–2 in trial or 0–6 in full mode
                    // and reloads the preview before falling through to the normal pick below.
                    if (selectedIndex == 7)
                    {
                        if (Game1.isTrial)
                        {
                            selectedIndex = random.Next(3);
                            LoadAvatar();
                        }
                        else
                        {
                            selectedIndex = random.Next(7);
                            LoadAvatar();
                        }
                    }
                    else if (LockedCharacter(selectedIndex))
                    {
                        MainMenu.BuyMenu(playerNum);
                        return;
                    }
                    p1_avatar.PlayAnimation(AnimationType.Win);
                    // Half a second of highlight flashing in Render.
                    pickTimer = 0.5f;
                    selectionMade = true;
                    picked = true;
                    character = (CharacterType)selectedIndex;
                    // Voice lines are assumed to follow the character order from Ryan;
                    // indices past Jimmy play no sound.
                    var s = Sounds.Ryan + selectedIndex;
                    if (s <= Sounds.Jimmy)
                        Sound.Play(s);
                }, this, FontAlignment.CenterWidth);
                addChild(item);
            }
            // Item 5 gets an X-button avatar print, the second-to-last item is the custom slot and
            // the last is random.
            m_girl = this[5];
            m_custom = this[this.Count - 2];
            m_random = this[this.Count - 1];
            back_Func = delegate()
            {
                // Once a character is picked, Back is ignored so the game start cannot be
                // cancelled.
                if (picked) return;
                exiting = true;
                transTimer = 0.5f;
            };
        }
        public void Dispose()
        {
            if (p1_avatar != null)
            {
                p1_avatar.xboxAvatar.UnloadAvatar();
                p1_avatar = null;
            }
        }
        /// <summary>
        /// The old avatar is unloaded before the new one is created, so only one preview avatar is
        /// loaded at a time.
        /// </summary>
        void LoadAvatar()
        {
            if (p1_avatar != null)
            {
                p1_avatar.xboxAvatar.UnloadAvatar();
                p1_avatar = null;
            }
            p1_avatar = FightEngine.CreateAvatar(Player, (CharacterType)selectedIndex, Vector2.Zero);
            loadAvatar = selectedIndex;
        }
        MovieClip m_custom, m_random, m_girl;
        Matrix projection, view;
        int flicker;
        float pickTimer;
        public override void Update(GameTime gameTime)
        {
            if (custom == null && Player.gamer != null)
            {
                LoadGamerPic();
            }
            // Goes negative after the flash; Render only tests it against zero.
            pickTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (loadAvatar != selectedIndex)
            {
                LoadAvatar();
            }

            // transTimer rises from zero while the screen is shown and falls back toward zero
            // after Back.
            if (exiting)
                transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            else transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // At zero, Dispose frees the avatar before the menu stack is cleared and the main menu
            // is rebuilt half a second into its own transition.
            if (transTimer < 0 && exiting)
            {
                Dispose();
                Game1.Menus.Clear();
                var mainMenu = new MainMenu();
                Game1.Menus.addChild(mainMenu);
                mainMenu.transOn = true;
                mainMenu.timer = 0.5f;
            }

            if (p1_avatar != null)
            {
                p1_avatar.UpdateAnim(gameTime);

                // The position is reapplied each frame after the animation update, keeping the
                // avatar pinned at the left of the screen.
                p1_avatar._position.X = -285;
                p1_avatar._position.Y = -25;
                p1_avatar.xboxAvatar.Update(gameTime);
            }

            if (SelectedItem == m_girl)
            {
                // Both checks compare the current and previous frame, so holding X fires once.
                if (!Game1.PrevInput.buttons[Input.X] && Game1.Input.buttons[Input.X])
                {
                    p1_avatar.xboxAvatar.PrintAvatar();
                }
            }

            if (!selectionMade && SelectedItem == m_custom)
            {
                if (!Game1.PrevInput.buttons[Input.X] && Game1.Input.buttons[Input.X])
                {
                    Game1.Menus.addChild(new CustomizeMenu(new List<MovieClip>() { this }, playerNum));
                }
            }
            if (picked)
            {
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // The pick lasts 1.5 seconds before the game starts; the gamer picture is passed
                // only for the Custom character.
                if (timer >= 1.5f)
                {
                    Dispose();
                    Game1.Menus.Clear();
                    Game1.Scene.replaceChildren(new SingleGame(character, Game1.Scene[0], character == CharacterType.Custom ? custom : null));
                }
                else
                {
                    character2 = (CharacterType)random.Next(4);
                }
            }
            // Input is accepted only after one second, which is half a second after the fade-in
            // has finished.
            if (transTimer > 1)
            {
                if (currDelay == 0 && !selectionMade)
                {
                    bool play = false;
                    if (Player.Input.buttons[Input.LEFT] && !Player.PrevInput.buttons[Input.LEFT])
                    {
                        // Left stops at column 0 and right stops at column 2 or index 7, so the
                        // cursor never wraps across rows.
                        if (selectedIndex % 3 != 0)
                            selectedIndex--;
                        play = true;
                    }

                    if (Player.Input.buttons[Input.RIGHT] && !Player.PrevInput.buttons[Input.RIGHT])
                    {
                        play = true;
                        if ((selectedIndex + 1) % 3 != 0 && selectedIndex < 7)
                            selectedIndex++;
                    }

                    if (Player.Input.buttons[Input.DOWN] && !Player.PrevInput.buttons[Input.DOWN])
                    {
                        play = true;
                        // Down moves one row unless already on the bottom row and clamps to the
                        // last item, so 5 with eight items becomes 7.
                        if (selectedIndex < 6)
                        {
                            selectedIndex += 3;
                            if (selectedIndex >= Count)
                                selectedIndex = Count - 1;
                        }
                    }
                    if (Player.Input.buttons[Input.UP] && !Player.PrevInput.buttons[Input.UP])
                    {
                        play = true;
                        if (selectedIndex >= 3)
                        {
                            selectedIndex -= 3;
                            if (selectedIndex < 0)
                                selectedIndex = Count + selectedIndex;
                        }
                    }
                    if (play)
                        Sound.Play(Sounds.WooshLight);

                    // Any move reloads currDelay from repeatDelay and shrinks repeatDelay toward a
                    // floor of 1; a frame with no move resets both.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1) repeatDelay = 1;
                    if (!play)
                    {
                        currDelay = 0;
                        repeatDelay = INIT_REPEATDELAY;
                    }
                }
                flicker++;
                base.Update(gameTime);
            }
        }
        public override void Render(Vector2 offs)
        {
            SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
            SpriteBatch.End();
            // Clearing only the depth buffer keeps the 2D background while letting the 3D avatar
            // draw over it.
            Game1.Instance.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1, 0);
            //draw avatars   --------------------------------------------------
            if (p1_avatar != null && p1_avatar.xboxAvatar != null)
            {
                p1_avatar.xboxAvatar.DrawCharSelect(view, projection, 1);
            }
            // Columns are 153 pixels apart and rows 176; the bottom row is shifted right by 88.
            // Index 7 lands at (659, 477) and index 6 at (506, 477), where the gamer picture is
            // drawn.
            Vector2 pick_offs = new Vector2(418 + (selectedIndex % 3) * 153, 125 + 176 * (selectedIndex / 3));
            if (selectedIndex >= 6)
                pick_offs.X += 88;
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            if (custom != null)
            {
                SpriteBatch.Draw(custom, new Rectangle(506, 477, 138, 138), Color.White);
                // In trial mode a half-transparent black box dims the custom slot.
                if(Game1.isTrial)
                    SpriteBatch.Draw(Game1.pixel, new Rectangle(506, 477, 138, 138), new Color(0, 0, 0, 0.5f));
            }

            // flicker counts update frames, so the pick flash toggles every 5 frames and the
            // cursor colour every 10 frames.
            var flick = flicker / 5 % 2 == 0;
            if (pickTimer > 0)
                SpriteBatch.Draw(Game1.pixel, new Rectangle((int)pick_offs.X, (int)pick_offs.Y, 138, 138), flick ? Color.White : Color.Transparent);

            flick = flicker / 10 % 2 == 0;
            // The cursor is a 138-pixel square taken from the background texture at (4, 724);
            // after a pick it stays cyan.
            SpriteBatch.Draw(bg, pick_offs, new Rectangle(4, 724 + 138 * 0, 138, 138), flick && !picked ? Color.Blue : Color.Cyan);
            // Button prompts are drawn only while this menu is first in the menu list, so they are
            // hidden under the customize menu.
            if (Game1.Menus[0] == this)
            {
                if (SelectedItem == m_custom)
                    MyDrawString(Game1.pixelFontSml, "\u008A CUSTOMIZE", new Vector2(140, 10 + 613), FontAlignment.Left, Color.White);
                MyDrawString(Game1.pixelFontSml, "" + '\u0088' + " SELECT " + '\u008B' + " BACK", new Vector2(640, 10 + 613), FontAlignment.CenterWidth, Color.White);
            }

            MyDrawString(Game1.pixelFontBig, FightEngine.CharacterName((CharacterType)selectedIndex, Game1.Player), new Vector2(130 + 120, 10 + 560), FontAlignment.CenterWidth, Color.White);

            if (transTimer <= 1)
            {
                // Alpha is (0.5 − transTimer) / 0.5 clamped to 0–1: black at 0, half at 0.25,
                // clear from 0.5.
                float a = MathHelper.Clamp((0.5f - transTimer) / 0.5f, 0, 1);
                SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, a));
            }
        }
    }
}
