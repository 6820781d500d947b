/*
 * Lets one player rebind the four attack buttons and toggle auto blocking during a pause. Choosing
 * an attack row only records in reassign which attack is waiting for a button. Update then waits
 * for a fresh press, writes it into the matching Player field and clears reassign. Render shows
 * the current binding beside each row, and backing out builds a new pause menu.
 */
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class ConfigMenu : Menu
    {
        MenuItem m_lp, m_lk, m_hp, m_hk, m_auto;

        public ConfigMenu(MovieClip pMenu, int p)
            : base(p)
        {
            menuWrapping = false;
            // Label column x is 200 for player 1 and 720 for any other player, matching the panel
            // x of 160 or 670 that Render draws.
            int SPACE = playerNum == 1 ? 200 : 720;
            int INIT_Y = 190;
            const int offset = 58;

            // Row y is Count * 58 + 190, so the Count when each item is built picks its row: Count
            // 0 gives 190, Count 1 gives 248.
            m_lp = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "LIGHT PUNCH:", () =>
            {
                reassign = Button.LP;
            }, this, FontAlignment.Left);
            addChild(m_lp);
            m_hp = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "HEAVY PUNCH:", () =>
            {
                reassign = Button.HP;
            }, this, FontAlignment.Left);
            addChild(m_hp);
            m_lk = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "LIGHT KICK:", () =>
            {
                reassign = Button.LK;
            }, this, FontAlignment.Left);
            addChild(m_lk);
            m_hk = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "HEAVY KICK:", () =>
            {
                reassign = Button.HK;
            }, this, FontAlignment.Left);
            addChild(m_hk);
            m_auto = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "AUTO BLOCKING:", () =>
            {
                // Toggles at once with no capture step; Render shows the result as ON or OFF.
                Player.autoBlock = !Player.autoBlock;
            }, this, FontAlignment.Left);
            addChild(m_auto);

            back_Func = () => Game1.Menus.replaceChildren(new PauseMenu(playerNum));
        }

        enum Button
        {
            None, LP, HP, LK, HK
        }
        /// <summary>
        /// None means normal menu navigation; any other value means the next accepted press is
        /// bound to that attack.
        /// </summary>
        Button reassign = Button.None;
        public override void Update(GameTime gameTime)
        {
            if (reassign != Button.None)
            {
                // Only a nonzero button that NewPress accepts gets bound; until then reassign
                // stays set and every Update returns early.
                int button = Player.Input.AnyButton;
                if (button != 0 && Player.NewPress(button))
                {
                    switch(reassign)
                    {
                        case Button.LP: Player.LP = button; break;
                        case Button.HP: Player.HP = button; break;
                        case Button.LK: Player.LK = button; break;
                        case Button.HK: Player.HK = button; break;
                    }
                    reassign = Button.None;
                }
                // Returning here skips base.Update, so menu navigation is frozen while a binding
                // is pending.
                return;
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Maps a stored button code to its label, e.g. 4 gives "A" and 11 gives "RB"; any other
        /// code draws as an empty label.
        /// </summary>
        private string Int2Button(int b)
        {
            switch (b)
            {
                case 4: return "A";
                case 5: return "B";
                case 6: return "X";
                case 7: return "Y";
                case 8: return "LT";
                case 9: return "RT";
                case 10: return "LB";
                case 11: return "RB";
            }
            return "";
        }
        public override void Render(Vector2 offs)
        {
            int SPACE = playerNum == 1 ? 200 : 720;
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.4f));
            MovieClip.DrawRoundedRectangle(new Rectangle((playerNum == 1 ? 160 : 670), 160, 450, 420));
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.25f));
            // The prompt switches to the assign instruction while a binding is pending.
            if(reassign == Button.None)
                MovieClip.MyDrawString(Game1.pixelFontSml, '\x0088' + " CHANGE " + '\x008B' + " BACK", new Vector2(SPACE + 190, 500), FontAlignment.Center, Color.White);
            else
                MovieClip.MyDrawString(Game1.pixelFontSml, "PRESS BUTTON TO ASSIGN", new Vector2(SPACE + 190, 500), FontAlignment.Center, Color.White);
            // Each binding is drawn 280 px right of its row's item, and auto blocking 300 px
            // right, so the values sit after the row text.
            MovieClip.MyDrawString(font, Int2Button(Player.LP), m_lp.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, Int2Button(Player.HP), m_hp.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, Int2Button(Player.LK), m_lk.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, Int2Button(Player.HK), m_hk.Position + new Vector2(280, 0), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, (Player.autoBlock ? "ON" : "OFF"), m_auto.Position + new Vector2(300, 0), FontAlignment.Left, Color.White);

            base.Render(offs);
        }
    }
}
