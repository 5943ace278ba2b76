/*
 * Runs a prize wheel with ten slots, some holding items, and a highlight that steps round the
 * slots. Callers fill slots with ResetItems and AddItem, and poll Finished and SelectedItem.
 * Update runs a state machine: Begin sets full speed, Spinning steps the highlight until Fire is
 * pressed, and SlowingDown stretches the step interval until it passes a threshold. Selected then
 * flashes the highlight for 1.5 s before reaching Finished. CalculateSpin advances the slot, and
 * Draw renders each filled slot and either the highlight or the chosen item's text banner.
 */
using System;
using System.Collections.Generic;
using Lutas;
using Lutas.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
	public class ItemWheel : Lutas.GUI.Screen
	{
		public enum ItemType
		{
			Normal = 0,
			DoubleWind = 1,
			HeadSpin = 2,
			MadJohn = 3,
			NoWind = 4,
			ScoreBonus = 5,
			Balloons = 6,
		}
		
		private enum State
		{
			Idle,
			Begin,
			Spinning,
			SlowingDown,
			Selected,
			Finished,
		}

		/// <summary>
		/// Ten slots, each 2π/10 radians (36°) apart on the wheel.
		/// </summary>
		private const int NumSelectedItems = 10;
		/// <summary>
		/// This is the number of milliseconds between highlight steps at full speed, so a larger
		/// value means a slower spin.
		/// </summary>
		private const float MaxSpinSpeed = 35f;
		private const float SelectionRotation = 2f * (float)Math.PI / NumSelectedItems;
		private const float SelectionWaitTime = 1500f;
		private const float FlashWaitTime = 100f;
		
		/// <summary>
		/// Maps slot index 0–9 to an item; an empty slot reads back as Normal.
		/// </summary>
		private Dictionary<int, ItemType> dictItems = new Dictionary<int, ItemType>();
		private Dictionary<ItemType, Texture2D> itemTextures = new Dictionary<ItemType, Texture2D>();
		private Dictionary<ItemType, Texture2D> itemTextTextures = new Dictionary<ItemType, Texture2D>();
		private Texture2D texBG;
		private Texture2D texItemSelection;
		private Rectangle bgRect;
		private bool soundEnabled;
		
		private State state;
		
		//Spin variables
		private float spinSpeed = MaxSpinSpeed;
		private float waitTime;
		private float nextFlash;
		private float timeToNext;
		/// <summary>
		/// The slot under the highlight. Begin does not reset it, so a new spin starts where the
		/// last one stopped.
		/// </summary>
		private int selectedItem;
		
		//Rendering
		private Rectangle centreScreen;
		private Rectangle srcRect;
		private bool displayHighlight;
		private Random rnd = new Random();
		
		/// <summary>
		/// Hazard items are tinted red, helpful items green, and Normal or any other value white.
		/// </summary>
		private Color GetColourFromItemType(ItemType item)
		{
			switch(item)
			{
				case ItemType.DoubleWind:
				case ItemType.HeadSpin:
				case ItemType.MadJohn:
					return new Color(178, 15, 15);
				case ItemType.NoWind:
				case ItemType.ScoreBonus:
				case ItemType.Balloons:
					return new Color(70, 180, 15);
			}
			return Color.White;
		}
		
		public bool Finished
		{
			get { return state == State.Finished; }
		}
		
		public ItemType SelectedItem
		{
			get 
			{
				ItemType item;
				if(dictItems.TryGetValue(selectedItem, out item))
				{
					return item;
				}
				return ItemType.Normal;
			}
		}

		public ItemWheel() : base("ItemWheel")
		{
			state = State.Idle;
		}
		
		public override bool AcceptDefaultBackButton
		{
			get
			{
				return false;
			}
		}
		
		/// <summary>
		/// Restarts the wheel each time the screen resumes, with the step sound muted until the
		/// screen transition completes.
		/// </summary>
		public override void OnResume()
		{
			soundEnabled = false;
			state = State.Begin;
			base.OnResume();
		}
		
		public override void TransitionCompleted()
		{
			soundEnabled = true;
			base.TransitionCompleted();
		}
		
		public void ResetItems()
		{
			dictItems.Clear();
		}
		
		/// <summary>
		/// Picks a random slot and probes forward with wraparound until it finds a free one. For
		/// example, with slots 3 and 4 taken, a roll of 3 lands on 5. The loop only ends on a free
		/// slot, so at most ten items may be added between resets.
		/// </summary>
		public void AddItem(ItemType item)
		{
			int index = rnd.Next(0, NumSelectedItems);
			while(dictItems.ContainsKey(index))
			{
				index++;
				if(index >= NumSelectedItems)
				{
					index = 0;
				}
			}
			
			dictItems.Add(index, item);
		}

		public override void LoadContent(ContentManager content)
		{
			texBG = content.Load<Texture2D>("ui/itemWheel");
			texItemSelection = content.Load<Texture2D>("ui/itemWheel_selection");
			
			itemTextures.Clear();
			itemTextures.Add(ItemType.DoubleWind, content.Load<Texture2D>("ui/ItemWheelIcon_Wind"));
			itemTextures.Add(ItemType.HeadSpin, content.Load<Texture2D>("ui/ItemWheelIcon_HeadSpin"));
			itemTextures.Add(ItemType.MadJohn, content.Load<Texture2D>("ui/maddjohnheadicon"));
			itemTextures.Add(ItemType.NoWind, content.Load<Texture2D>("ui/ItemWheelIcon_NoWind"));
			itemTextures.Add(ItemType.ScoreBonus, content.Load<Texture2D>("ui/ItemWheelIcon_ScoreBonus"));
			itemTextures.Add(ItemType.Balloons, content.Load<Texture2D>("ui/ItemWheelIcon_Balloon"));
			
			itemTextTextures.Clear();
			itemTextTextures.Add(ItemType.DoubleWind, content.Load<Texture2D>("ui/ItemWheelText_DoubleWind"));
			itemTextTextures.Add(ItemType.HeadSpin, content.Load<Texture2D>("ui/ItemWheelText_HeadSpin"));
			itemTextTextures.Add(ItemType.MadJohn, content.Load<Texture2D>("ui/ItemWheelText_MaddJohn"));
			itemTextTextures.Add(ItemType.NoWind, content.Load<Texture2D>("ui/ItemWheelText_NoWind"));
			itemTextTextures.Add(ItemType.ScoreBonus, content.Load<Texture2D>("ui/ItemWheelText_ScoreBonus"));
			itemTextTextures.Add(ItemType.Balloons, content.Load<Texture2D>("ui/ItemWheelText_BalloonsBaby"));
			
			int ScreenWidth = 1280;
			int ScreenHeight = 720;
			int screenMidX = ScreenWidth/2;
			int screenMidY = ScreenHeight/2;
			// Used as the draw position together with a rotation origin, not as a box, so its X
			// and Y are the screen centre (640, 360).
			centreScreen = new Rectangle(screenMidX, screenMidY, 128, 128);
			srcRect = new Rectangle(0, 0, 128, 128);
			// The 512 px background square centred on the same point.
			bgRect = new Rectangle(centreScreen.X - 256, centreScreen.Y - 256, 512, 512);
			
			base.LoadContent(content);
		}
		
		/// <summary>
		/// Normal, Balloons and any unknown value return without playing a voice line.
		/// </summary>
		private void PlaySelectedVoiceOver()
		{
			string name = "";
			switch(SelectedItem)
			{
				case ItemType.Normal:
					return;
				case ItemType.DoubleWind:
					name = "doublewind";
					break;
				case ItemType.HeadSpin:
					name = "headspin";
					break;
				case ItemType.MadJohn:
					name = "maddjohn";
					break;
				case ItemType.NoWind:
					name = "nowind";
					break;
				case ItemType.ScoreBonus:
					name = "bonusscore";
					break;
				case ItemType.Balloons:
					return;
				default:
					return;
			}
		
			SoundManager.Get().PlaySound(name);
		}

		public override void Update(GameTime gameTime)
		{
			float millis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			
			switch(state)
			{
				case State.Idle:
				{
					state = State.Begin;
					break;
				}
				case State.Begin:
				{
					displayHighlight = true;
					timeToNext = MaxSpinSpeed;
					spinSpeed = MaxSpinSpeed;
					state = State.Spinning;
					break;
				}
				case State.Spinning:
				{
					CalculateSpin(millis);
					
					waitTime -= millis;
					if(waitTime <= 0f)
					{
						waitTime = 0f;
						
						if(DefaultInput.ButtonPressed(SimpleInput.KeyAction.Fire))
						{
							SoundManager.instance.PlaySound("MenuConfirm");
							state = State.SlowingDown;
						}
					}
					break;
				}
				case State.SlowingDown:
				{
					// Each update lengthens the step interval by 2.5%. Going from 35 ms to past
					// 5250 ms takes about 203 updates, with the highlight stepping ever more
					// slowly.
					spinSpeed += spinSpeed * 0.025f;
					
					CalculateSpin(millis);
					
					if(spinSpeed > 5250f)
					{
						waitTime = SelectionWaitTime;
						state = State.Selected;
					}
					break;
				}
				case State.Selected:
				{
					waitTime -= millis;
					nextFlash -= millis;
					// Any overshoot below zero is carried into the next 100 ms period, so the
					// flash rate does not drift with uneven frame times.
					if(nextFlash < 0f)
					{
						displayHighlight = !displayHighlight;
						nextFlash = FlashWaitTime + nextFlash;
					}
					// After 1.5 s the highlight is forced back on, so the chosen slot stays marked
					// once the wheel is Finished.
					if(waitTime < 0f)
					{
						displayHighlight = true;
						SoundManager.instance.PlaySound("MenuConfirm");						
						state = State.Finished;
					}
					break;
				}
				case State.Finished:
				{
					break;
				}
			}
			
			base.Update (gameTime);
		}
		
		private void CalculateSpin(float elapsedMillis)
		{
			timeToNext -= elapsedMillis;
			if(timeToNext < 0f)
			{
				// Overshoot is carried into the next interval. For example, with timeToNext at 5,
				// an elapsed time of 16 gives -11, and the next step comes 35 - 11 = 24 ms later.
				timeToNext = spinSpeed + timeToNext;
				selectedItem++;
				
				if(selectedItem >= NumSelectedItems)
				{
					selectedItem = 0;
				}
				
				if(soundEnabled)
				{
					SoundManager.instance.PlaySound("GolfSwing");
				}
			}
		}
		
		public override void Draw(SpriteBatch spriteBatch)
		{
			spriteBatch.Draw(texBG, bgRect, Color.White);
			
			foreach(KeyValuePair<int, ItemType> entry in dictItems)
			{
				float rotation = entry.Key * SelectionRotation;
				// The origin (64, 183) lies below the 128x128 source, so each rotated sprite is
				// drawn offset from the centre point. This places the slots 36° apart around the
				// screen centre.
				spriteBatch.Draw(texItemSelection, centreScreen, srcRect, GetColourFromItemType(entry.Value), rotation, new Vector2(64, 183), SpriteEffects.None, 0);
				spriteBatch.Draw(itemTextures[entry.Value], centreScreen, srcRect, Color.White, rotation, new Vector2(64, 183), SpriteEffects.None, 0);
			}
			
			if(displayHighlight)
			{
				float rotation = selectedItem * SelectionRotation;
				// A translucent dark copy of the slot shape, drawn over the selected slot.
				spriteBatch.Draw(texItemSelection, centreScreen, srcRect, new Color(0.3f, 0.3f, 0.3f, 0.2f), rotation, new Vector2(64, 183), SpriteEffects.None, 0);
			}
			else if(state == State.Selected)
			{
				ItemType selectedItem = SelectedItem;
				if(selectedItem != ItemType.Normal)
				{
					// During the Selected flash, the frames without the highlight show the chosen
					// item's full-width text banner instead; Normal shows nothing.
					spriteBatch.Draw(itemTextTextures[selectedItem], new Rectangle(128, 232, 1024, 256), Color.White);
				}
			}
			
			base.Draw(spriteBatch);
		}
	}
}
