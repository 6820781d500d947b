/*
 * Runs the versus-mode character select for two players, plus a purchase prompt for trial play.
 * AddVSMenu puts one VSCharacterMenu per player into Game1.Menus, or a join screen when player 2
 * is absent. Each menu moves its own cursor over a three-column grid and shows the highlighted
 * fighter as a 3D avatar. Every frame, each menu checks all menus, and once both players have
 * picked and a short delay has passed, a VersusGame replaces the scene. BuyMenu fades in and lets
 * the player either open the marketplace or close the prompt.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using MovieClips;
using MyFightEngine;
using AvatarFighter;
using MyInput;

namespace Menus
{
	public class VSCharacterMenu : Menu
	{
		private Texture2D bg_t;
		private Texture2D bg_f;
		/// <summary>
		/// Loads the trial or full sheet lazily, choosing by Game1.isTrial on each access and
		/// caching each one separately. The sheet is also the sprite source for the cursor frames
		/// at y 724 and for the placeholder picture tiles.
		/// </summary>
		private Texture2D bg
		{
			get
			{
				if (Game1.isTrial && bg_t == null) { bg_t = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect_trial"); }
				if (!Game1.isTrial && bg_f == null) { bg_f = Game1.Instance.Content.Load<Texture2D>("gfx/ui_charSelect"); }
				if (Game1.isTrial)
					return bg_t;
				return bg_f;
			}
		}
		
		/// <summary>
		/// Camera height. The view looks straight along -Z at this height from z 1334.5.
		/// </summary>
		int h = 200;
		float FOV = 22.5f;
		Random random = new Random();
		public CharacterType character;
		bool picked = false;
		float timer = 0;
		float transTimer = 0;
		bool exiting = false;

		Avatar avatar;
		/// <summary>
		/// Holds the character index whose avatar is loaded, or -1 before one is chosen. Update
		/// reloads the avatar whenever this differs from selectedIndex.
		/// </summary>
		int loadAvatar = -1;

		MovieClip m_custom;
		MovieClip m_random;

		Matrix projection;
		Matrix view;

		/// <summary>
		/// These are static so the pictures outlive each menu instance. Player 1's menu draws both
		/// slots.
		/// </summary>
		public static Texture2D custom_1;
		public static Texture2D custom_2;

		/// <summary>
		/// Loads the signed-in gamer's picture into this player's slot. Any exception is logged and
		/// leaves the previous picture in place.
		/// </summary>
		void LoadGamerPics()
		{
			if (Player.gamer != null)
			{
				try
				{
					GamerProfile profile = Player.gamer.GetProfile();
					Texture2D newTex;
					using (System.IO.Stream pic = profile.GetGamerPicture())
						newTex = Texture2D.FromStream(Game1.Instance.GraphicsDevice, pic);

					// The picture of an earlier visit is freed once the new one has loaded.
					if (playerNum == 1)
					{
						if (custom_1 != null)
							custom_1.Dispose();
						custom_1 = newTex;
					}
					else
					{
						if (custom_2 != null)
							custom_2.Dispose();
						custom_2 = newTex;
					}
				}
				catch
				{
					Game1.Log("failed to load gamerpic " + playerNum);
				}
			}
		}

		/// <summary>
		/// Called on every VS menu before Game1.Menus is cleared, so no avatar stays loaded after
		/// the screen closes.
		/// </summary>
		public void Dispose()
		{
			if (avatar != null)
			{
				avatar.xboxAvatar.UnloadAvatar();
				avatar = null;
			}
		}

		/// <summary>
		/// Unloading first keeps at most one avatar per menu. Recording the index stops Update from
		/// reloading it on the next frame.
		/// </summary>
		void LoadAvatar()
		{
			if (avatar != null)
			{
				avatar.xboxAvatar.UnloadAvatar();
				avatar = null;
			}

			avatar = FightEngine.CreateAvatar(Player, (CharacterType)selectedIndex, Vector2.Zero);
			loadAvatar = selectedIndex;
		}

		public VSCharacterMenu(int p)
		{
			playerNum = p;

			LoadGamerPics();

			// The first menu built after AddVSMenu starts at 0 and fades in from black. Later
			// menus start at 1, showing no overlay and taking input after one tick.
			if (secondVSMenu)
				transTimer = 1;
			
			secondVSMenu = true;

			// Starts matching a selectedIndex of 0. For player 2 the cursor is moved to 2 below,
			// so the first Update reloads the avatar for that character.
			loadAvatar = 0;
			avatar = FightEngine.CreateAvatar(Player, CharacterType.Abe, Vector2.Zero);

			menuWrapping = false;

			Viewport viewport = Game1.Instance.GraphicsDevice.Viewport;
			float aspectRatio = (float)viewport.Width / Game1.Instance.GraphicsDevice.Viewport.Height;

			projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FOV), aspectRatio, 1.0f, 10000.0f);
			view = Matrix.CreateLookAt(new Vector3(0, h, 1334.5f), new Vector3(0, h, 0), Vector3.Up);

			int CHAR_OFFSET_X = 360;
			int CHAR_OFFSET_Y = 210;
			int node_SPACING_Y = 58;

			// Each item's y comes from Count before it is added, so the items stack 58 pixels
			// apart starting at y 210.
			for(CharacterType gameType = CharacterType.Abe; gameType < CharacterType.MAX; gameType++)
			{
				Vector2 pos = new Vector2(CHAR_OFFSET_X, Count * node_SPACING_Y + CHAR_OFFSET_Y);
				string text = gameType.ToString();

				// Reads selectedIndex when the item fires, not when it was created. Index 7 picks
				// at random (0–2 in trial, otherwise 0–6) and reloads the avatar before the Win
				// animation plays. A locked character opens the buy menu instead of picking.
				EXEC_FUNC func = delegate()
				{
					if (selectedIndex == 7)
					{
						if (Game1.isTrial)
						{
							selectedIndex = random.Next(3);
							LoadAvatar();
						}
						else
						{
							selectedIndex = random.Next(7);
							LoadAvatar();
						}
					}
					else if (CharacterMenu.LockedCharacter(selectedIndex))
					{
						MainMenu.BuyMenu(playerNum);
						return;
					}
					

					avatar.PlayAnimation(AnimationType.Win);
					// Render flashes a white square over the cursor while this stays above zero.
					pickTimer = .5f;

					selectionMade = true;
					picked = true;
					character = (CharacterType)selectedIndex;

					// The voice clip is found by offset from Ryan, so the Sounds enum must list
					// the fighter clips in CharacterType order; anything past Cyndi plays no clip.
					Sounds charSound = Sounds.Ryan + selectedIndex;
					if (charSound <= Sounds.Cyndi)
						Sound.Play(charSound);
				};

				MenuItem node = new MenuItem(pos, text, func, this, FontAlignment.CenterWidth);

				addChild(node);
			}
			if (playerNum == 2)
			{
				selectedIndex = 2;
			}

			// The last two items. Update and Render compare SelectedItem with m_custom to offer
			// customizing.
			m_custom = this[Count - 2];
			m_random = this[Count - 1];

			// Back is ignored once both players have picked and the countdown has begun. If this
			// player has picked, the first press only unpicks. Otherwise it starts the fade-out,
			// which Update finishes by rebuilding the main menu.
			EXEC_FUNC backExec = delegate()
			{
				if (readyTimer > 0)
					return;
				if (picked)
				{
					avatar.PlayAnimation(avatar.stats.idle);
					selectionMade = picked = false;
					return;
				}
				exiting = true;
				transTimer = 1;
			};

			back_Func = backExec;
		}
	 
		/// <summary>
		/// Resetting the flag makes player 1's menu fade in. Player 1 sits at Menus[0] and the
		/// second slot at Menus[1], which CustomizeMenu relies on.
		/// </summary>
		public static void AddVSMenu()
		{
			secondVSMenu = false;

			Game1.Menus.Clear();
			Game1.Menus.addChild(new VSCharacterMenu(1));
			if (Game1.Player2 == null)
				Game1.Menus.addChild(new P2JoinMenu());
			else
				Game1.Menus.addChild(new VSCharacterMenu(2));
		}

		public static bool secondVSMenu = false;

		float readyTimer = 0;
		/// <summary>
		/// Both fighters default to Abe until read from the menus. When both menus report picked,
		/// readyTimer accumulates frame time; once it exceeds 1.5 s, the avatars are released and
		/// the versus game takes over the scene. Both menus run this, each with its own readyTimer.
		/// </summary>
		public void StartVersusWhenPicked(GameTime gameTime)
		{
			CharacterType c1 = CharacterType.Abe;
			CharacterType c2 = CharacterType.Abe;
			int pickedCount = 0;
			foreach (Menu m in Game1.Menus)
			{
				if (m is VSCharacterMenu)
				{
					VSCharacterMenu mvs = m as VSCharacterMenu;
					if (mvs.picked)
						pickedCount++;
					if (mvs.playerNum == 1)
						c1 = mvs.character;
					if (mvs.playerNum == 2)
						c2 = mvs.character;
				}
			}
			if (pickedCount == 2)
			{
				if (readyTimer > 1.5f)
				{
					foreach (Menu m in Game1.Menus)
					{
						if (m is VSCharacterMenu)
						{
							(m as VSCharacterMenu).Dispose();
						}
					}

					Game1.Menus.Clear();
					// VersusGame takes Scene[0] as its background, so one is added if the scene is
					// empty.
					if (Game1.Scene.Count == 0)
						Game1.Scene.Add(new MenuBG());

					Game1.Scene.replaceChildren(new VersusGame(c1, c2, Game1.Scene[0]));
				}
				else
				{
					readyTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
				}
			}
		}

		/// <summary>
		/// Shared by both menus. Player 1's Render sets drewBG, and the next Update that runs its
		/// navigation block with drewBG set increments flicker, so the two cursors blink in step.
		/// </summary>
		static bool drewBG = false;
		static int flicker = 0;

		float pickTimer = 0;
		public override void Update(GameTime gameTime)
		{
			// Retries every frame until a picture has loaded for this player's slot.
			if (custom_1 == null && Player.gamer != null)
			{
				if (playerNum == 1)
					LoadGamerPics();
			}
			if (custom_2 == null && Player.gamer != null)
			{
				if (playerNum == 2)
					LoadGamerPics();
			}

			StartVersusWhenPicked(gameTime);
			pickTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (loadAvatar != selectedIndex)
			{
				LoadAvatar();
			}

			if (exiting)
				transTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
			else
				transTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

			if (transTimer < 0 && exiting)
			{
				foreach (Menu m in Game1.Menus)
				{
					if (m is VSCharacterMenu)
					{
						(m as VSCharacterMenu).Dispose();
					}
				}

				Game1.Menus.Clear();

				MainMenu m_main = new MainMenu();
				Game1.Menus.addChild(m_main);

				m_main.transOn = true;
				m_main.timer = .5f;

				
			}

			if (avatar != null)
			{
				avatar.UpdateAnim(gameTime);
				// Player 1's avatar stands on the left and player 2's on the right.
				avatar._position.X = (playerNum == 1) ? -285 : 285;
				avatar.xboxAvatar.Update(gameTime);
			}

			Input input = playerNum == 1 ? Game1.Player.Input : Game1.Player2.Input;
			Input pre = playerNum == 1 ? Game1.Player.PrevInput : Game1.Player2.PrevInput;

			// Reacts only to a new X press, comparing the current input with the previous one.
			if (!selectionMade && SelectedItem == m_custom && !pre.buttons[Input.X] && input.buttons[Input.X])
			{
				Game1.Menus.addChild(new CustomizeMenu(new List<MovieClip>() { Game1.Menus[0], Game1.Menus[1] }, playerNum));
			}

			// Navigation waits until the fade-in has finished (transTimer above 1).
			if(transTimer > 1)
			{
				// The grid index is row*3 + column. For example, Down from 5 gives 8, which is
				// clamped to Count-1, and Up from 7 gives 4. Right stops at column 2 and at index
				// 7.
				if (currDelay == 0 && !selectionMade)
				{
					bool changed = false;
					if (Player.Input.buttons[Input.LEFT] && !Player.PrevInput.buttons[Input.LEFT])
					{
						
						if(selectedIndex % 3 != 0)
							selectedIndex--;
						
						changed = true;
					}
					if (Player.Input.buttons[Input.RIGHT] && !Player.PrevInput.buttons[Input.RIGHT])
					{
						changed = true;
						if ((selectedIndex + 1) % 3 != 0 && selectedIndex < 7)
							selectedIndex++;
					}
					if (Player.Input.buttons[Input.DOWN] && !Player.PrevInput.buttons[Input.DOWN])
					{
						changed = true;
						if (selectedIndex < 6)
						{
							selectedIndex += 3;
							if (selectedIndex >= Count)
								selectedIndex = Count - 1;
						}
					}
					if (Player.Input.buttons[Input.UP] && !Player.PrevInput.buttons[Input.UP])
					{
						changed = true;
						if (selectedIndex >= 3)
						{
							selectedIndex -= 3;
							if (selectedIndex < 0)
								selectedIndex = Count + selectedIndex;
						}
					}

					if (changed)
						Sound.Play(Sounds.WooshLight);

					// While a direction keeps changing the cursor, each delay is one shorter than
					// the last, down to 1. A frame with no change resets the delay.
					currDelay = repeatDelay--;
					if (repeatDelay < 1)
						repeatDelay = 1;
					if (!changed)
					{
						currDelay = 0;
						repeatDelay = Menu.INIT_REPEATDELAY;
					}
				}

				if (drewBG)
					flicker++;
				base.Update(gameTime);
			}

			drewBG = false;
		}

		/// <summary>
		/// Player 1's menu alone draws the full background. The sprite batch is ended and only the
		/// depth buffer cleared so the 3D avatar draws over it. Player 2's avatar is mirrored
		/// except during its Win animation.
		/// </summary>
		public override void Render(Vector2 offs)
		{
			if (playerNum == 1)
			{
				drewBG = true;
				SpriteBatch.Draw(bg, Vector2.Zero, Color.White);
			}
			SpriteBatch.End();
			Game1.Instance.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);
			if (avatar != null && avatar.xboxAvatar != null)
			{
				avatar.xboxAvatar.DrawCharSelect(view, projection, ((playerNum == 1) || (avatar.AnimationType == AnimationType.Win)) ? 1 : -1);
			}

			// For example, index 7 is column 1, row 2, which gives x 418+153+88 = 659 and y
			// 125+352 = 477.
			Vector2 pos = new Vector2(418 + (selectedIndex % 3) * (153), 125 + 176 * (selectedIndex / 3));
			if (selectedIndex >= 6)
				pos.X += 88;

			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);

			if (playerNum == 1)
			{
				SpriteBatch.Draw(Game1.pixel, new Rectangle(506, 477, 138, 138), new Color(64, 64, 64));
				SpriteBatch.Draw(Game1.pixel, new Rectangle(506, 477, 84, 84), Color.Black);
				SpriteBatch.Draw(Game1.pixel, new Rectangle(560, 531, 88, 88), Color.Black);
				// With no gamer picture, a crop of the background sheet fills the tile.
				if (custom_1 != null)
					SpriteBatch.Draw(custom_1, new Rectangle(506, 477, 80, 80), Color.White);
				else
					SpriteBatch.Draw(bg, new Rectangle(506, 477, 80, 80), new Rectangle(506, 477, 138, 138), Color.White);
				SpriteBatch.Draw(Game1.pixel, new Rectangle(560, 531, 88, 88), Color.Black);
				if (custom_2 != null)
					SpriteBatch.Draw(custom_2, new Rectangle(564, 535, 80, 80), Color.White);
				else
					SpriteBatch.Draw(bg, new Rectangle(564, 535, 80, 80), new Rectangle(506, 477, 138, 138), Color.White);

				if (Game1.isTrial)
					SpriteBatch.Draw(Game1.pixel, new Rectangle(506, 477, 138, 138), new Color(0, 0, 0, 0.5f));
			}

			// The control hint is drawn only by the menu at Menus[0].
			if (AvatarFighter.Game1.Menus[0] == this)
			{
				MyDrawString(Game1.pixelFontSml,
					'\u0088' + " SELECT " + '\u008B' + " BACK", new Vector2(640, 623), FontAlignment.CenterWidth, Color.White);
			}
			if (this.SelectedItem == m_custom)
			{
				MyDrawString(Game1.pixelFontSml,
					'\u008A' + " CUSTOMIZE", new Vector2(playerNum == 1 ? 140 : 900, 623), FontAlignment.Left, Color.White);
			}

			// The pick flash toggles every 5 flicker counts, and the cursor tint every 10.
			bool alternate = (flicker / 5) % 2 == 0;

			if (pickTimer > 0)
				SpriteBatch.Draw(Game1.pixel, new Rectangle((int)pos.X, (int)pos.Y, 138, 138), alternate ? Color.White : Color.Transparent);

			alternate = (flicker / 10) % 2 == 0;

			if (playerNum == 1)
				SpriteBatch.Draw(bg, pos, new Rectangle(4, 724, 138, 138), (alternate && !picked) ? Color.Blue : Color.Cyan);
			else
				SpriteBatch.Draw(bg, pos, new Rectangle(150, 724, 138, 138), (alternate && !picked) ? Color.Red : Color.LightPink);

			MyDrawString(Game1.pixelFontBig,
					FightEngine.CharacterName((CharacterType)selectedIndex, Player), new Vector2((playerNum == 1) ? 250 : 1025, 570), FontAlignment.CenterWidth, Color.White);

			// The overlay is fully black at 0, half dark at 0.25 and clear from 0.5 up.
			if (transTimer <= 1)
			{
				float a = MathHelper.Clamp((.5f - transTimer) / .5f, 0, 1);
				SpriteBatch.Draw(Game1.pixel, new Rectangle(0,0,1280,720), new Color(0, 0, 0, a));
			}
		}
	}

	public class BuyMenu : MovieClip
	{
		float timer = 0;
		Texture2D tex;
		int selected = 0;

		int playerNum;
		
		public BuyMenu(int p)
		{
			playerNum = p;
			tex = Game1.Instance.Content.Load<Texture2D>("gfx/ui_buyMe");
			timer = 0;
		}

		public override void Update(GameTime gameTime)
		{
			// Once the game is no longer a trial, the prompt removes itself at once.
			if (!Game1.isTrial)
			{
				Game1.buyMenu = null;
				return;
			}

			Player player = playerNum == 1 ? Game1.Player : Game1.Player2;

			if (quitting)
			{
				timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
				if (timer < 0)
				{
					Game1.buyMenu = null;
				}
			}
			else
			{
				timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
			}
			// Input opens 2 s after the fade-in starts. Option 1 closes the prompt by reversing
			// timer from 1, and the prompt is removed once timer drops below 0.
			if (timer > 2)
			{
				if (player.NewPress(Input.DOWN))
				{
					selected = 1;
				}
				else if (player.NewPress(Input.UP))
				{
					selected = 0;
				}
				if (player.NewPress(Input.A))
				{
					switch (selected)
					{
						case 0: BuyIt(); break;
						case 1: quitting = true; timer = 1; break;
					}
				}
			}

			base.Update(gameTime);
		}
		bool quitting = false;

		/// <summary>
		/// Returns true when the Guide was closed and either the marketplace or an error box was
		/// requested. Returns false if the Guide was already open or an exception was logged.
		/// </summary>
		bool BuyIt()
		{
			Player player;
			if (playerNum == 2)
			{
				player = Game1.Player2;
			}
			else
			{
				player = Game1.Player;
			}
			SignedInGamer g = player.gamer;
			bool signedIn = g != null && g.Privileges.AllowPurchaseContent;

			try
			{
				if (!Guide.IsVisible)
				{
					if (signedIn)
					{
						Guide.ShowMarketplace(player.Input.playerIndex);
					}
					else
					{
						Guide.BeginShowMessageBox("Error", "Controller " + player.Input.playerIndex + " is not signed-in with a profile allowed to purchase content.", new string[] { "OK" }, 0, MessageBoxIcon.Error, null, null);
					}
					return true;
				}
			}
			catch (Exception ex)
			{
				Game1.Log(ex.Message);
			}
			return false;
		}

		public override void Render(Vector2 offs)
		{
			float alpha;
			if (timer <= 1)
			{
				alpha = MathHelper.Clamp(timer, 0, 1);
			}
			else
			{
				alpha = 1;
			}
			// The backdrop alpha is half of timer, clamped to 1. For example, timer 0.4 gives 0.2.
			SpriteBatch.Draw(Game1.pixel, new Rectangle(0, 0, 1280, 720), new Color(0, 0, 0, alpha * 0.5f));
			if (!quitting)
			{
				SpriteBatch.Draw(tex, Vector2.Zero, Color.White);
				// The options stay covered until input opens. The translucent bar then dims the
				// row that is not selected.
				if (timer <= 2)
				{
					SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 484, 500, 122), Color.Black);
				}
				else
				{
					MyDrawString(Game1.pixelFontSml,
						'\u0088' + " SELECT", new Vector2(640, 620), FontAlignment.CenterWidth, Color.White);
					if (selected == 0)
						SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 538, 500, 45), new Color(0, 0, 0, 0.5f));
					else
						SpriteBatch.Draw(Game1.pixel, new Rectangle(400, 494, 500, 45), new Color(0, 0, 0, 0.5f));
				}
			}
			base.Render(offs);
		}
	}
}
