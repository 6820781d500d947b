/*
 * Lets one player change the two special moves, the ultimate and the move style stored on their
 * Player, shown as a panel over the menus that were open before. The constructor empties
 * Game1.Menus but keeps those menus in prevMenu. Render can then still draw them underneath, and
 * the back action can restore them. Update reads LEFT and RIGHT once the repeat delay has run out
 * and steps the selected field through MenuDecrement or MenuIncrement. It then clamps the indices
 * so that Render's lookups into the move tables stay in range.
 */
using System.Collections.Generic;
using MovieClips;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using AvatarFighter;
using MyFightEngine;
using MyInput;

namespace Menus
{
    public class CustomizeMenu : Menu
    {
        /// <summary>
        /// Rows whose values are stepped with left and right; their own actions do nothing, so the
        /// choice lives only in Player's fields.
        /// </summary>
        private MenuItem m_specialA;
        private MenuItem m_specialB;
        private MenuItem m_ultimate;
        private MenuItem m_moves;
        private List<MovieClip> prevMenu;
        /// <summary>
        /// Left edges of the row column for player 1 (lft) and for any other player (rgt); Render
        /// uses the same pair for the panel.
        /// </summary>
        private int lft = 140;
        private int rgt = 680;

        public CustomizeMenu(List<MovieClip> pMenu, int player)
            : base(player)
        {
            int off = playerNum == 1 ? lft : rgt;
            int offy = 210;
            int offincr = 80;
            prevMenu = pMenu;

            // The menus already open are dropped from Game1.Menus; this menu is not added here, so
            // whoever builds it has to add it.
            Game1.Menus.Clear();
            menuWrapping = false;

            // Each row's y comes from Count read before that row is added. With offy 210 and a
            // step of 80, the rows sit at 210, 290, 370 and 450 when the menu starts with no
            // items.
            m_specialA = new MenuItem(new Vector2(off, Count * offincr + offy), "SPEC A:", delegate { return; }, this, FontAlignment.Left);
            addChild(m_specialA);

            m_specialB = new MenuItem(new Vector2(off, Count * offincr + offy), "SPEC B:", delegate { return; }, this, FontAlignment.Left);
            addChild(m_specialB);

            m_ultimate = new MenuItem(new Vector2(off, Count * offincr + offy), "ULT:", delegate { return; }, this, FontAlignment.Left);
            addChild(m_ultimate);

            m_moves = new MenuItem(new Vector2(off, Count * offincr + offy), "STYLE:", delegate { return; }, this, FontAlignment.Left);
            addChild(m_moves);

            // Back rebuilds Game1.Menus from prevMenu in its original order, which leaves this
            // menu out.
            back_Func = delegate
            {
                Game1.Menus.Clear();
                foreach (Menu m in prevMenu)
                {
                    Game1.Menus.addChild(m);
                }
            };
        }

        /// <summary>
        /// Each field stops at its last valid index rather than wrapping; style stops at Kelly.
        /// </summary>
        public void MenuIncrement()
        {
            // Only the selected row changes. Each check stops one short of the table length, so an
            // ultimates table of 4 entries caps at index 3.
            if (SelectedItem == m_ultimate && Player.ultimate < SpecialMove.ultimates.Length - 1)
            {
                Player.ultimate++;
            }
            if (SelectedItem == m_specialA && Player.specialA < SpecialMove.moves.Length - 1)
            {
                Player.specialA++;
            }
            if (SelectedItem == m_specialB && Player.specialB < SpecialMove.moves.Length - 1)
            {
                Player.specialB++;
            }
            if (SelectedItem == m_moves && Player.moveSet < CharacterType.Kelly)
            {
                Player.moveSet++;
            }
            // Hands the current repeatDelay to currDelay and then lowers repeatDelay by one. Each
            // step therefore both starts a wait and shortens the next one.
            currDelay = repeatDelay--;
        }

        /// <summary>
        /// Mirror of MenuIncrement that stops each field at 0; it shares the same delay update.
        /// </summary>
        public void MenuDecrement()
        {
            if (SelectedItem == m_ultimate && Player.ultimate > 0)
            {
                Player.ultimate--;
            }
            if (SelectedItem == m_specialA && Player.specialA > 0)
            {
                Player.specialA--;
            }
            if (SelectedItem == m_specialB && Player.specialB > 0)
            {
                Player.specialB--;
            }
            if (SelectedItem == m_moves && Player.moveSet > 0)
            {
                Player.moveSet--;
            }
            currDelay = repeatDelay--;
        }

        public override void Update(GameTime gameTime)
        {
            // Input is read only once currDelay has reached zero. LEFT is checked before RIGHT
            // inside the same block, so holding both steps a value down and then back up in one
            // frame.
            if (currDelay <= 0)
            {
                if (Player.Input.buttons[Input.LEFT])
                {
                    MenuDecrement();
                }
                if (Player.Input.buttons[Input.RIGHT])
                {
                    MenuIncrement();
                }
            }

            // These clamps pull indices back into the move tables even when they were set
            // elsewhere. For example, specialA 9 with 8 moves becomes 7.
            if (Player.specialA >= SpecialMove.moves.Length || Player.specialA < 0)
            {
                Player.specialA = (int)MathHelper.Clamp(Player.specialA, 0, SpecialMove.moves.Length - 1);
            }
            if (Player.specialB >= SpecialMove.moves.Length || Player.specialB < 0)
            {
                Player.specialB = (int)MathHelper.Clamp(Player.specialB, 0, SpecialMove.moves.Length - 1);
            }
            // The range check treats Custom (6) as out of range, but Clamp's upper bound is 6, so a
            // value of 6 stays 6, above the cap of Kelly (5) used by MenuIncrement.
            if (Player.moveSet >= CharacterType.Custom || Player.moveSet < 0)
            {
                Player.moveSet = (CharacterType)MathHelper.Clamp((int)Player.moveSet, 0, 6);
            }

            base.Update(gameTime);
        }

        public override void Render(Vector2 offs)
        {
            // The panel starts 30 px left of the row column: x 110 for player 1 or 650 otherwise,
            // 520 by 440 px from y 180.
            Rectangle bg = playerNum == 1 ? new Rectangle(lft - 30, 180, 520, 440) : new Rectangle(rgt - 30, 180, 520, 440);
            int off = playerNum == 1 ? lft : rgt;

            // Earlier menus are drawn first. A 25% black fill over the 1280 by 720 screen then
            // dims them before the panel is drawn.
            foreach (Menu m in prevMenu)
            {
                m.Render(offs);
            }

            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.25f));
            DrawRoundedRectangle(bg, 0.75f);

            MovieClip.MyDrawString(Game1.pixelFontSml, '\u008C' + " CHANGE " + '\u008B' + " BACK", new Vector2(off + 40, 545), FontAlignment.Left, Color.White);
            // Values sit 170 px right of each label, with the move's input string 40 px below. The
            // selected row is lit white and yellow, the others grey.
            int offX = 170;
            MovieClip.MyDrawString(font, SpecialMove.moves[Player.specialA].name, m_specialA.Position + new Vector2(offX, 0), FontAlignment.Left, m_specialA == SelectedItem ? Color.White : Color.Gray);
            MovieClip.MyDrawString(font, SpecialMove.moves[Player.specialB].name, m_specialB.Position + new Vector2(offX, 0), FontAlignment.Left, m_specialB == SelectedItem ? Color.White : Color.Gray);
            MovieClip.MyDrawString(font, SpecialMove.ultimates[Player.ultimate].name, m_ultimate.Position + new Vector2(offX, 0), FontAlignment.Left, m_ultimate == SelectedItem ? Color.White : Color.Gray);

            MovieClip.MyDrawString(font, SpecialMove.moves[Player.specialA].InputString(), m_specialA.Position + new Vector2(offX, 40), FontAlignment.Left, m_specialA == SelectedItem ? Color.Yellow : Color.Gray);
            MovieClip.MyDrawString(font, SpecialMove.moves[Player.specialB].InputString(), m_specialB.Position + new Vector2(offX, 40), FontAlignment.Left, m_specialB == SelectedItem ? Color.Yellow : Color.Gray);
            MovieClip.MyDrawString(font, SpecialMove.ultimates[Player.ultimate].InputString(), m_ultimate.Position + new Vector2(offX, 40), FontAlignment.Left, m_ultimate == SelectedItem ? Color.Yellow : Color.Gray);
            // The style row shows only a name, with no input line under it.
            MovieClip.MyDrawString(font, FightEngine.CharacterName(Player.moveSet, null), m_moves.Position + new Vector2(offX, 0), FontAlignment.Left, m_moves == SelectedItem ? Color.White : Color.Gray);

            base.Render(offs);
        }

    }
}
