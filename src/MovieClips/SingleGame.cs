/*
 * Runs a single-player ladder of fights and, through a subclass, a two-player versus flow, as a
 * state machine drawn over a background clip. The constructor builds an ordered opponent list and
 * enters VersusScreen. Update advances the current state's timer and calls ChangeState, which does
 * the entry work for each state, while Render draws according to the current state. A win moves
 * stage forward through ChooseNext and a loss goes to Continue; running past the end of the list
 * plays an Ending and then returns to the main menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MyFightEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AvatarFighter;
using MyInput;

namespace MovieClips
{
    /// <summary>
    /// Holds the ladder progress. stage indexes fighterList and so picks the current opponent.
    /// timer is zeroed by every ChangeState and then used as a countdown or a fade clock, depending
    /// on the state.
    /// </summary>
    public class SingleGame : MovieClip
    {
        public enum GameState { VersusScreen, DoFight, ChooseNext, BuyMe, Continue, WonGame }
        /// <summary>
        /// Only non-null from entering DoFight until ChangeState leaves it, when it is disposed.
        /// </summary>
        protected FightEngine engine;
        protected GameState gameState;
        protected float timer;

        protected Character p1Fighter;
        protected Character p2Fighter;
        /// <summary>
        /// The opponents in fight order; fighterList[stage] is the next opponent, and
        /// RenderPortraits draws the whole list as a column.
        /// </summary>
        List<CharacterType> fighterList;
        Texture2D custom;

        /// <summary>
        /// Source rectangles of 142-pixel cells in the character-select sheet. Any type not listed
        /// gets Rectangle.Empty.
        /// </summary>
        Rectangle ProfileRect(CharacterType type)
        {
            switch (type)
            {
                case MyFightEngine.CharacterType.Abe:
                    return new Rectangle(416, 123, 142, 142);
                case MyFightEngine.CharacterType.Alien:
                    return new Rectangle(416, 299, 142, 142);
                case MyFightEngine.CharacterType.Jeffy:
                    return new Rectangle(569, 123, 142, 142);
                case MyFightEngine.CharacterType.Kelly:
                    return new Rectangle(722, 299, 142, 142);
                case MyFightEngine.CharacterType.Li:
                    return new Rectangle(722, 123, 142, 142);
                case MyFightEngine.CharacterType.Boxer:
                    return new Rectangle(569, 299, 142, 142);
                case MyFightEngine.CharacterType.Custom:
                    return new Rectangle(504, 475, 142, 142);
                default:
                    return Rectangle.Empty;
            }
        }

        /// <summary>
        /// Returns the trial sheet in trial mode and the full sheet otherwise; ProfileRect cuts
        /// cells out of whichever one is returned.
        /// </summary>
        Texture2D profilePic { get { 
            
            if(Game1.isTrial)
            return chrSelectTrial; 
            return chrSelect;} }
        protected MovieClip cityBg;

        /// <summary>
        /// Static, so it is shared by all games; each constructor resets it to 0 and ChooseNext
        /// raises it.
        /// </summary>
        public static int difficulty = 0;

        Ending ending;

        int stage = 0;
        /// <summary>
        /// Starts at -1 so the first Continue screen shows hint 0, and then the hints rotate.
        /// </summary>
        int hint = -1;

        public SingleGame(CharacterType p1, MovieClip bg, Texture2D cust)
        {
            custom = cust;
            chrSelect = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            chrSelectTrial = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial");
            stage = 0;
            difficulty = 0;
            cityBg = bg;
            p1Fighter = new Character() { type = p1, name = FightEngine.CharacterName(p1, Game1.Player) };

            Random rand = new Random();

            List<CharacterType> indices = new List<CharacterType>();
            fighterList = new List<CharacterType>();

            // The trial ladder is fixed. Because trial advances stage by 2, the fights are at
            // indices 0, 2 and 4: Li, Alien, then Abe.
            if (Game1.isTrial)
            {
                fighterList.Add(CharacterType.Li);
                fighterList.Add(CharacterType.Boxer);
                fighterList.Add(CharacterType.Alien);
                fighterList.Add(CharacterType.Kelly);
                fighterList.Add(CharacterType.Abe);
                fighterList.Add(CharacterType.Jeffy);
            }
            else
            {
                // Walks the enum values from Jeffy up to but not including Custom, skipping the
                // player's own type, so the pool depends on the enum's declaration order.
                for (CharacterType i = CharacterType.Jeffy; i < CharacterType.Custom; i++)
                {
                    if (i != p1Fighter.type)
                        indices.Add(i);
                }

                // Repeatedly moves a random remaining entry into fighterList, which gives a random
                // order with no repeats.
                while (indices.Count > 0)
                {
                    int pick = rand.Next(indices.Count);
                    fighterList.Add(indices[pick]);
                    indices.RemoveAt(pick);
                }

                // The player's own type is fought again near the end, except for Abe or Custom.
                // Abe is always appended as the final opponent.
                if (p1Fighter.type != CharacterType.Abe && p1Fighter.type != CharacterType.Custom)
                    fighterList.Add(p1Fighter.type);

                fighterList.Add(CharacterType.Abe);
            }
            // The first opponent is stage 0. For VersusGame this value is replaced in its own
            // constructor.
            p2Fighter.type = fighterList[stage];

            p2Fighter.name = FightEngine.CharacterName(p2Fighter.type, Game1.Player2);

            // ChangeState is virtual, so for a VersusGame this call runs the override before the
            // VersusGame constructor body.
            ChangeState(GameState.VersusScreen);
        }

        public virtual void ChangeState(GameState nextState)
        {
            timer = 0;

            // Leaving the fight releases the engine. Staying in DoFight keeps it.
            if (gameState == GameState.DoFight && nextState != GameState.DoFight && engine != null)
            {
                engine.Dispose();
                engine = null;
            }

            switch (nextState)
            {
                case GameState.VersusScreen:
                    // Starting at -0.5 means the 4.5 threshold in Update is reached after about 5
                    // seconds.
                    timer = -0.5f;
                    break;

                case GameState.DoFight:
                    Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                    // Passes 1 here, where VersusGame passes 2.
                    engine = new FightEngine(1, p1Fighter, p2Fighter);
                    break;

                case GameState.ChooseNext:

                    // Trial skips every other list entry; see the constructor.
                    if (Game1.isTrial)
                        stage += 2;
                    else
                        stage++;

                    // Cycles 0, 1, 2, 0 so each fight changes the music index.
                    FightEngine.musicIdx = (FightEngine.musicIdx + 1) % 3;

                    // Difficulty only rises while below 5. Full game: 0 to 5 in steps of 1. Trial:
                    // 0, 2, 4, then 6.
                    if (difficulty < 5)
                    {
                        if (Game1.isTrial)
                            difficulty += 2;
                        else
                            difficulty++;
                    }

                    // The trial list has 6 entries, so the third win (stage 6) leads to BuyMe. The
                    // nested call sets gameState to BuyMe, and the return stops the line below
                    // from overwriting it with ChooseNext.
                    if (Game1.isTrial && stage >= fighterList.Count-1)
                    {
                        ChangeState(GameState.BuyMe);
                        return;
                        
                    }

                    break;

                case GameState.Continue:
                    // Rotates 0, 1, 2, 0.
                    hint = hint + 1;
                    if (hint > 2)
                        hint = 0;
                    // A 10-second countdown that Update decreases.
                    timer = 10f;
                    break;

                case GameState.WonGame:
                    Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    // The ending is built for the player's character and the custom texture.
                    ending = new Ending(p1Fighter, custom);
                    break;
            }
            gameState = nextState;
        }

        /// <summary>
        /// Makes the buy menu open only on the first BuyMe frame. Later frames wait for it to
        /// close.
        /// </summary>
        public bool buyPopup = false;

        public override void Update(GameTime gameTime)
        {
            // During a fight the engine draws the scene, so the background is not animated then.
            if (gameState != GameState.DoFight)
                cityBg.Update(gameTime);

            switch (gameState)
            {
                case GameState.BuyMe:
                    if (!buyPopup)
                    {
                        buyPopup = true;
                        Menus.MainMenu.BuyMenu(1);
                    }
                    else
                        if (Game1.buyMenu == null)
                        {
                            Game1.Menus.Clear();
                            Game1.Scene.Clear();
                            Game1.Scene.Add(cityBg);
                            Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                            Game1.Menus.addChild(new Menus.MainMenu());
                        }


                    break;

                case GameState.Continue:
                    // When the countdown reaches 0 the game returns to the main menu.
                    timer-= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (timer <= 0)
                    {

                        Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                        Game1.Scene.Clear();
                        Game1.Menus.addChild(new Menus.MainMenu());
                    }
                    else if (Game1.Player.Input.buttons[Input.A] && !Game1.Player.PrevInput.buttons[Input.A])
                    {
                        ChangeState(GameState.VersusScreen);
                    }
                    else if (Game1.Player.Input.buttons[Input.B] && !Game1.Player.PrevInput.buttons[Input.B])
                    {
                        // B skips a second of the countdown on each fresh press.
                        timer-=1;
                    }
                    break;

                case GameState.VersusScreen:
                    // Holding any button makes the versus screen run five times faster.
                    if (Game1.Player.Input.AnyButton > 0)
                    {
                        timer += (float)gameTime.ElapsedGameTime.TotalSeconds * 5;
                    }
                    else {
                        timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    }

                    // Trace: the timer starts at -0.5, so 5 seconds pass at normal speed, or 1
                    // second with a button held.
                    if (timer > 4.5f)
                    {
                        ChangeState(GameState.DoFight);
                    }
                    break;

                case GameState.DoFight:
                    engine.Update(gameTime);

                    if (engine.gameState == FightEngine.FightState.FightOver)
                    {
                        // A value of 1 here means player one won. Any other result offers a
                        // continue.
                        if (engine.playerWon == 1)
                        {
                            ChangeState(GameState.ChooseNext);
                        }
                        else
                        {
                            ChangeState(GameState.Continue);
                        }
                    }
                    break;

                case GameState.ChooseNext:

                    // Stepping past the last opponent ends the ladder with the ending.
                    if (stage >= fighterList.Count)
                    {
                        ChangeState(GameState.WonGame);
                        break;
                    }
                    // The opponent is rebuilt from fighterList each frame of the 1-second pause.
                    // The VersusScreen that follows uses this Character.
                    p2Fighter = new Character() { type = fighterList[stage] };
                    p2Fighter.name = FightEngine.CharacterName(p2Fighter.type, Game1.Player2);

                    timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (timer > 1f)
                    {
                        ChangeState(GameState.VersusScreen);
                    }

                    break;

                case GameState.WonGame:
                    // While the ending runs it gets the updates. After it finishes, timer counts
                    // 1.5 seconds, which Render also uses as the fade alpha, before returning to
                    // the menu.
                    if (ending.finished)
                    {
                        timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        if (timer >= 1.5f)
                        {
                            Game1.Scene.replaceChildren(cityBg);
                            Game1.Menus.addChild(new Menus.MainMenu());
                        }
                    }
                    else
                        ending.Update(gameTime);
                    break;
            }
        }

        Texture2D chrSelect;
        Texture2D chrSelectTrial;
        /// <summary>
        /// The player portrait sits at x 370 and the opponent column at x 520. offsY slides the
        /// player up 160 pixels per unit, one column slot, so it can line up beside the current
        /// opponent.
        /// </summary>
        private void RenderPortraits(float offsY)
        {
            // In trial mode after the first fight the portraits are shifted so the column fits the
            // shorter trial ladder; playerOffsY moves the player portrait down 40 and
            // opponentOffsY moves the opponent column up 120.
            int playerOffsY = Game1.isTrial && stage > 0? 40:0;
            int opponentOffsY = Game1.isTrial && stage > 0 ? -120 : 0;
            if (custom != null)
            {
                // A black 142 square with a white-tinted 138 square drawn 2 pixels inside gives
                // the custom texture a border.
                SpriteBatch.Draw(custom, new Rectangle(368, (int)(458f - offsY * 160f+playerOffsY), 142, 142), Color.Black);
                SpriteBatch.Draw(custom, new Rectangle(370, (int)(460f - offsY * 160f+playerOffsY), 138, 138), Color.White);
            }
            else
            SpriteBatch.Draw(profilePic, new Vector2(370, 460f - offsY * 160f+playerOffsY), ProfileRect(p1Fighter.type), Color.White);

            for (int i = 0; i < fighterList.Count; i++)
            {
            CharacterType cType = fighterList[i];

              // Opponent i is drawn at y = (stage - i - 1) * 160 + 460. The current opponent (i =
              // stage) lands at 300, beaten ones (i < stage) sit lower and are grey, and later
              // ones sit higher. Example: with stage 2, i 1 is at 460 and i 3 at 140.
              SpriteBatch.Draw(profilePic, new Vector2(520, (stage - i - 1) * 160 + 460+opponentOffsY), ProfileRect(cType), (stage>i)?Color.Gray:Color.White);
            }
        }

        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {
                case GameState.VersusScreen:
                      float priOpac;
                     float priOpac2;


                      if (Game1.isTrial)
                     {
                         // The overlay fades in between timer 2 and 2.5: alpha is priOpac * 2,
                         // which goes 0 to 1.
                         priOpac = MathHelper.Clamp(timer - 2, 0, 0.5f);
                         priOpac2 = MathHelper.Clamp(timer, 0, 1);

                         cityBg.Render(offs);

                         if (stage > 0)
                         {
                             if (timer > 0.5f)
                             {
                                 MyDrawString(Game1.pixelFontSml, p1Fighter.name + " VS " + p2Fighter.name, new Vector2(670, 240), FontAlignment.Left, Color.White);
                             }
                             // Trial stages jump by 2, so the player slides two slots (320
                             // pixels). With the trial offsets this ends at y 180, level with the
                             // opponent's 300 - 120.
                             priOpac2 = priOpac2 * 2f;
                         }
                         else if (timer > 0.5f)
                         {
                             MyDrawString(Game1.pixelFontSml, p1Fighter.name + " VS " + p2Fighter.name, new Vector2(670, 360), FontAlignment.Left, Color.White);
                         }
                         RenderPortraits(priOpac2);
                         SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, priOpac * 2));
                     }
                     else
                     {
                         priOpac = MathHelper.Clamp(timer - 2, 0, 0.5f);

                         cityBg.Render(offs);

                         if (timer > 0.5f)
                         {
                             MyDrawString(Game1.pixelFontSml, p1Fighter.name + " VS " + p2Fighter.name, new Vector2(670, 360), FontAlignment.Left, Color.White);
                         }

                         // Over the first second the player portrait rises from 460 to 300, next
                         // to the current opponent.
                         priOpac2 = MathHelper.Clamp(timer, 0, 1);
                         RenderPortraits(priOpac2);


                         SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, priOpac * 2));
                     }
                         break;
                     

                case GameState.DoFight:
                     engine.Render(offs);
                     break;

                case GameState.BuyMe:
                     cityBg.Render(offs);
                     break;

                case GameState.ChooseNext:
                    cityBg.Render(offs);
                     // With offsY 0 and stage already advanced, the player portrait is drawn at
                     // 460, beside the opponent just beaten (i = stage - 1).
                     RenderPortraits(0);
                    break;

                case GameState.WonGame:
                    cityBg.Render(offs);
                    ending.Render(offs);
                    // The alpha comes from timer, which stays 0 until the ending finishes and then
                    // rises over 1.5 seconds to fade to black.
                    SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, timer));
                    break;
                case GameState.Continue:
                    cityBg.Render(offs);
                    DrawRoundedRectangle(new Rectangle(130, 430, 1020, 180));

                    // Hint 0 falls into default; 1 and 2 have their own text.
                    switch (hint)
                    {
                        default:
                            MyDrawString(Game1.pixelFontSml, "Tip:", new Vector2(640, 470), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "To BLOCK, hold BACK (away from opponent)", new Vector2(640, 510), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "on the d-pad/thumbstick.", new Vector2(640, 540), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "Hold DOWNBACK to block low attacks.", new Vector2(640, 570), FontAlignment.Center, Color.LightGray);
                            break;

                        case 1:
                            MyDrawString(Game1.pixelFontSml, "Tip:", new Vector2(640, 470), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "There is an auto-blocking feature located in", new Vector2(640, 510), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "the \"CONTROL CONFIG\" menu. (inside the pause menu)", new Vector2(640, 545), FontAlignment.Center, Color.LightGray);
                            break;
                        case 2:
                            MyDrawString(Game1.pixelFontSml, "Tip:", new Vector2(640, 470), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "To perform a basic fireball as RYAN,", new Vector2(640, 510), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "hold DOWN on the left thumbstick, and quickly roll it", new Vector2(640, 540), FontAlignment.Center, Color.LightGray);
                            MyDrawString(Game1.pixelFontSml, "FORWARD (towards opponent) and press any punch.", new Vector2(640, 570), FontAlignment.Center, Color.LightGray);
                            break;
                    }

                    MyDrawString(Game1.messyFont, "Continue?", new Vector2(640, 340), FontAlignment.Center, Color.White);
                    // The "#" format drops the decimal part, so the countdown shows whole seconds.
                    MyDrawString(Game1.messyFont, timer.ToString("#"), new Vector2(640, 380), FontAlignment.Center, Color.White);
                    break;
            }
        }
    }


    /// <summary>
    /// Two-player mode. It reuses the base ladder and its states, but a fight always ends in
    /// ChooseNext, which hands control back to the versus character menus.
    /// </summary>
    public class VersusGame : SingleGame
    {
        /// <summary>
        /// The base constructor builds a ladder and enters VersusScreen through this class's
        /// ChangeState. Only then is the opponent replaced with p2.
        /// </summary>
        public VersusGame(CharacterType p1, CharacterType p2, MovieClip bg) : base(p1, bg, null)
        {
            p2Fighter = new Character() { type = p2, name = FightEngine.CharacterName(p2, Game1.Player2) };
        }

        /// <summary>
        /// A fight ends in ChooseNext whoever wins. All other states, including the VersusScreen
        /// timer, run the base logic.
        /// </summary>
        public override void Update(GameTime gameTime)
        {

            switch (gameState)
            {
                case GameState.DoFight:
                    engine.Update(gameTime);

                    if (engine.gameState == FightEngine.FightState.FightOver)
                    {
                        ChangeState(GameState.ChooseNext);
                    }
                    break;

                default:
                    base.Update(gameTime);
                    break;
            }
        }

        public override void ChangeState(GameState nextState)
        {
            // Only DoFight and ChooseNext get entry work here. Other states only reset timer and
            // set the state, so VersusScreen starts at 0 and lasts 4.5 seconds rather than 5.
            timer = 0f;

            switch (nextState)
            {
                case GameState.DoFight:
                    Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    engine = new FightEngine(2, p1Fighter, p2Fighter);
                    break;

                case GameState.ChooseNext:
                    Sound.StopMusic(Microsoft.Xna.Framework.Audio.AudioStopOptions.AsAuthored);
                    Sound.PlayMusic(Sounds.MenuMusic);
                    // The static flag is cleared before the two character menus are created below.
                    Menus.VSCharacterMenu.secondVSMenu = false;
                   
                    if (engine != null)
                    {
                        engine.Dispose();
                        engine = null;
                    }
                    // Menus for players 1 and 2 replace the menu stack and the scene is emptied.
                    Game1.Menus.replaceChildren(new Menus.VSCharacterMenu(1));
                    Game1.Menus.addChild(new Menus.VSCharacterMenu(2));
                    Game1.Scene.Clear();
                    break;
            }
            gameState = nextState;
        }

        public override void Render(Vector2 offs)
        {
            switch (gameState)
            {
                case GameState.VersusScreen:
                    cityBg.Render(offs);
                    // The same 2 to 2.5 second fade as the single-player versus screen, but
                    // without portraits.
                    float opac = MathHelper.Clamp(timer - 2, 0, 0.5f);
                    if (timer > 0.5f)
                    {
                        MyDrawString(Game1.pixelFontSml, p1Fighter.name + " VS " + p2Fighter.name, new Vector2(670, 420), FontAlignment.Left, Color.White);
                    }
                    SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, opac*2));
                    break;


                default:
                    base.Render(offs);
                    break;
            }
        }

    }
    /// <summary>
    /// Reveals a character's ending text one letter at a time under its portrait. It sets finished
    /// after all letters are shown and A is pressed, which SingleGame waits for before fading out.
    /// </summary>
    public class Ending : MovieClip
    {
        Texture2D profilePic;
        Rectangle profileRect;
        /// <summary>
        /// Seconds per revealed letter.
        /// </summary>
        float LTRTIME = 0.1f;
        string[] text;
        /// <summary>
        /// The number of letters revealed so far, counted across all lines; totalIdx is the total
        /// across all lines.
        /// </summary>
        int idx = 0;

        float delay = 0f;
        public bool finished = false;
        int totalIdx = 0;
        Rectangle roundRect;
        Texture2D custom;
        CharacterType cType;

        public Ending(Character chr, Texture2D cust)
        {
            cType = chr.type;
            custom = cust;
            profilePic = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect");
            switch (chr.type)
            {
                case CharacterType.Abe:
                    profileRect = new Rectangle(417, 124, 140, 140);
                    text = new string[] { 
                            "RYAN retains his title as AVATAR FIGHTER CHAMPION", 
                            "but he feels unsatisfied by the win.",
                            "Perhaps the next tournament will provide some challenge?"
                        };
                    break;

                case CharacterType.Alien:
                    profileRect = new Rectangle(417, 300, 140, 140);
                    text = new string[] { 
                            "JIMMY has proven the superiority of his mysterious", 
                            "fighting style.  Upon returning home,",
                            "he goes back to playing video games in his bedroom."
                        };
                    break;

                case CharacterType.Jeffy:
                    profileRect = new Rectangle(570, 124, 140, 140);
                    text = new string[] { 
                            "BILL wins the tournament.", 
                            "His \"Angry Dad Rage\" style is invincible!",
                            "To celebrate, he buys a riding lawnmower with his winnings."
                        };
                    break;

                case CharacterType.Kelly:
                    profileRect = new Rectangle(723, 300, 140, 140);
                    text = new string[] { 
                            "CYNDI becomes an inspiration to women around the world.", 
                           "She goes on to create a popular line of",
                            "training wear for aspiring female fighters."
                        };
                    break;

                case CharacterType.Li:
                    profileRect = new Rectangle(723, 124, 140, 140);
                    text = new string[] { 
                            "ALEX finally defeated his arch-rival RYAN", 
                            "and is crowned the new CHAMPION of AVATAR FIGHTER.",
                            "After a short rest, he resumes training for the next tournament."
                        };
                    break;
                case CharacterType.Boxer:
                    profileRect = new Rectangle(570, 300, 140, 140);
                    text = new string[] { 
                            "MIKE arises from the tournament victorious.", 
                            "With his famous LASER HANDS,",
                            "he sets out to conquer the professional boxing world."
                        };
                    break;
                case CharacterType.Custom:
                    profileRect = new Rectangle(506, 477, 140, 140);

                    text = new string[] { 
                            "An unknown stranger has beaten", 
                            " all of the other competitors.",
                            "Yay!"
                        };
                    break;
            }

            // The box starts 100 pixels wide at x 640 and grows to fit the widest centred line
            // with 20 pixels of padding on each side. Example: a 600-pixel line gives 640 - 300 =
            // 340, which is less than 640, so X becomes 320 and Width 640.
            roundRect = new Rectangle(640, 350, 100, 280);

            foreach (string s in text)
            {
                Vector2 size = Game1.pixelFontSml.MeasureString(s);
                totalIdx += s.Length;

                if (640 - (size.X / 2f) < roundRect.X)
                {
                    roundRect.X = (int)(640 - (size.X / 2f) - 20);
                    roundRect.Width = (int)size.X + 40;
                }
            }
        }

        public override void Update(GameTime gameTime)
        {
            // A only ends the ending once every letter is visible and the press is fresh.
            if (idx >= totalIdx && Game1.Player.Input.buttons[Input.A] && !Game1.Player.PrevInput.buttons[Input.A])
            {
                finished = true;
            }
            // Adding AnyButton pushes delay past LTRTIME whenever any button is held, so one
            // letter is revealed per frame instead of one per 0.1 seconds.
            delay += (float)gameTime.ElapsedGameTime.TotalSeconds + Game1.Player.Input.AnyButton;
            if (delay > LTRTIME)
            {
                delay = 0f;
                idx++;
            }

            base.Update(gameTime);
        }


        public override void Render(Vector2 offs)
        {
            // Running count of letters in the lines already drawn, which turns idx into a count
            // within the current line.
            int strInx = 0;
            DrawRoundedRectangle(roundRect);
            DrawRoundedRectangle(new Rectangle(560, 180, 160, 165));

            if (custom != null && cType == CharacterType.Custom)
                SpriteBatch.Draw(custom, new Rectangle(570, 190, 140, 140), Color.White);
            else
            SpriteBatch.Draw(profilePic, new Vector2(570, 190), profileRect, Color.White);
            for (int i = 0; i < text.Length; i++)
            {
                Vector2 wSize = Game1.pixelFontSml.MeasureString(text[i]);
                // Each line is positioned by its full measured width, so partial text stays put as
                // it grows. Example: lines of 10 and 20 letters with idx 15 draw the first line
                // whole and 5 letters of the second.
                MyDrawString(Game1.pixelFontSml, text[i].Substring(0, (int)MathHelper.Clamp(idx - strInx, 0, text[i].Length)),
                    new Vector2(640 - (wSize.X / 2f), 400 + 55 * i), FontAlignment.Left, Color.White);

                strInx += text[i].Length;

                // Lines after the one still being revealed are not drawn.
                if (idx < strInx)
                    break;
            }

            if (idx >= totalIdx)
            {
                // The continue prompt, prefixed by a font glyph, appears only after all text is
                // revealed.
                MyDrawString(Game1.pixelFontSml, '\u0088' + " CONTINUE", new Vector2(640, 580), FontAlignment.CenterWidth, Color.White);
            }

            base.Render(offs);
        }
    }

    /// <summary>
    /// Pairs a Vector4 multiplier with a Vector4 offset. The constructor stores each argument in
    /// its field.
    /// </summary>
    public struct ColorTransform
    {
        public Vector4 multiplier;
        public Vector4 offset;

        public ColorTransform(Vector4 mult, Vector4 offs)
        {
            offset = offs;
            multiplier = mult;
        }
    }
}
