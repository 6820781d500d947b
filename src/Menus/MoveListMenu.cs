/*
 * Shows both fighters' special and ultimate moves with their inputs, plus the fixed throw and
 * mid-hit inputs, over the paused fight. The constructor reads each present player's avatar once
 * and fills the parallel six-slot arrays names and movestr. Render lays those out in one panel per
 * player. The single Back item and the back action both return to a new pause menu.
 */
using System;
using Microsoft.Xna.Framework;
using MovieClips;
using AvatarFighter;

namespace Menus
{
    public class MoveListMenu : Menu
    {
        public MoveListMenu(MovieClip pMenu, int p)
            : base(p)
        {
            int SPACE = 640;
            int INIT_Y = 500;
            const int offset = 58;

            back_Func = () => Game1.Menus.replaceChildren(new PauseMenu(playerNum));
            // This is the only selectable item; while Count is 0 it sits at (640, 500), centred by
            // width.
            MenuItem mi = new MenuItem(new Vector2(SPACE, (Count * offset) + INIT_Y), "Back", () =>
            {
                Game1.Menus.replaceChildren(new PauseMenu(playerNum));
            }, this, FontAlignment.CenterWidth);

            // Slot c * 3 + i holds player c's move i, so slots 0 to 2 belong to player 1 and 3 to
            // 5 to player 2. A missing player leaves its slots null.
            movestr = new string[6];
            names = new string[6];
            for (int c = 0; c < 2; c++)
            {
                MyFightEngine.Avatar av = null;
                if (c == 0 && Game1.Player != null)
                    av = Game1.Player.myAvatar;
                if (c == 1 && Game1.Player2 != null)
                    av = Game1.Player2.myAvatar;
                if (av != null)
                    for (int i = 0; i < 3; ++i)
                    {
                        MyFightEngine.SpecialMove m;
                        switch (i)
                        {
                            case 0:
                            case 1:
                                // Moves 0 and 1 come from the avatar's two specials and move 2
                                // from its ultimate; for example player 2's ultimate lands in slot
                                // 5.
                                m = MyFightEngine.SpecialMove.moves[(int)av.specials[i]];
                                break;
                            case 2:
                                m = MyFightEngine.SpecialMove.ultimates[(int)av.ultimateType];
                                break;
                            // Unreachable for i from 0 to 2, but it lets the compiler see m
                            // assigned on every path.
                            default:
                                throw new NotSupportedException();
                        }
                        names[c * 3 + i] = m.name;
                        movestr[c * 3 + i] = m.InputString();
                    }
            }
            addChild(mi);
        }

        private string[] names;
        private string[] movestr;

        public override void Render(Vector2 offs)
        {
            MovieClip.SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0f, 0f, 0f, 0.4f));
            for (int i = 0; i < 2; i++)
            {
                // Panels follow the fight engine's avatar slots, not the Game1.Player and Player2
                // the constructor read.
                Player plyr = MyFightEngine.FightEngine.Instance.avatars[i].player;
                if (plyr != null)
                {
                    MovieClip.DrawRoundedRectangle(new Rectangle((i == 0 ? 160 : 670), 140, 450, 420));
                    for (int j = 0; j < 5; j++)
                    {
                        int x = (i == 0 ? 200 : 720);
                        // Rows 3 and 4 are fixed text, so only rows 0 to 2 read the arrays, at
                        // index i * 3 + j.
                        if (j == 3)
                        {
                            MovieClip.MyDrawString(font, "Throw:", new Vector2(x, 150 + 80 * j), FontAlignment.Left, Color.White);
                            MovieClip.MyDrawString(font, "LP + LK", new Vector2(x + 50, 185 + (80 * j)), FontAlignment.Left, Color.Yellow);
                        }
                        else if (j == 4)
                        {
                            MovieClip.MyDrawString(font, "Mid-Hit:", new Vector2(x, 150 + 80 * j), FontAlignment.Left, Color.White);
                            MovieClip.MyDrawString(font, "HP + HK", new Vector2(x + 50, 185 + (80 * j)), FontAlignment.Left, Color.Yellow);
                        }
                        else if (names[i * 3 + j] != null)
                        {
                            // A name sits at y = 150 + 80j and its input 35 px lower and 50 px
                            // right; row 2 gives y values 310 and 345.
                            MovieClip.MyDrawString(font, names[i * 3 + j] + ":", new Vector2(x, 150 + 80 * j), FontAlignment.Left, Color.White);
                            MovieClip.MyDrawString(font, movestr[i * 3 + j], new Vector2(x + 50, 185 + (80 * j)), FontAlignment.Left, Color.Yellow);
                        }
                    }
                }
                MovieClip.MyDrawString(Game1.pixelFontSml, '\x008B' + " BACK", new Vector2((playerNum == 1 ? 370 : 880), 550), FontAlignment.CenterWidth, Color.White);
                MovieClip.MyDrawString(Game1.pixelFontSml, "*All moves listed while facing right", new Vector2(640, 580), FontAlignment.CenterWidth, Color.DarkGray);
            }
        }
    }
}
