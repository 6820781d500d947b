/*
 * Waits on the start screen for a second controller to press A or Start, then makes that pad
 * Player 2 and replaces itself with the versus character select.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MovieClips;
using MyFightEngine;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
namespace Menus
{
    public class P2JoinMenu : Menu
    {
        Texture2D bg;
        public P2JoinMenu()
            : base()
        {
            bg = Game1.Instance.Content.Load<Texture2D>("gfx/ui_startMenu");
            font = Game1.pixelFontSml;
            x = 960;
            y = 400;
            text1 = "";
            Add(new MenuItem(new Vector2(1030, 360), "Press START", null, this, FontAlignment.Center));
        }
        public override void Update(GameTime gameTime)
        {
            // Every pad except Player 1's is polled directly, so Player 1 cannot join as Player 2.
            for (int i = 0; i < 4; ++i)
            {
                if (i != (int)Game1.Player.Input.playerIndex)
                {
                    GamePadState gs = GamePad.GetState((PlayerIndex)i);
                    if (gs.Buttons.A == ButtonState.Pressed || GamePad.GetState((PlayerIndex)i).Buttons.Start == ButtonState.Pressed)
                    {
                        // A press made while the Guide overlay is open is ignored for this whole
                        // frame.
                        if (Guide.IsVisible) return;
                        if (i != (int)Game1.Player.Input.playerIndex)
                        {
                            // A signed-in gamer on that pad becomes Player 2 with a profile;
                            // otherwise the player is built from the pad index alone.
                            if (Gamer.SignedInGamers[(PlayerIndex)i] != null)
                                Game1.Player2 = new AvatarFighter.Player(Gamer.SignedInGamers[(PlayerIndex)i]);
                            else
                                Game1.Player2 = new AvatarFighter.Player((PlayerIndex)i);
                            Game1.Player2.playerNum =  playerNum = 2;
                            Game1.Menus.removeChild(this);
                            // This menu removes itself before the versus menu is added, and
                            // returning right away skips the base update.
                            Game1.Menus.addChild(new VSCharacterMenu(2));
                            return;
                        }
                    }
                }
            }
            base.Update(gameTime);
        }
        public override void Render(Vector2 offs)
        {
            base.Render(offs);
        }
    }
}
