/*
 * Plays the animated title sequence. On the first Update it bursts 200 confetti particles from the
 * screen centre, then slides four title images into place one after another. Once all four have
 * arrived, it adds a Start button and waits for Select before moving to the MainMenu screen. The
 * State value drives Update, and curItem tracks which image is moving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lutas.GUI;
using Lutas;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout.Menu
{
    public class StartScreen : Screen
    {
        /// <summary>
        /// One title image: where it is drawn now, where it ends, and how many milliseconds remain
        /// in its slide.
        /// </summary>
        struct TextItem
        {
            public Vector2 pos;
            public Vector2 dest;
            public Texture2D texture;
            public float TimeLeft;
        }
        enum State
        {
            Begin,
            TitleEntrance,
            PressStart
        }
        private const float TransitionTime = 400f;
        private State state;
        /// <summary>
        /// The images animate in index order: the ball at 0, then the avatar, field and goal.
        /// LoadContent uses State.TitleEntrance (1) only as an index base.
        /// </summary>
        TextItem[] items = new TextItem[4];
        private PulseButton pressStartButton;
        Random rnd = new Random();
        private int curItem;
        private Game game;
        private Particles particles;
        public override bool AcceptDefaultBackButton { get { return false; } }

        public StartScreen(Game game)
            : base("StartScreen")
        {
            this.state = State.Begin;
            this.game = game;
        }

        public override void LoadContent(ContentManager content)
        {
            items[(int)State.TitleEntrance] = new TextItem
            {
                dest = new Vector2(514, 118),
                pos = new Vector2(514, -50),
                texture = content.Load<Texture2D>("Menu//AFGTitle_Avatar"),
                TimeLeft = TransitionTime
            };
            items[(int)State.TitleEntrance + 1] = new TextItem
            {
                dest = new Vector2(574, 162),
                pos = new Vector2(1400, 162),
                texture = content.Load<Texture2D>("Menu//AFGTitle_Field"),
                TimeLeft = TransitionTime
            };
            items[(int)State.TitleEntrance + 2] = new TextItem
            {
                dest = new Vector2(500, 260),
                pos = new Vector2(500, 1000),
                texture = content.Load<Texture2D>("Menu//AFGTitle_Goal"),
                TimeLeft = TransitionTime
            };
            items[0] = new TextItem
            {
                dest = new Vector2(390, 165),
                pos = new Vector2(-530, 170),
                texture = content.Load<Texture2D>("Menu//AFGTitle_Ball"),
                TimeLeft = TransitionTime
            };
            // Shifts both the start and the end of every image by the same amount, moving the
            // whole title up and to the left.
            for (int i = 0; i < 4; i++)
            {
                items[i].dest -= new Vector2(22, 12);
                items[i].pos -= new Vector2(22, 12);
            }
            game.Components.Add(particles = new Particles(game, new Lutas.StaticCamera(),
                content.Load<Texture2D>("Menu/Confetti"), 1, 3f, 500));
            particles.Initialize();
            particles.RotationEnabled = true;
            particles.AllowTintColour = true;
            // base class
            base.LoadContent(content);
            SoundManager.instance.PlayMenuMusic();
        }

        public override void OnResume()
        {
            pressStartButton = AddPulseButton(PulseButton.Button.Start_Button,
                new Vector2(640, 500));
            base.OnResume();
        }
        /// <summary>
        /// Takes out of the game the confetti component that LoadContent added.
        /// </summary>
        public override void OnLeave()
        {
            game.Components.Remove(particles);
            base.OnLeave();
        }
        /// <summary>
        /// Each image takes TransitionTime (400 ms). When its time runs out it is snapped to dest
        /// and the next image starts.
        /// </summary>
        private void UpdateTitleEntrance(GameTime gameTime)
        {
            if (curItem >= 4)
            {
                game.Components.Add(pressStartButton = new PulseButton(game, PulseButton.Button.Start_Button,
                   PulseButton.StandardActions, new Vector2(640, 500)));
                state = State.PressStart;
                return;
            }
            items[curItem].TimeLeft -= (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (items[curItem].TimeLeft <= 0)
            {
                items[curItem].pos = items[curItem].dest;
                curItem++;
            }
            else
            {
                // Lerp starts each frame from the position already moved, so the image closes a
                // growing share of the remaining gap. Example: 100 ms in, it covers a quarter of
                // what is left, and the snap above finishes the move.
                items[curItem].pos = Vector2.Lerp(items[curItem].pos, items[curItem].dest, (TransitionTime - (items[curItem].TimeLeft)) / TransitionTime);
            }
        }
        /// <summary>
        /// Called once, from the Begin state. Each particle gets a random velocity scaled by 200
        /// and a downward acceleration of 1000.
        /// </summary>
        private void CreateFireworkParticles(GameTime gameTime)
        {
            for (int j = 0; j < 200; j++)
            {
                var velocity = Lutas.ExtensionMethods.NextVector2(rnd, -3f, -5f, 3f, 1.5f) * 200f;
                var accelleration = new Vector2(0, 1000f);
                particles.AddParticle(new Vector2(640, 360), velocity,
                    accelleration, gameTime, 740f);
            }
        }
        public override void Update(GameTime gameTime)
        {
            switch (state)
            {
                case State.Begin:
                    CreateFireworkParticles(gameTime);
                    state = State.TitleEntrance;
                    break;
                case State.TitleEntrance:
                    UpdateTitleEntrance(gameTime);
                    break;
                case State.PressStart:
                    if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.Select))
                    {
                        // The Start button component is removed before the screen changes, so it
                        // is not left in game.Components.
                        game.Components.Remove(pressStartButton);
                        Manager.MoveTo("MainMenu");
                    }
                    break;
                default:
                    break;
            }
            base.Update(gameTime);
        }
        public override void Draw(SpriteBatch spriteBatch)
        {
            // Items that have not animated yet are still drawn, at their start positions.
            foreach (var item in items)
            {
                spriteBatch.Draw(item.texture, item.pos, Color.White);
            }
            base.Draw(spriteBatch);
        }

    }
}
