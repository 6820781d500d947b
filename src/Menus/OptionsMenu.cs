/*
 * Shows the game settings as a column of labelled rows and changes the shared static settings they
 * stand for: AI difficulty, round count, music, sound effects and time limit. Left and right input
 * call MenuDecrement and MenuIncrement, which act on whichever row is selected and then set the
 * repeat wait. Choosing most rows also calls MenuIncrement. Choosing CREDITS switches Update and
 * Render into a scrolling view until it ends or B is held. Backing out builds a fresh MainMenu.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MyInput;
using MovieClips;
using MyFightEngine;
using AvatarFighter;

namespace Menus
{
    public class OptionsMenu : Menu
    {
        MenuItem m_rounds;
        MenuItem m_music;
        MenuItem m_sound;
        MenuItem m_time;
        MenuItem m_diff;
        /// <summary>
        /// While true, Update scrolls the credits instead of handling the menu, and Render draws
        /// only the credits strip.
        /// </summary>
        bool rollCredits = false;
        /// <summary>
        /// Top edge, in texture pixels, of the strip of the credits image being shown.
        /// </summary>
        Vector2 credPos;
        Texture2D creds;

        public OptionsMenu()
            :base(1)
        {
            // Rows are 40 px apart from Y 460: difficulty at 460, rounds 500, music 540, sound
            // 580, time 620 and credits 660.
            int start_X = 370, start_Y = 460;
            int height = 40;

            menuWrapping = false;
            creds = Game1.Instance.Content.Load<Texture2D>("gfx/credits");
            m_diff = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "DIFFICULTY:", delegate { MenuIncrement(); }, this, FontAlignment.Left);
            addChild(m_diff);
            // Choosing ROUNDS cycles between 2 and 3. Above 2 it drops back to 2; otherwise
            // MenuIncrement raises it, capped at 3.
            m_rounds = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "ROUNDS:", delegate { if (m_rounds == SelectedItem && FightEngine.NUM_ROUNDS > 2) { FightEngine.NUM_ROUNDS = 2; } else MenuIncrement(); }, this, FontAlignment.Left);
            addChild(m_rounds);
            m_music = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "MUSIC:", delegate { MenuIncrement(); }, this, FontAlignment.Left);
            addChild(m_music);
            m_sound = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "SOUND FX:", delegate { MenuIncrement(); }, this, FontAlignment.Left);
            addChild(m_sound);
            m_time = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "TIME LIMIT:", delegate { MenuIncrement(); }, this, FontAlignment.Left);
            addChild(m_time);
            // Restarts the scroll from Y -120 each time credits are chosen.
            MenuItem item = new MenuItem(new Vector2(start_X, (Count * height) + start_Y), "CREDITS", delegate { credPos = new Vector2(0, -120); rollCredits = true; }, this, FontAlignment.Left);
            addChild(item);
            // Backing out clears the menu stack and builds a new MainMenu, whose Make resets its
            // selection to the first row.
            back_Func = delegate { Game1.Menus.Clear(); Game1.Menus.addChild(new MainMenu()); };
        }

        public void MenuDecrement()
        {
            // In trial mode any difficulty change opens the purchase screen instead. Lowering the
            // difficulty below zero wraps it to Hard.
            if (m_diff == SelectedItem)
            {
                if (Game1.isTrial)
                    MainMenu.BuyMenu(playerNum);
                else
                {
                    AIBrain.DIFFICULTYSETTING--;
                    if (AIBrain.DIFFICULTYSETTING < 0)
                        AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Hard;
                }
            }
            // Rounds go down only while above 2, so left never takes them under 2.
            if (m_rounds == SelectedItem)
            {
                if (FightEngine.NUM_ROUNDS > 2)
                    FightEngine.NUM_ROUNDS--;
            }
            // Time limit, sound and music are on/off values, so left flips them just as right
            // does.
            if (m_time == SelectedItem)
            {
                FightEngine.ROUNDTIMELIMIT = !FightEngine.ROUNDTIMELIMIT;
            }
            if (m_sound == SelectedItem)
            {
                Game1.sfxEnabled = !Game1.sfxEnabled;
            }
            if (m_music == SelectedItem)
            {
                Game1.musicEnabled = !Game1.musicEnabled;
                // Music starts or stops at once to match the new setting.
                if (Game1.musicEnabled)
                    Sound.PlayMusic(Sounds.MenuMusic);
                else
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
            }

            // Stores the current repeatDelay as the wait before the next change, then lowers
            // repeatDelay by one, so the next call stores a wait one shorter.
            currDelay = repeatDelay--;
        }

        public void MenuIncrement()
        {
            if (m_diff == SelectedItem)
            {
                if (Game1.isTrial)
                    MainMenu.BuyMenu(playerNum);
                else
                {
                    // Raising past Hard wraps round to Easy, the mirror of the wrap in
                    // MenuDecrement.
                    AIBrain.DIFFICULTYSETTING++;
                    if (AIBrain.DIFFICULTYSETTING > AIBrain.AI_Difficulty.Hard)
                        AIBrain.DIFFICULTYSETTING = AIBrain.AI_Difficulty.Easy;
                }
            }
            if (m_sound == SelectedItem)
            {
                Game1.sfxEnabled = !Game1.sfxEnabled;
            }
            if (m_time == SelectedItem)
            {
                FightEngine.ROUNDTIMELIMIT = !FightEngine.ROUNDTIMELIMIT;
            }
            if (m_rounds == SelectedItem)
            {
                // Capped at 3, the upper end of the 2-to-3 range that left and right move the
                // count through.
                if (FightEngine.NUM_ROUNDS < 3)
                    FightEngine.NUM_ROUNDS++;
            }
            if (m_music == SelectedItem)
            {
                Game1.musicEnabled = !Game1.musicEnabled;
                if (Game1.musicEnabled)
                    Sound.PlayMusic(Sounds.MenuMusic);
                else
                    Sound.StopMusic(AudioStopOptions.AsAuthored);
            }
            currDelay = repeatDelay--;
        }

        public override void Update(GameTime gameTime)
        {
            if (rollCredits == false)
            {
                // Changes fire only once the repeat wait has run out. Both directions are checked
                // in one pass, so holding both calls decrement and then increment.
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
                // base.Update is skipped during credits, so the base menu gets no updates while
                // they roll.
                base.Update(gameTime);
            }
            else
            {
                // Credits scroll at 70 px/s, at 300 with DOWN held and at -150 with UP held. UP
                // wins when both are held because it is set last. At the normal rate, going from
                // -120 to past 930 takes 1050 / 70 = 15 s.
                float scrollSpeed = 70;
                if (Player.Input.buttons[Input.DOWN])
                    scrollSpeed = 300;
                if (Player.Input.buttons[Input.UP])
                    scrollSpeed = -150;
                credPos.Y += scrollSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;

                if (credPos.Y > 930 || Player.Input.buttons[Input.B])
                    rollCredits = false;
            }
        }

        public override void Render(Vector2 offs)
        {
            MovieClip.DrawRoundedRectangle(new Rectangle(305, 355, 688, 300));
            MovieClip.SpriteBatch.Draw(UI_MainBG, Vector2.Zero, Color.White);

            if (rollCredits)
            {
                // Shows a 225-px-tall strip of the credits image starting at credPos.Y, centered
                // horizontally at Y 418. The early return skips the cursor, the values and the
                // items.
                MovieClip.SpriteBatch.Draw(creds, new Vector2(640 - (creds.Width / 2), 418), new Rectangle((int)credPos.X, (int)credPos.Y, creds.Width, 225), Color.White);
                return;
            }

            // The cursor sits 50 px left of the selected label.
            MovieClip.SpriteBatch.Draw(UI_Icon, new Vector2(SelectedItem.Position.X - 50, SelectedItem.Position.Y), new Rectangle(0, 34 + 52, 34, 34), Color.White);            
            MovieClip.MyDrawString(Game1.pixelFontSml, '\x88' + " CHANGE " + '\x8b' + " BACK", new Vector2(640, 625), FontAlignment.Center, Color.White);
            // Each row's current value is drawn 250 px right of its label. Difficulty shows its
            // enum name in upper case.
            MovieClip.MyDrawString(font, AIBrain.DIFFICULTYSETTING.ToString().ToUpper(), new Vector2(m_diff.Position.X + 250, m_diff.Position.Y), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, Game1.musicEnabled ? "ON" : "OFF", new Vector2(m_music.Position.X + 250, m_music.Position.Y), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, Game1.sfxEnabled ? "ON" : "OFF", new Vector2(m_sound.Position.X + 250, m_sound.Position.Y), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, FightEngine.ROUNDTIMELIMIT ? "ON" : "OFF", new Vector2(m_time.Position.X + 250, m_time.Position.Y), FontAlignment.Left, Color.White);
            MovieClip.MyDrawString(font, FightEngine.NUM_ROUNDS.ToString(), new Vector2(m_rounds.Position.X + 250, m_rounds.Position.Y), FontAlignment.Left, Color.White);            

            base.Render(offs);
        }
    }
}
