/*
 * Animates a text model whose meshes act as separate letters. Each letter rises from below, bobs
 * around the centre line for two seconds, then flies upward spinning faster. Once every letter has
 * finished, the component removes itself from the game and disposes. Update integrates the motion
 * in milliseconds and writes each letter's world matrix into its effect, which Draw then renders.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
	public class ShowText : DrawableGameComponent
	{
		enum State
		{
			Enter,
			Wait,
			Exit,
			Dead,
		}

		struct Letter
		{
			public Vector3 position;
			public Vector3 velocity;
			public Vector3 acceleration;
			public float rotationSpeed;
			public float rotation;
			public BasicEffect effect;
			public State state;
			public float exitTime;
		}

		const float LetterSpacing = 12.0f;
		const float LetterLifeTime = 2000.0f;
		const float InitialAcceleration = 0.00015f;

		private Model modelText;
		int numLetters;
		Letter[] letters;
		Random random = new Random();

		public ShowText(Game game, Model model) : base(game)
		{
			modelText = model;
		}

		public override void Initialize()
		{
			Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(25),
				this.Game.GraphicsDevice.Viewport.Width /
				this.Game.GraphicsDevice.Viewport.Height * 1.5f,
				1.0f, 250.0f);
			Matrix view = Matrix.CreateLookAt(
				new Vector3(0, 0, 135),
				Vector3.Zero, Vector3.Up);

			numLetters = modelText.Meshes.Count;
			letters = new Letter[numLetters];
			for (int i = 0; i != numLetters; ++i)
			{
				letters[i].effect = (modelText.Meshes[i].Effects[0] as BasicEffect);
				letters[i].effect.AmbientLightColor = Game1.vAmbient;
				letters[i].effect.DirectionalLight0.DiffuseColor = new Vector3(0.9f, 0.7f, 0.9f);
				letters[i].effect.DirectionalLight0.Direction = Game1.vLightDirection;
				letters[i].effect.DirectionalLight0.SpecularColor = new Vector3(0.5f,0.5f,0.5f);
				letters[i].effect.DirectionalLight0.Enabled = true;
				letters[i].effect.LightingEnabled = true;
				letters[i].effect.PreferPerPixelLighting = true;
				letters[i].effect.View = view;
				letters[i].effect.Projection = projection;
				// Spin lies between -0.005 and 0.005 radians per millisecond, and the upward
				// acceleration is jittered slightly so the letters arrive unevenly.
				letters[i].rotationSpeed = ((float)random.NextDouble() - 0.5f) / 100.0f;
				letters[i].velocity = Vector3.Zero;
				letters[i].acceleration = new Vector3(0, InitialAcceleration + (float)((random.NextDouble() - 0.5) * 0.00001), 0);
				// Letters sit 12 units apart: mesh 0 starts at X = -24 and mesh 2 at X = 0, both
				// at Y = -30.
				letters[i].position = new Vector3((i - 2) * LetterSpacing, -30, -10);
				letters[i].state = State.Enter;
				letters[i].effect.World = Matrix.CreateRotationY(letters[i].rotation) * Matrix.CreateTranslation(letters[i].position);
			}
			base.Initialize();
		}

		public override void Update(GameTime gameTime)
		{
			float dt = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
			float now = (float)gameTime.TotalGameTime.TotalMilliseconds;
			int dead = 0;

			for (int i = 0; i != numLetters; ++i)
			{
				letters[i].rotation += letters[i].rotationSpeed * dt;
				letters[i].rotation = MathHelper.WrapAngle(letters[i].rotation);
				letters[i].velocity += letters[i].acceleration * dt;
				letters[i].position += letters[i].velocity * dt;
				switch (letters[i].state)
				{
					case State.Enter:
						if (letters[i].position.Y > 0)
						{
							letters[i].state = State.Wait;
							letters[i].exitTime = now + LetterLifeTime;
						}
						break;
					case State.Wait:
						// Crossing Y = 0 while still accelerating away from it flips and doubles
						// the acceleration, up to a limit of 0.00075. For example, 0.00015 becomes
						// -0.0003, then 0.0006, then -0.00075, which keeps the letter bobbing.
						if (letters[i].position.Y > 0 && letters[i].acceleration.Y > 0)
						{
							letters[i].acceleration.Y = -letters[i].acceleration.Y * 2;
						}
						else if (letters[i].position.Y < 0 && letters[i].acceleration.Y < 0)
						{
							letters[i].acceleration.Y = -letters[i].acceleration.Y * 2;
						}
						letters[i].acceleration.Y = MathHelper.Clamp(letters[i].acceleration.Y, -0.00075f, 0.00075f);
						if (letters[i].exitTime < now)
						{
							// Leaving resets the acceleration upward with smaller jitter and
							// speeds the spin fivefold.
							letters[i].acceleration = new Vector3(0, InitialAcceleration + (float)((random.NextDouble() - 0.5) * 0.000005), 0);
							letters[i].rotationSpeed *= 5;
							letters[i].state = State.Exit;
						}
						break;
					case State.Exit:
						if (letters[i].position.Y > 30)
						{
							letters[i].state = State.Dead;
						}
						break;
					case State.Dead:
						// A letter is counted on the frame after it becomes Dead, so removal comes
						// one frame after the last letter passes Y = 30.
						++dead;
						break;
					default:
						break;
				}
				letters[i].effect.World = Matrix.CreateRotationY(letters[i].rotation) * Matrix.CreateTranslation(letters[i].position);
			}
			if (dead == numLetters)
			{
				// we delete the component since we no
				// longer need it 
				this.Game.Components.Remove(this);
				this.Dispose();
			}

			base.Update(gameTime);
		}

		public override void Draw(GameTime gameTime)
		{
			this.GraphicsDevice.BlendState = BlendState.Opaque;
			this.GraphicsDevice.DepthStencilState = DepthStencilState.None;
			foreach (ModelMesh mesh in modelText.Meshes)
			{
				mesh.Draw();
			}
			base.Draw(gameTime);
		}
	}
}
