/*
 * Drives a vertical list of MenuItem children for one player. Update reads that player's buttons.
 * On fresh presses it fires back_Func, start_Func and the selected item's execFunc. While UP or
 * DOWN is held it moves selectedIndex, with a repeat delay that shortens the longer a button stays
 * down. Render draws two centred title strings and stacks the items below them, pulsing the
 * selected one's colour with flashFrame. Presses are found by comparing the player's current
 * buttons with the shared Game1.PrevInput, and base.Update then advances the children and the
 * clip's own frame.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using MovieClips;

namespace Menus
{
    /// <summary>
    /// A generic class a menu. It visually is just a list of MenuItem objects, with
    /// different text strings in front of it. 
    /// </summary>
    public class Menu : MovieClip
    {

        /// <summary>
        /// Both textures are shared by every menu and loaded from content on first access to
        /// UI_Icon or UI_MainBG.
        /// </summary>
        private static Texture2D icon;
        private static Texture2D main_bg;


        /// <summary>
        /// repeatDelay is the wait applied after the next accepted step and shrinks by one per step
        /// down to 1. currDelay counts frames left before input is read again. Because currDelay
        /// starts at INIT_REPEATDELAY, a new menu ignores held buttons until that countdown ends or
        /// every button is released, which resets it to 0.
        /// </summary>
        protected int repeatDelay = INIT_REPEATDELAY;
        protected int currDelay = INIT_REPEATDELAY;
        public static int INIT_REPEATDELAY = 12;
        public int playerNum;
        public int selectedIndex;
        public SpriteFont font;
        public SpriteFont bigFont;
        public string text1 = "";
        public string text2 = "";
        public EXEC_FUNC back_Func;
        public EXEC_FUNC start_Func;
        /// <summary>
        /// playerNum 2 selects Game1.Player2; any other value falls back to Game1.Player.
        /// </summary>
        public AvatarFighter.Player Player
        {
            get
            {
                if (playerNum == 2)
                    return AvatarFighter.Game1.Player2;
                return AvatarFighter.Game1.Player;
            }
        }
        /// <summary>
        /// Once set, Update only honours B for back_Func, and Render shows the selected item in
        /// solid white instead of pulsing.
        /// </summary>
        public bool selectionMade;
        /// <summary>
        /// Counts 0 to 30 and then wraps, giving Render a 31-frame pulse cycle.
        /// </summary>
        public int flashFrame;
        public static Texture2D UI_MainBG
        {
            get
            {
                if (main_bg == null)
                {
                    main_bg = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/ui_mainMenu");
                }
                return main_bg;
            }
        }
        public static Texture2D UI_Icon
        {
            get
            {
                if (icon == null)
                {
                    icon = AvatarFighter.Game1.Instance.Content.Load<Texture2D>("gfx/lifebar");
                }
                return icon;
            }
        }

        public Menu(int player)
            : this()
        {
            playerNum = player;
        }
        public Menu()
        {
            playerNum = 1;
            font = AvatarFighter.Game1.pixelFontSml;
            bigFont = AvatarFighter.Game1.pixelFontSml;
        }

        /// <summary>
        /// Yields (PlayerIndex)(-1) when the matching player is missing, the value Input.Update
        /// treats as invalid and skips.
        /// </summary>
        protected PlayerIndex playerIndex
        {
            get
            {
                if (playerNum == 1 && AvatarFighter.Game1.Player != null)
                    return AvatarFighter.Game1.Player.Input.playerIndex;
                if (playerNum == 2 && AvatarFighter.Game1.Player2 != null)
                    return AvatarFighter.Game1.Player2.Input.playerIndex;
                return (PlayerIndex)(-1);
            }
        }

        public MenuItem SelectedItem
        {
            get
            {
                if (Count == 0 || selectedIndex < 0 || selectedIndex >= Count)
                    return null;
                return this[selectedIndex] as MenuItem;
            }
        }

        /// <summary>
        /// True on the frame A or B goes from up to down in the shared Game1.Input, whatever
        /// playerNum is.
        /// </summary>
        public bool ContinueButtons
        {
            get
            {
                if ((AvatarFighter.Game1.Input.buttons[MyInput.Input.A] && !AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.A]) ||
                    (AvatarFighter.Game1.Input.buttons[MyInput.Input.B] && !AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.B]))
                    return true;
                return false;
            }
        }

        public bool menuWrapping = true;

        public override void Update(GameTime gameTime)
        {
            if (Guide.IsVisible)
                return;
            // This all-false array stands in when Player is null so no button reads as held;
            // otherwise it is replaced by the player's own array reference.
            bool[] playerInput = new bool[MyInput.Input.END];
            flashFrame++;
            if (flashFrame > 30)
                flashFrame = 0;

            if (Player != null)
            {
                playerInput = Player.Input.buttons;
            }
            if (!selectionMade)
            {
                if (currDelay > 0)
                {
                    currDelay--;
                }
                else
                {
                    // Returning here skips the repeat reset and base.Update, so children and frame
                    // do not advance while Game1.Player is null.
                    if (AvatarFighter.Game1.Player == null)
                    {
                        return;
                    }
                    // back()
                    if (!AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.B] && playerInput[MyInput.Input.B] && back_Func != null)
                    {
                        back_Func();

                    }


                    // start()
                    if (!AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.START] && playerInput[MyInput.Input.START] && start_Func != null)
                    {

                        start_Func();

                    }

                    // With no items, the early return comes after back and start have been
                    // handled, but it also skips the reset and base.Update.
                    if (Count == 0)
                    {
                        return;
                    }
                    // select()
                    if (!AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.A] && playerInput[MyInput.Input.A])
                    {
                        AvatarFighter.Sound.Play(AvatarFighter.Sounds.LightHit);
                        // SelectedItem is null when selectedIndex is out of range or the child is
                        // not a MenuItem; then there is nothing to run.
                        if (SelectedItem != null && SelectedItem.execFunc != null)
                        {
                            // An exception from the item's action is logged by its message and
                            // swallowed, so the menu keeps running.
                            try
                            {

                                SelectedItem.execFunc();
                            }
                            catch (Exception e)
                            {
                                AvatarFighter.Game1.Log(e.Message);
                            }
                        }
                    }
                    //    scrollDown()
                    if (Count > 1)
                    {
                        if (playerInput[MyInput.Input.DOWN])
                        {
                            AvatarFighter.Sound.Play(AvatarFighter.Sounds.WooshLight);

                            if (menuWrapping)
                            {
                                selectedIndex = (selectedIndex + 1) % Count;
                            }
                            else
                            {
                                selectedIndex = (int)MathHelper.Clamp(selectedIndex + 1, 0, Count - 1);
                            }
                        } if (playerInput[MyInput.Input.UP])
                        {
                            AvatarFighter.Sound.Play(AvatarFighter.Sounds.WooshLight);

                            selectedIndex--;
                            if (selectedIndex < 0)
                            {
                                if (menuWrapping)
                                {
                                    selectedIndex = Count - 1;
                                }
                                else
                                {
                                    selectedIndex = 0;
                                }
                            }
                        }
                    }
                    // This runs after every expired delay, whether or not a button was pressed.
                    // Holding DOWN from a reset state steps at once, then after gaps of 13, 12, 11
                    // frames, settling at a steady 2. The countdown takes repeatDelay frames and
                    // the step lands on the frame after it.
                    currDelay = repeatDelay--;
                    if (repeatDelay < 1)
                        repeatDelay = 1;
                }
                // Checked on every frame, including during the countdown. Once none of this
                // player's buttons is held, the delay and its acceleration reset, so the next
                // press acts immediately.
                if (MyInput.Input.GetPresses(playerInput) == 0)
                {
                    currDelay = 0;
                    repeatDelay = INIT_REPEATDELAY;
                }
            }
            else
            {
                // After a selection only a fresh B press is read, with no delay or repeat
                // handling.
                if (!AvatarFighter.Game1.PrevInput.buttons[MyInput.Input.B] && playerInput[MyInput.Input.B] && back_Func != null)
                {
                    back_Func();
                }
            }
            base.Update(gameTime);
        }


        public enum ButtonBar
        {
            SelectCancel,
            ViewDeleteExit,
            NextBack,
            SaveDeleteCancel,
            LoadDeleteCancel,
            SelectBackChange,
            ConfirmEditCancel,
            EditAddRemoveCancel,
            SaveExitCancel,
            SelectCancelUnlock,
            Continue,
            ConfirmCancel,
            ExitCancelUnlock,
            SubmitDeleteCancel,
            Back
        }
        /// <summary>
        /// Nothing is drawn on even currentFrame values. base.Render is not called, so the visible
        /// flag is not checked and items get explicit colours here.
        /// </summary>
        public override void Render(Vector2 offs)
        {
            if (currentFrame % 2 == 0)
                return;

            // Each title is centred on its origin and drawn twice, first as a black shadow 2
            // pixels down-right. text2 sits 46 pixels below text1.
            MovieClip.SpriteBatch.DrawString(bigFont, text1, Position + offs + new Vector2(2, 2), Color.Black, 0, bigFont.MeasureString(text1) / 2, 1, SpriteEffects.None, 0.1f);
            MovieClip.SpriteBatch.DrawString(bigFont, text1, Position + offs, Color.White, 0, bigFont.MeasureString(text1) / 2, 1, SpriteEffects.None, 0.1f);

            MovieClip.SpriteBatch.DrawString(bigFont, text2, Position + offs + new Vector2(2, 2) + new Vector2(0, 46), Color.Black, 0, bigFont.MeasureString(text2) / 2, 1, SpriteEffects.None, 0.1f);
            MovieClip.SpriteBatch.DrawString(bigFont, text2, Position + offs + new Vector2(0, 46), Color.White, 0, bigFont.MeasureString(text2) / 2, 1, SpriteEffects.None, 0.1f);


            // Items start below Position by the summed title heights divided by 1.5. With both
            // titles 30 pixels tall that is 60 / 1.5 = 40.
            Vector2 cursorPos = bigFont.MeasureString(text1) + bigFont.MeasureString(text2);
            Vector2 scale = new Vector2(0, cursorPos.Y / 1.5f);

            for (int i = 0; i < Count; i++)//draw the items
            {
                MenuItem mi = this[i] as MenuItem;
                if (i == selectedIndex)
                {
                    if (selectionMade)
                    {
                        mi.Render(Position + offs + scale, Color.White);
                    }
                    else
                    {
                        // The pulse runs from this blue tint to white over flashFrame 0 to 14 and
                        // back over 15 to 30. At flashFrame 21 the colour is 6/15 = 40% of the way
                        // from white to the tint.
                        Color deselectClr = new Color(.65f, .75f, 1, 1);
                        if (this.flashFrame < 15)
                            mi.Render(Position + offs + scale, Color.Lerp(deselectClr, Color.White, flashFrame / 15f));
                        else
                            mi.Render(Position + offs + scale, Color.Lerp(Color.White, deselectClr, (flashFrame - 15) / 15f));
                    }
                }
                else if (mi.color != Color.White)
                {
                    mi.Render(Position + offs + scale, mi.color);
                }
                else
                {
                    // Items whose colour is white are drawn in this muted grey-blue instead, so
                    // only the selected item shows white.
                    mi.Render(Position + offs + scale, new Color(140, 153, 170));
                }
                // Steps by the item's scaled text size measured with font, not bigFont. Resetting
                // X keeps every item at the same left x.
                scale += font.MeasureString(mi.text) * mi.scale;
                scale.X = 0;
            }
        }
    }
}
