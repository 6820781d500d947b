/*
 * Draws the fight HUD: two health bars with red trails that drain toward current health, round-win
 * icons for each player, and cooldown dials for each player's ultimate. Update takes both players'
 * health and hurt flags each frame, moving the trailing values and the win-flash timer. Render and
 * RenderUltMeters draw from those fields. Win counts come from FightEngine.Instance and cooldowns
 * from the avatar list. AddWin starts a short flash on the newest win icon, and Update's timer
 * drives it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using AvatarFighter;

namespace MyFightEngine
{
    public class Lifebars
    {
        /// <summary>
        /// Static, so each constructor call reassigns it and all instances share it.
        /// </summary>
        static Texture2D texture;
        Texture2D circleTex;
        Texture2D ultIcons;
        /// <summary>
        /// Trailing health shown in red behind current health; starting at 100 means a full bar
        /// shows no red.
        /// </summary>
        float p1prevHealth = 100;
        float p2prevHealth = 100;
        float p1Health = 100;
        float p2Health = 100;

        /// <summary>
        /// Player number (1 or 2) whose newest win icon is flashing; 0 means none.
        /// </summary>
        int latestWin = 0;
        /// <summary>
        /// Seconds since AddWin; drives the flash frames and ends the flash after 0.25 s.
        /// </summary>
        float timer = 0;

        public Lifebars()
        {
            texture = Game1.Instance.Content.Load<Texture2D>("gfx/lifebar");
            circleTex = Game1.Instance.Content.Load<Texture2D>("gfx/circle");
            ultIcons = Game1.Instance.Content.Load<Texture2D>("gfx/ultIcons");
        }

        public void AddWin(int player)
        {
            latestWin = player;
            timer = 0;
        }

        public void Update(GameTime gameTime, float p1h, float p2h, bool p1hurt, bool p2hurt)
        {
            // The timer only advances during a flash; once latestWin is cleared it stays above
            // 0.25 until AddWin resets it.
            if (latestWin != 0)
                timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (timer > 0.25f)
                latestWin = 0;

            p1Health = p1h;
            p2Health = p2h;

            // While the player is hurt the trail is frozen, so it shows a whole combo's damage.
            // After that it drains 0.5 points per Update until it reaches current health, then
            // snaps to it. Health 80 with trail 100 takes 40 updates, and a heal snaps the trail
            // up at once.
            if (!p1hurt)
            {
                if (p1Health < p1prevHealth)
                    p1prevHealth -= 0.5f;
                else
                    p1prevHealth = p1Health;
            }

            if (!p2hurt)
            {
                if (p2Health < p2prevHealth && !p2hurt)
                    p2prevHealth -= 0.5f;
                else
                    p2prevHealth = p2Health;
            }

        }

        public void RenderUltMeters(List<Avatar> avatars)
        {
            float scale = 0.9f;

            SpriteBatch sb = Game1.Instance.SpriteBatch;
            for (int i = 0; i < 2; i++)
            {
                int x = (i == 0 ? 150 : 1130);
                int y = 630;
                // A cooldown of zero or less means ready: the icon is taken from the first column
                // of ultIcons.
                if (avatars[i].ultCooldown <= 0)
                {
                    //draw the ult
                    sb.Draw(texture, new Vector2(x, y), new Rectangle(0, 124, 102, 102), Color.White, 0, new Vector2(51, 51), scale, SpriteEffects.None, 0.1f);
                    //instability
                    sb.Draw(circleTex, new Vector2(x, y), new Rectangle(0, 500, 100, 100), new Color(.3f, .3f, .3f, .3f), 0, new Vector2(50, 50), scale * 0.91f, SpriteEffects.None, 0.1f);
                    //draw the meter
                    sb.Draw(ultIcons, new Vector2(x, y), new Rectangle(0, (int)avatars[i].ultimateType * 100, 100, 100), Color.White, 0, new Vector2(50, 50), scale, SpriteEffects.None, 0.1f);
                }
                else
                {
                    //draw the ult
                    sb.Draw(texture, new Vector2(x, y), new Rectangle(0, 124, 102, 102), Color.White, 0, new Vector2(51, 51), scale, SpriteEffects.None, 0.1f);

                    // Fraction of the cooldown already elapsed, 0 to 1, measured against the full
                    // cooldown of this avatar's ultimate type.
                    float perc = 1 - avatars[i].ultCooldown / SpecialMove.ultimates[(int)avatars[i].ultimateType].ultCooldown;

                    // The dial has 30 frames, six per row at 100 px: 3 s left of 10 gives perc
                    // 0.7, frame 21, source (300, 300).
                    int dialFrame = (int)(perc * 30);
                    int ox = (dialFrame % 6) * 100;
                    int oy = (dialFrame / 6) * 100;

                    sb.Draw(ultIcons, new Vector2(x, y), new Rectangle(100, (int)avatars[i].ultimateType * 100, 100, 100), Color.White, 0, new Vector2(50, 50), scale, SpriteEffects.None, 0.1f);
                    sb.Draw(circleTex, new Vector2(x, y), new Rectangle(ox, oy, 100, 100), new Color(.3f, .3f, .3f, .3f), 0, new Vector2(50, 50), scale * 0.91f, SpriteEffects.None, 0.1f);
                    // Adds one second before the "##" format rounds to a whole number, so 2.4 s
                    // left shows "3s".
                    MovieClips.MovieClip.MyDrawString(Game1.pixelFontSml, (avatars[i].ultCooldown + 1f).ToString("##") + "s", new Vector2(x, y), MovieClips.FontAlignment.Center, Color.White);
                }

            }
        }



        /// <summary>
        /// Health is 4 px per point, sliced from the strip's right end at source x 406, so health
        /// 75 gives width 300 and source x 106. Player 1's bar ends at x 580 and shortens toward
        /// the centre. Player 2's is the same slice flipped, starting at x 700. Each red trail is
        /// drawn first, so current health covers all but the lost part.
        /// </summary>
        public void Render()
        {
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(174, 70), new Rectangle(0, 0, 412, 49), Color.White);
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(694, 70), new Rectangle(0, 0, 412, 49), Color.White);

            //p1 health - former health red part
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(580 - p1prevHealth*4, 77), new Rectangle(406 - (int)(p1prevHealth * 4), 50, (int)p1prevHealth * 4, 35), new Color(255, 0, 0, 192), 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.1f);

            //p1 health - latest health part
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(580 - p1Health * 4, 77), new Rectangle(406 - (int)(p1Health * 4), 50, (int)(p1Health * 4), 35), Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.None, 0.1f);

            //p2 health - former health red part
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(700, 77), new Rectangle(406 - (int)(p2prevHealth * 4), 50, (int)p2prevHealth * 4, 35), new Color(255, 0, 0, 192), 0, Vector2.Zero, Vector2.One, SpriteEffects.FlipHorizontally, 0.1f);
            //p2 health - latest health part
            Game1.Instance.SpriteBatch.Draw(texture, new Vector2(700, 77), new Rectangle(406 - (int)(p2Health * 4), 50, (int)(p2Health * 4), 35), Color.White, 0, Vector2.Zero, Vector2.One, SpriteEffects.FlipHorizontally, 0.1f);

            //player 1 wins counter
            for (int i = 0; i < FightEngine.Instance.p1wins; i++)
            {
                Game1.Instance.SpriteBatch.Draw(texture, new Vector2(200 + i*36, 140), new Rectangle(0, 86, 34, 34), Color.White, 0, new Vector2(34, 34) / 2, Vector2.One, SpriteEffects.None, 0.1f);

                // Only the newest icon of the player who just won flashes, overlaid with frame
                // timer/0.05, so the 0.25 s flash runs frames 0 to 5.
                if (latestWin == 1 && i == FightEngine.Instance.p1wins - 1)
                {
                    int frame = (int)((timer) / 0.05f);
                    Game1.Instance.SpriteBatch.Draw(texture, new Vector2(200 + i*36, 140), new Rectangle(34 * frame + 1, 86, 34, 34), Color.White, 0, new Vector2(34, 34) / 2, Vector2.One, SpriteEffects.None, 0.1f);
                }

            }

            //player 2 wins counter
            for (int i = 0; i < FightEngine.Instance.p2wins; i++)
            {
                // Player 2's icons step leftward from x 1080.
                Game1.Instance.SpriteBatch.Draw(texture, new Vector2(1080 - i*36, 140), new Rectangle(0, 86, 34, 34), Color.White, 0, new Vector2(34, 34) / 2, Vector2.One, SpriteEffects.None, 0.1f);

                if (latestWin == 2 && i == FightEngine.Instance.p2wins - 1)
                {
                    int frame = (int)((timer) / 0.05f);
                    Game1.Instance.SpriteBatch.Draw(texture, new Vector2(1080 - i*36, 140), new Rectangle(34 * frame + 1, 86, 34, 34), Color.White, 0, new Vector2(34, 34) / 2, Vector2.One, SpriteEffects.None, 0.1f);
                }
            }

        }
    }
}
