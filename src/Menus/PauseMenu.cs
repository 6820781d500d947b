/*
 * Pauses the music and shows the pause menu, with items for the move list, resume, control config,
 * hints and quit. Move list and control config replace this menu with their own, and those menus
 * build a new PauseMenu when backed out of. Hints is not a separate menu: it sets showHints, which
 * switches Render to a text page and makes back_Func close that page instead of the menu. Both the
 * resume item and a plain back resume the music before clearing the menus.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class PauseMenu : Menu
    {
        /// <summary>
        /// True while the hints page is up; only back_Func clears it.
        /// </summary>
        private bool showHints = false;
        public PauseMenu(int plyr)
            : base(plyr)
        {
            int SPACE = 640;
            int INIT_Y = 260;
            const int offset = 48;

            // Each new PauseMenu pauses here, including the ones rebuilt when leaving the move
            // list or config.
            AvatarFighter.Sound.PauseMusic();

            MenuItem mi;

            mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "MOVE LIST", () =>
            {
                Game1.Menus.replaceChildren(new MoveListMenu(this, playerNum));
            }, this);
            addChild(mi);
            mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "RESUME FIGHTING", () =>
            {
                AvatarFighter.Sound.ResumeMusic();
                Game1.Menus.Clear();
            }, this);
            addChild(mi);
            mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "CONTROL CONFIG", () =>
            {
                Game1.Menus.replaceChildren(new ConfigMenu(this, playerNum));
            }, this);
            addChild(mi);
            mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "HINTS", () =>
            {
                // selectionMade is set together with showHints, and back_Func clears both
                // together.
                selectionMade = true;
                showHints = true;
            }, this);
            addChild(mi);
            mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "QUIT TO MENU", () =>
            {
                // Music is stopped at once rather than resumed, the menus are emptied, and the
                // fight engine is told to move to its Quit state.
                AvatarFighter.Sound.StopMusic( AudioStopOptions.Immediate );
                Game1.Menus.Clear();
                MyFightEngine.FightEngine.Instance.ChangeState(MyFightEngine.FightEngine.FightState.Quit);
            }, this);
            addChild(mi);
            
            this.back_Func = () =>
            {
                // The first back closes the hints page and keeps the pause menu open; only a later
                // back resumes music and clears the menus.
                if (showHints)
                {
                    selectionMade = false;
                    showHints = false;
                    return;
                }
                AvatarFighter.Sound.ResumeMusic();
                Game1.Menus.Clear();
            };
            
            return;
        }

        public override void Render(Vector2 offs)
        {
            // The hints page returns early without calling base.Render, so the menu items are not
            // drawn under it.
            if (showHints)
            {
                MovieClip.DrawRoundedRectangle(new Rectangle(240, 120, 800, 530));
                MovieClip.MyDrawString(Game1.pixelFontSml, "Hold BACK (away from opponent) to block", new Vector2(640, 140),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "or DOWNBACK to block low attacks.", new Vector2(640, 180),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "Any light attack can combo into", new Vector2(640, 230),
                    FontAlignment.CenterWidth, Color.LightGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "any heavy attack.", new Vector2(640, 270),
                    FontAlignment.CenterWidth, Color.LightGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "Certain light/heavy attacks can ", new Vector2(640, 320),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "combo into special moves.", new Vector2(640, 360),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "Fighters can perform a dash by double", new Vector2(640, 410),
                    FontAlignment.CenterWidth, Color.LightGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "tapping back/forward.", new Vector2(640, 450),
                    FontAlignment.CenterWidth, Color.LightGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "Escape throws by pressing LP+LK", new Vector2(640, 500),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, "when a throw lands.", new Vector2(640, 540),
                    FontAlignment.CenterWidth, Color.DarkGray);
                MovieClip.MyDrawString(Game1.pixelFontSml, '\x008B' + " BACK", new Vector2(640, 600),
                    FontAlignment.CenterWidth, Color.White);
                return;

            }
            // The panel is drawn before the dimming overlay, so the overlay darkens it too; the
            // items drawn by base.Render come last, on top.
            MovieClip.DrawRoundedRectangle(new Rectangle(320, 240, 640, 310));
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.4f));
            MovieClip.MyDrawString(Game1.pixelFontSml, '\x0088' + " SELECT " + '\x008B' + " BACK", new Vector2(640, 500), FontAlignment.CenterWidth, Color.White);
            base.Render(offs);
        }
    }
}
