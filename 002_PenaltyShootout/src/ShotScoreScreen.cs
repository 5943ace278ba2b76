/*
 * Runs the score tally shown after a shot. The caller resets the screen, adds named bonus entries
 * with AddScore and sets Result. Update then counts each entry up in turn, and Draw lists up to
 * five rows with a running total. Each ScoreDisplay moves through Inactive, SpinUp,
 * StartColourFade and End, but the screen only promotes the entry at activeScore, so entries count
 * strictly one after another. A second index, activeScaleScore, trails behind and plays the shared
 * static ScaleScore pulse on each entry that has begun counting. When every entry has been scaled,
 * the A button appears, and a MenuConfirm press sets Finished for the caller to poll.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Lutas;
using Lutas.GUI;
using System.Collections.Generic;
using System.Linq;
using Lutas.Helpers;

namespace PenaltyShootout
{
    public class ShotScoreScreen : Lutas.GUI.Screen
    {
        public bool Finished { get; private set; }
     
        Texture2D texBG, texMultiplier;
        SpriteFont font;
        Rectangle bgRect;
        ScoreText scoreText;
        
        /// <summary>
        /// Index of the one entry allowed to count up. Every entry before it has reached End.
        /// </summary>
        int activeScore;
        
        Texture2D texGoal, texMiss, texScoreText;
        Rectangle target;
        /// <summary>
        /// Chooses which banner Draw shows. None draws neither.
        /// </summary>
        public  ResultType Result { get; set; }

        PulseButton button;
        Pulse resultTop, resultBottom;

        public ShotScoreScreen(ScoreText scoreText)
            : base("ShotScoreScreen")
        {
            this.scoreText = scoreText;
        }

        public override bool AcceptDefaultBackButton
        {
            get
            {
                return false;
            }
        }

        public override void LoadContent(ContentManager content)
        {
            texBG = content.Load<Texture2D>("Menu\\Scoring\\ScoreScreenBG");
            texMultiplier = content.Load<Texture2D>("Menu\\Scoring\\DigitsB_X");
            texGoal = content.Load<Texture2D>("Menu\\Scoring\\scoregoal");
            texMiss = content.Load<Texture2D>("Menu\\Scoring\\scoremiss");
            texScoreText = content.Load<Texture2D>("Menu\\Text\\shotresult");
            font = content.Load<SpriteFont>("Scoring");

            // Centres the background horizontally and sits it on the bottom edge of a fixed
            // 1280x720 layout.
            bgRect = new Rectangle(
                1280 / 2 - texBG.Width / 2, 
                720 - texBG.Height, 
                texBG.Width, 
                texBG.Height);

            // target takes the goal texture's size and sits directly above the background.
            int w = texGoal.Width;
            int h = texGoal.Height;
            target = new Rectangle(
                bgRect.Center.X - w / 2,
                bgRect.Top - h,
                w, h);

            // Two looping pulse tracks: resultTop moves around targetTop and resultBottom around the
            // background top. They are advanced with elapsed milliseconds in Update, and Draw
            // reads their values to set target's top and height.
            int targetTop = bgRect.Top - h + 30;
            int backgroundTop = bgRect.Top;
            resultTop = new Pulse(targetTop);
            resultTop.AddLoopLabel();
            resultTop.AddAction(Pulse.ActionType.Pulse, 0, targetTop + h / 2);
            resultTop.AddAction(Pulse.ActionType.Pulse, 200, targetTop + h / 2);
            resultTop.AddAction(Pulse.ActionType.Pulse, 400, targetTop - 20);
            resultTop.AddAction(Pulse.ActionType.Pulse, 400, targetTop);
            resultTop.AddAction(Pulse.ActionType.Pulse, 100, targetTop + h / 2);
            resultTop.AddLoop();
            resultBottom = new Pulse(backgroundTop);
            resultBottom.AddLoopLabel();
            resultBottom.AddAction(Pulse.ActionType.Pulse, 0, backgroundTop);
            resultBottom.AddAction(Pulse.ActionType.Hold, 250, backgroundTop);
            resultBottom.AddAction(Pulse.ActionType.Pulse, 350, backgroundTop + 20);
            resultBottom.AddAction(Pulse.ActionType.Pulse, 200, backgroundTop - 60);
            resultBottom.AddAction(Pulse.ActionType.Pulse, 300, backgroundTop);
            resultBottom.AddLoop();

            // Centred, 20 px above the background. It stays hidden until every entry has been
            // scaled.
            button = base.AddPulseButton(
                PulseButton.Button.A,
                new Vector2(1280 / 2, bgRect.Top - 20));

            base.LoadContent(content);
        }

        /// <summary>
        /// Entries accumulate across AddScore calls, so this must run before the screen is reused
        /// for another shot. It also hides the button and clears Finished.
        /// </summary>
        public void Reset()
        {
            activeScore = 0;
            activeScaleScore = 0;
            lstScores.Clear();
            button.Visible = false;
            Finished = false;
        }
        /// <summary>
        /// Zero scores are dropped, so they never take a row or hold up the sequence. The text is
        /// upper-cased once, here.
        /// </summary>
        public void AddScore(string text, int score)
        {
            if (score == 0)
                return;
            lstScores.Add(new ScoreDisplay()
            {
                destScore = score,
                displayText = new NoAllocString(text.ToUpper()),
                rotationDest = 0.007853982f,
                scale = 1,
                state = ScoreDisplay.State.Inactive,
            });
        }
        /// <summary>
        /// Sums curScore, so while an entry is mid-count only its partial value is included.
        /// </summary>
        public int GetActiveScoreTotals()
        {
            return lstScores.Sum(i => i.curScore);
        }

        public override void Update(GameTime gameTime)
        {
            // Holding MenuConfirm triples the time fed to every animation, which fast-forwards the
            // whole tally.
            float elapsedMillis = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (DefaultInput.ButtonHeld(Lutas.SimpleInput.KeyAction.MenuConfirm))
                elapsedMillis *= 3;

            lstScores.ForEach(i => i.Update(elapsedMillis));
            // Only the entry at activeScore is advanced. An Inactive entry is started; one that
            // has reached End is added to totalScore and the index moves on. The next entry starts
            // on the following frame.
            if (activeScore < lstScores.Count)
            {
                if (lstScores[activeScore].state == ScoreDisplay.State.Inactive)
                    lstScores[activeScore].state = ScoreDisplay.State.SpinUp;
                else if (lstScores[activeScore].state == ScoreDisplay.State.End)
                {
                    totalScore += lstScores[activeScore].destScore;
                    activeScore++;
                }
            }
            resultTop.Update(elapsedMillis);
            resultBottom.Update(elapsedMillis);
            // The scale pulse waits until its entry shows a nonzero count, then runs to completion
            // before moving to the next entry. Because ScaleScore is static, its progress is
            // shared by every instance.
            if (activeScaleScore < lstScores.Count)
            {
                lstScores[activeScaleScore].scale = ScoreDisplay.ScaleScore.Value;
                if (lstScores[activeScaleScore].curScore > 0)
                {
                    ScoreDisplay.ScaleScore.Update(elapsedMillis);
                    if (ScoreDisplay.ScaleScore.Completed)
                    {
                        activeScaleScore++;
                        ScoreDisplay.ScaleScore.Reset();
                    }
                }
            }
            else
            {
                // Reached only once every entry has been scaled. With an empty list this happens
                // at once, so the button shows immediately.
                button.Visible = true;
                if (DefaultInput.ButtonPressed(Lutas.SimpleInput.KeyAction.MenuConfirm))
                {
                    SoundManager.instance.PlaySound("MenuConfirm");
                    button.Visible = false;
                    Finished = true;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texBG, bgRect, Color.White);

            // Every entry uses a 38.5 px row slot and counts toward the five-row limit even while
            // its count is still zero. Rows therefore keep fixed positions, and a sixth entry is
            // never drawn.
            int numScoresDisplayed = 0, MaxScoresToDisplay = 5;
            float yHeight = 28;
            lstScores.ForEach(i =>
                {
                    if (numScoresDisplayed < MaxScoresToDisplay && i.curScore > 0)
                    {
                        spriteBatch.DrawString(font, i.displayText.ToString(),
                            new Vector2(
                                bgRect.Left + 280,
                                bgRect.Top + yHeight + 10),
                            Color.Black);

                        // Ramps from 0 to 1 over the first half of the count, then holds. For
                        // example, 30 of 100 gives 0.6, which is passed on as 0.42.
                        float value = (float)i.curScore / (float)i.destScore * 2;
                        if (value > 1)
                            value = 1;

                        scoreText.Draw(spriteBatch,
                            i.curScore, new Rectangle(
                                bgRect.Right - 240,
                                bgRect.Top + (int)yHeight,
                                200,
                                20), ScoreText.Alignment.Right, i.colour, value * 0.7f);
                    }
                    ++numScoresDisplayed;
                    yHeight += 38.5f;
                });
            switch (Result)
            {
                case ResultType.Goal:
                    target.Y = (int)resultTop.Value;
                    target.Height = (int)(resultBottom.Value - resultTop.Value);
                    spriteBatch.Draw(texGoal, new Vector2(220, 250), Color.White);
                    break;
                case ResultType.Miss:
                    target.Y = ((int)resultTop.Value / 3) + 50;
                    target.Height = (int)((resultBottom.Value - target.Y) / 2);
                    spriteBatch.Draw(texMiss, new Vector2(220, 250), Color.White);                    
                    break;
                default: break;
            }
            spriteBatch.Draw(texScoreText, new Vector2(370,580), Color.White);
            // The running total is the full value of each finished entry plus the partial count of
            // the active one. For example, entries of 100 and 50, with the second at 20, show 120.
            int sum = 0;
            for (int i = 0; i < lstScores.Count && i < activeScore; ++i)
                sum += lstScores[i].destScore;

            int activeBonus = activeScore < lstScores.Count ? lstScores[activeScore].curScore : 0;

            scoreText.Draw(spriteBatch, sum + activeBonus,
                new Rectangle(bgRect.Right - 240, 570, 200, 20), ScoreText.Alignment.Right, Color.White);
            base.Draw(spriteBatch);
        }

        /// <summary>
        /// Per-row counter state. Fields are public so the screen can drive state and scale
        /// directly.
        /// </summary>
        public class ScoreDisplay
        {
            public State state;
            public int destScore, curScore;
            public NoAllocString displayText;
            public Color colour;
            public float rotation, rotationDest, scale;
            float elapsedTime;

            /// <summary>
            /// Shared scale pulse: dips to 0.75, rises to 1.1, holds, then settles back through
            /// 0.75 to 1.
            /// </summary>
            public static Pulse ScaleScore;
            static ScoreDisplay()
            {
                ScaleScore = new Pulse(0);
                ScaleScore.AddAction(Pulse.ActionType.Pulse, 250, 0.75f);
                ScaleScore.AddAction(Pulse.ActionType.Pulse, 250, 1.1f);
                ScaleScore.AddAction(Pulse.ActionType.Hold, 125, 0);
                ScaleScore.AddAction(Pulse.ActionType.Pulse, 250, 0.75f);
                ScaleScore.AddAction(Pulse.ActionType.Pulse, 250, 1f);
            }

            public enum State
            {
                Inactive,
                SpinUp,
                StartColourFade,
                Scale,
                End
            }

            public void Update(float elapsedMillis)
            {
                switch (state)
                {
                    case State.SpinUp:
                        {
                            elapsedTime += elapsedMillis;
                            // The count-up duration grows with the square root of the target: 100
                            // takes 250 ms and 10000 takes 2500 ms. Within that span, curScore
                            // rises linearly with elapsed time.
                            var sqrt = (float)Math.Sqrt(destScore);
                            var scaleTime = sqrt / 100 * 2500;
                            curScore = (int)(elapsedTime / scaleTime * destScore);
                            float scoreDataT = 1f;
                            if (destScore > 0)
                                scoreDataT = (float)curScore / (float)destScore;

                            // The colour starts dark red at zero and brightens. Red saturates at
                            // half the count, and all channels reach full once the count
                            // completes.
                            colour = new Color(0.5f + scoreDataT, scoreDataT, scoreDataT);

                            // Clamps the overshoot from the last frame before moving on.
                            if (curScore >= destScore)
                            {
                                curScore = destScore;
                                state = State.StartColourFade;
                            }
                        }
                        break;
                    // This state lasts a single update: it forces white and ends, which lets the
                    // screen advance on its next Update.
                    case State.StartColourFade:
                        {
                            colour = Color.White;
                            state = State.End;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        public enum ResultType
        {
            None,
            Goal,
            Miss
        }

        List<ScoreDisplay> lstScores = new List<ScoreDisplay>();
        Random rnd = new Random();
        int activeScaleScore;

        int totalScore;
    }
}
