/*
 * Builds and runs the title screen's main list. Make fills it with up to six items one row apart,
 * hides those past the four-row window and records whether the game was in trial mode. Update
 * first serves the full-screen overlay, rebuilds the list once trial mode ends and runs the fade
 * timer. It then lets the base menu move the selection, shifts the window so the selection stays
 * in view, and switches screens after the fade. Render draws the panel, cursor, scroll markers,
 * items, fade and overlay in that order, so later layers cover earlier ones.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MyInput;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class MainMenu : Menu
    {
        /// <summary>
        /// Vertical gap between rows. Make uses it to place items, and every item moves by this
        /// step when the window scrolls.
        /// </summary>
        private int height = 52;
        /// <summary>
        /// Number of rows visible at once. With the trial PURCHASE item there are six rows, so two
        /// start hidden.
        /// </summary>
        protected static int maxShown = 4;
        /// <summary>
        /// Chosen mode: 0 is none, 1 is single player and 2 is versus. A nonzero value makes timer
        /// count up toward the screen switch in Update.
        /// </summary>
        private int started = 0;
        /// <summary>
        /// While this is set, timer counts down instead and base input is ignored. Render uses the
        /// same timer for the fade alpha.
        /// </summary>
        public bool transOn = false;
        public float timer = 0;
        /// <summary>
        /// Value of Game1.isTrial when the list was last built. Update compares against it to spot
        /// the end of trial mode.
        /// </summary>
        private bool trialMenu;
        /// <summary>
        /// Index of the top visible row. Items from here to maxShown rows further on are visible.
        /// </summary>
        protected int firstVisible = 0;
        /// <summary>
        /// When set, Render covers the screen with zalnorelTex and Update does nothing but wait for
        /// B.
        /// </summary>
        private bool zalnorelGames = false;
        private Texture2D zalnorelTex;

        public MainMenu()
            :base(1)
        {            
            zalnorelTex = Game1.Instance.Content.Load<Texture2D>("gfx/ui_zalnorelGames");
            Make();            
        }

        void Make()
        {
            // Music starts only when Game1.music is null, so a rebuild from Update does not
            // restart a track that is already set.
            if (Game1.music == null)
                Sound.PlayMusic(Sounds.MenuMusic);

            // The background is added only to an empty scene, so repeated builds do not stack
            // copies.
            if (Game1.Scene.Count == 0)
            {
                Game1.Scene.addChild(new MenuBG());
            }
            // Make can run again from Update, so the selection and the trial snapshot are reset
            // here, and Clear drops the old items before the new ones are added.
            selectedIndex = 0;
            trialMenu = Game1.isTrial;

            Clear();
            int start_X = 450, start_Y = 410;
            menuWrapping = true;
            font = Game1.pixelFontBig;
            menuWrapping = false;

            font = Game1.Instance.Content.Load<SpriteFont>("fonts/pixel_48");

            MenuItem tempItem;

            // Each Y uses Count before the add, so rows fall at 410, 462, 514 and so on. Without
            // trial mode, OPTIONS takes the 566 slot that PURCHASE would have used.
            tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "SINGLE PLAYER", delegate { selectionMade = true; started = 1; }, this, FontAlignment.Left);
            addChild(tempItem);

            tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "VERSUS", delegate { selectionMade = true; started = 2; }, this, FontAlignment.Left);
            addChild(tempItem);

            // This only sets the overlay flag. Update then stops all other handling until B is
            // pressed.
            tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "ZALNOREL GAMES", delegate { this.zalnorelGames = true; }, this, FontAlignment.Left);
            addChild(tempItem);

            if (Game1.isTrial)
            {
                tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "PURCHASE", delegate { BuyMenu(playerNum); }, this, FontAlignment.Left);
                addChild(tempItem);
            }
            tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "OPTIONS", delegate { Game1.Menus.Clear(); Game1.Menus.addChild(new OptionsMenu()); }, this, FontAlignment.Left);
            addChild(tempItem);
            
            tempItem = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "EXIT", delegate { Sound.Shutdown(); Game1.Instance.Exit(); }, this, FontAlignment.Left);
            addChild(tempItem);

            // Hides the rows beyond the first maxShown. With six items, indexes 4 and 5 start
            // hidden.
            for (int x = maxShown; x < Count; x++)
            {
                this[x].visible = false;
            }

            back_Func = delegate { Game1.Menus.replaceChildren(new StartMenu()); };            
        }

        public static void BuyMenu(int p)
        {
            Game1.buyMenu = new BuyMenu(p);            
        }

        public override void Update(GameTime gameTime)
        {            
            // The overlay swallows input: returning here skips the fade timer, base.Update and
            // scrolling until B clears it.
            if (zalnorelGames)
            {
                if (Game1.Player.NewPress(Input.B))
                    zalnorelGames = false;
                return;
            }

            // Rebuilds only when trial mode has ended, which drops PURCHASE. Make refreshes
            // trialMenu, so this happens once.
            if (Game1.isTrial != trialMenu)
                if (!Game1.isTrial)
                    Make();

            // During transOn the timer runs down, and the flag clears on the first frame it is
            // already negative. Otherwise the timer counts up, but only after a mode was chosen.
            if (transOn)
            {
                if (timer < 0)
                {
                    transOn = false;
                }
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
                if (started != 0)
                    timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Selection input is held off while transOn runs.
            if (transOn == false)
                base.Update(gameTime);            

            if (Game1.Player.Input.buttons[Input.DOWN] || Game1.Player.Input.buttons[Input.UP])
            {                
                if (Game1.Player.Input.buttons[Input.DOWN])
                {
                    // Scrolls down when the selection, as it stands after base.Update, sits
                    // maxShown or more rows below the top. Example: six rows, firstVisible 0,
                    // selection moves to 4: 4 - 0 >= 4, so firstVisible becomes 1, every item
                    // rises 52 px and rows 1 to 4 show.
                    if (selectedIndex >= maxShown && selectedIndex - firstVisible >= maxShown)
                    {
                        firstVisible++;                        
                        for (int x = 0; x < Count; x++)
                        {
                            MovieClip clip = this[x];
                            clip.y -= height;
                            if (x >= firstVisible && (x - firstVisible) < maxShown)
                                clip.visible = true;
                            else
                                clip.visible = false;
                        }
                    }
                }
                else
                {
                    // Scrolls back up once the selection moves above the top visible row,
                    // reversing the downward shift.
                    if (selectedIndex < firstVisible)
                    {
                        firstVisible--;
                        for (int x = 0; x < Count; x++)
                        {
                            MovieClip clip = this[x];
                            clip.y += height;
                            if (x >= firstVisible && (x - firstVisible) < maxShown)
                                clip.visible = true;
                            else
                                clip.visible = false;
                        }                        
                    }
                }
            }

            // Render reaches full black at 0.5 s, so the switch at 0.65 s happens behind a dark
            // screen.
            if (timer > .65f)
                switch (started)
                {
                    default:
                        break;
                    case 1:
                        Game1.Menus.Clear();
                        Game1.Menus.addChild(new CharacterMenu());
                        break;
                    case 2:
                        VSCharacterMenu.AddVSMenu();
                        break;
                }
        }

        public override void Render(Vector2 offs)
        {
            Color ARROWCOLOR = new Color(new Vector4(0.65f, 0.75f, 1, 1) * .6f);
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 385, 688, 260));

            MovieClip.SpriteBatch.Draw(UI_MainBG, Vector2.Zero, Color.White);
            MovieClip.SpriteBatch.Draw(UI_Icon, new Vector2(395, SelectedItem.y + 17), new Rectangle(0, 34 + 52, 34, 34), Color.White);
            // One marker shows above the panel while rows are hidden above. The other shows below
            // while firstVisible is less than Count - maxShown, meaning rows remain below.
            if (firstVisible > 0)
                MovieClip.MyDrawString(Game1.pixelFontBig, '\x81'.ToString(), new Vector2(640, 380), FontAlignment.CenterWidth, ARROWCOLOR);
            if (firstVisible < Count - maxShown)
                MovieClip.MyDrawString(Game1.pixelFontBig, '\x80'.ToString(), new Vector2(640, 610), FontAlignment.CenterWidth, ARROWCOLOR);
            base.Render(offs);

            if (started > 0 || transOn)
            {
                // Alpha goes from 0 to 1 over half a second; for example, a timer of 0.25 gives
                // 0.5.
                float alpha = MathHelper.Clamp(timer / .5f, 0, 1);
                MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, alpha));
            }
            
            // The overlay is drawn last, so it covers the list and any fade.
            if (zalnorelGames)
            {
                MovieClip.SpriteBatch.Draw(zalnorelTex, Vector2.Zero, Color.White);
                MovieClip.MyDrawString(Game1.pixelFontSml, '\x8b' + " BACK", new Vector2(1000, 575), FontAlignment.CenterWidth, Color.White);
            }
        }
    }
}
