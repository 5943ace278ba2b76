/*
 * Shows a modal message box that dims the screen, grows from small to full size, waits for input
 * and then shrinks away and removes itself from the game. Initialize loads textures shared by
 * every instance on first use, hides all PulseButton components and lays out the box; Dispose
 * makes every PulseButton visible again. Update moves through Expand, Display and Shrink, adding
 * an exit button once the box is fully open. In Display, a Yes press opens the buy menu and a No
 * press starts the shrink. A purchase that ends trial mode also starts the shrink, and so does
 * FinishDisplaying.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas.GUI;

namespace PenaltyShootout
{
	public class GameMessageBox : DrawableGameComponent
	{
		public enum MessageBoxTitle
		{
			None,
			Upgrade,
			Multiplayer,
		}
		
		public delegate void DisplayingMessageDelegate();
	    /// <summary>
	    /// Scale change per millisecond of game time, so growing from 0.1 to 1 takes 180 ms and
	    /// shrinking from 1 to 0 takes 200 ms.
	    /// </summary>
	    private const float ScaleFactor = 0.005f;
		private const int TextXSpacing = 20;
		/// <summary>
		/// Text starts 75 px below the top of the box, which leaves room for the title texture.
		/// </summary>
		private const int TextYSpacing = 75;
	    private enum State
	    {
	        Expand,
	        Display,
	        Shrink,
	    }

		/// <summary>
		/// Raised once, at the moment the box reaches full size and before the exit button is
		/// added.
		/// </summary>
		public event DisplayingMessageDelegate DisplayingMessage;
		
	    private PulseButton button;
		private bool[] buttonAReleased = new bool[4];
		
		private SpriteBatch spriteBatch;
		/// <summary>
		/// Static, so the first Initialize loads these and later message boxes reuse them.
		/// </summary>
		private static Microsoft.Xna.Framework.Content.ContentManager content;
		private static Texture2D texBg;
		private static Texture2D texTitleUpgrade;
		private static Texture2D texTitleMultiplayer;
		private static Texture2D texUpgrade;
		private static Texture2D texCancel;
		private static Texture2D texOverlay;
		private static SpriteFont displayFont;
		private static Rectangle overlayRect;
		
		private string displayedText;
		private string displayedTextLower;
		private float scale;
		private Rectangle textDestRect;
		private Vector2 pos;
		private Vector2 origin;
		private Vector2 vecButtonPos;
		
		private bool userCanExit;
		private bool allowBuyNow;
		
		private Rectangle buyGameRect;
		private PulseButton buyNowButton;
		/// <summary>
		/// Trial state captured in Initialize, so a purchase made while the box is open can be
		/// detected as a change in Update.
		/// </summary>
		private bool guideWasTrialMode;
		
		private Lutas.SimpleInput input;
		
		private State state;
		private MessageBoxTitle title;

		public GameMessageBox(Game game, MessageBoxTitle title, Lutas.SimpleInput input, string text, bool userExit, bool canBuyNow) : base(game)
		{
			DrawOrder = 100;
			displayedText = text;
			userCanExit = userExit;
			allowBuyNow = canBuyNow;
			this.title = title;
			this.input = input;
		}
		
		public override void Initialize()
		{
			if(content == null)
			{
				content = new Microsoft.Xna.Framework.Content.ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);
				texBg = content.Load<Texture2D>("Menu\\Messagebox\\menuBox");
				displayFont = content.Load<SpriteFont>("messagebox");
				texTitleMultiplayer = content.Load<Texture2D>("Menu\\Messagebox\\MultiplayerText");
				texTitleUpgrade = content.Load<Texture2D>("Menu\\Messagebox\\UpgradeTitleText");
				texUpgrade = content.Load<Texture2D>("Menu\\Messagebox\\UpgradeText");
				texCancel = content.Load<Texture2D>("Menu\\Messagebox\\CancelText");
				// A 4x4 black texture that Draw stretches over the whole back buffer and tints
				// with alpha 200 to dim the scene behind the box.
				texOverlay = new Texture2D(Game.GraphicsDevice, 4, 4);
				Color[] data = new Color[4 * 4];
				for(int i = 0; i < 16; i++)
				{
					data[i] = Color.Black;
				}
				texOverlay.SetData(data);
				overlayRect = new Rectangle(0, 0, Game.GraphicsDevice.PresentationParameters.BackBufferWidth, Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
			}
			
			//Hide any other buttons
			for(int i = 0; i < Game.Components.Count; i++)
			{
				PulseButton b = Game.Components[i] as PulseButton;
				if(b != null)
				{
					b.Visible = false;
				}
			}
			
			int width = texBg.Width;
			int height = texBg.Height;
			// The layout assumes a 1280x720 screen rather than reading the back-buffer size; for
			// example, a 500 px wide background gives xPos 640 - 250 = 390.
			int xPos = (1280/2)-(width/2);
			int yPos = (720/2)-(height/2);
			// Bottom-right corner of the box, where the exit button goes; the buy button uses the
			// bottom-left corner at the same height.
			vecButtonPos = new Vector2(xPos + width, yPos + height);
			origin = new Vector2(width/2, height/2);
			
			spriteBatch = new SpriteBatch(Game.GraphicsDevice);
			// The text area is inset 20 px on each side and 75 px from the top, and it runs to the
			// bottom of the box.
			textDestRect = new Rectangle(xPos + TextXSpacing, yPos + TextYSpacing, width - TextXSpacing - TextXSpacing, height - TextYSpacing );
			pos = new Vector2(1280/2, 720/2);
			
			guideWasTrialMode = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
			if(allowBuyNow && Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
			{
				buyGameRect = new Rectangle(xPos + TextXSpacing, yPos + TextYSpacing, width - TextXSpacing - TextXSpacing, height - TextYSpacing - TextYSpacing);
				Game.Components.Add(buyNowButton = new PulseButton(Game, PulseButton.Button.A, PulseButton.StandardActions, new Vector2(xPos, vecButtonPos.Y)));
			}
			
			// The box starts at a tenth of full size so that it visibly grows open.
			scale = 0.1f;
			state = State.Expand;
			// Text is word-wrapped once here to fit textDestRect, and Draw only scales the wrapped
			// result.
			displayedText = TextDrawer.ChopWords(displayFont, textDestRect, displayedText);
			displayedTextLower = displayedText.ToLower();
			
			base.Initialize();
		}
		
		protected override void Dispose(bool disposing)
		{
			for(int i = 0; i < Game.Components.Count; i++)
			{
				PulseButton b = Game.Components[i] as PulseButton;
				if(b != null)
				{
					b.Visible = true;
				}
			}
			
			if(spriteBatch != null)
				spriteBatch.Dispose();
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Lets the owner close the box from outside; the box is removed and disposed later, when
		/// Update finishes the shrink.
		/// </summary>
		public void FinishDisplaying()
		{
			Game.Components.Remove(button);
			Game.Components.Remove(buyNowButton);
			state = State.Shrink;
		}
		
		public override void Update(GameTime gameTime)
	    {
	        float millis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
	        if(state == State.Expand)
	        {
	            scale += ScaleFactor * millis;
	            if(scale > 1f)
	            {
	                scale = 1f;
	                state = State.Display;
					if(DisplayingMessage != null)
					{
						DisplayingMessage();
					}
					
					if(userCanExit)
					{
						Game.Components.Add(button = new PulseButton(Game, PulseButton.Button.B, PulseButton.StandardActions, vecButtonPos));
					}
	            }
	        }
	        else if(state == State.Display)
	        {
				if(allowBuyNow)
				{
					// True only when the game was a trial at Initialize and is no longer one,
					// meaning the player bought it while the box was open.
					if(guideWasTrialMode && !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
					{
						Game.Components.Remove(button);
						Game.Components.Remove(buyNowButton);
						state = State.Shrink;
					}
					
					int player;
					// The pressing player's index is passed on, so the buy menu opens for that
					// controller.
					if(input.ButtonPressed(Lutas.SimpleInput.KeyAction.Yes, out player))
					{
						SoundManager.instance.PlaySound("MenuConfirm");
						Helpers.ShowBuyMenu(Game, (PlayerIndex)player, input);
					}
				}
				
				if(userCanExit && input.ButtonPressed(Lutas.SimpleInput.KeyAction.No))
				{
					Game.Components.Remove(button);
					Game.Components.Remove(buyNowButton);
	            	state = State.Shrink;
				}
	        }
	        else if(state == State.Shrink)
	        {
	            scale -= ScaleFactor * millis;
	            // At zero the box removes itself and disposes, and disposing restores the
	            // PulseButtons hidden in Initialize.
	            if(scale < 0f)
	            {
	                scale = 0f;
	                Game.Components.Remove(this);
	                Dispose();
	            }
	        }
	        
	        base.Update(gameTime);
	    }
		
		public override void Draw(GameTime gameTime)
		{
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend);
			// The overlay is never scaled; only the box, title and text follow scale.
			spriteBatch.Draw(texOverlay, overlayRect, new Color(255, 255, 255, 200));
	        // Drawn about its own centre, so scaling keeps the box centred on the screen midpoint.
	        spriteBatch.Draw(texBg, pos, null, Color.White, 0.0f, origin, scale, SpriteEffects.None, 0f);
			switch(title)
			{
				case MessageBoxTitle.Upgrade:
					spriteBatch.Draw(texTitleUpgrade, new Vector2(pos.X + 40f, pos.Y + 10f), null, Color.White, 0, new Vector2(144f, origin.Y), scale, SpriteEffects.None, 0);
					break;
				case MessageBoxTitle.Multiplayer:
					spriteBatch.Draw(texTitleMultiplayer, new Vector2(pos.X, pos.Y - 10f), null, Color.White, 0, new Vector2(144, origin.Y), scale, SpriteEffects.None, 0);
					break;
				case MessageBoxTitle.None:
					break;
			}
			
			if(allowBuyNow)
			{
				
				if(userCanExit)
				{
					// The cancel and upgrade prompts are drawn unscaled at fixed offsets from the
					// centre, so they show at full size even while the box grows or shrinks.
					spriteBatch.Draw(texCancel, new Vector2(pos.X + 250f - 188f + 50f, pos.Y + 32f + 20f), Color.White);
				}
				spriteBatch.Draw(texUpgrade, new Vector2(pos.X - 250f + 80f, pos.Y - 30f), Color.White);
			}
			
			// The text scales by the same factor as the background, so it grows and shrinks with
			// the box.
			TextDrawer.DrawScaledText(spriteBatch, displayFont, displayedText, textDestRect, TextHorizontalAlignment.Centre, TextVerticalAlignment.Top, Color.Black, scale, true);
			spriteBatch.End();
			
	        base.Draw(gameTime);
		}
	}

}
