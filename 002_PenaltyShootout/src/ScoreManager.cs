/*
 * Collects the points earned during one kick, shows each award as a floating bubble, and at the
 * end of the kick passes per-category totals to a score screen before adding them to a running
 * total. Callers run StartShot, then any number of AddScore calls, then EndShot. Update then moves
 * the state from DisplayShotScore to Finished to Idle, adding ShotScore to TotalScore once.
 * Initialize must run first, because it builds the bubble pool and the two standing scores that
 * StartShot puts back into the list. Twenty bubbles are shared: the last two belong to air time
 * and crowd surf, and the rest are handed out in a cycle.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Lutas;
using Lutas.GUI;
using JigLibX.Physics;

namespace PenaltyShootout
{
    public class ScoreManager : DrawableGameComponent
    {
        /// <summary>
        /// Idle is the default value, so State is Idle until StartShot sets AddingScores; Update
        /// acts only on DisplayShotScore and Finished.
        /// </summary>
        public enum GameState
        {
            Idle,
            AddingScores,
            DisplayShotScore,
            DisplayTotalScore,
            Finished
        }

        public enum ScoreType
        {
            AirTime,
            BoxHit,
            BallBounce,
            BalloonPopped,
            HitThePost,
            ItsGood,
            WindBonus,
            InTheStands,
            PerfectShot,
            BonusScore
        }

        private const int MaxBubbles = 20;
        /// <summary>
        /// The top two pool slots (indices 18 and 19) are kept for air time and crowd surf, so
        /// transient scores cycle through indices 0 to 17.
        /// </summary>
        private const int NumStaticBubbles = 2;

        
        public GameState State { get; private set; }


        GUIManager gui;

        ScoreText scoreText;

        BubbleBoard[] scoreBubbles;

        /// <summary>
        /// A list of scores added this round
        /// </summary>
        List<Score> lstScores = new List<Score>(25);

        /// <summary>
        /// Air time and crowd surf each keep one Score object for the whole game; StartShot zeroes
        /// them and re-adds them to the list, and repeated awards accumulate into them.
        /// </summary>
        Score airTimeScore;
        Score inTheStandsScore;

        /// <summary>
        /// The total score
        /// </summary>
        public int TotalScore { get; private set; }

        /// <summary>
        /// The score for this set of shots
        /// </summary>
        public int ShotScore { get; private set; }

        ShotScoreScreen shotscoreScreen;

        /// <summary>
        /// Next pool index for a transient score; it is never reset between shots, so each shot
        /// continues from where the previous one stopped.
        /// </summary>
        int curBubble = 0;

        SimpleInput input;

        Camera camera;

        public class Score
        {
            public ScoreType type { get; private set; }
            public int value { get; private set; }
            public BubbleBoard bubble { get; private set; }

            /// <summary>
            /// Body the bubble follows; while this is not null, Update copies its Position into the
            /// bubble every frame.
            /// </summary>
            public Body attached;

            public Score(ScoreType type, BubbleBoard bubble)
            {
                this.type = type;
                this.bubble = bubble;
            }

            /// <summary>
            /// Accumulates rather than replaces and refreshes the bubble text with the new total:
            /// awards of 100 then 50 leave value 150 and the bubble showing 150.
            /// </summary>
            public void AddScore(int score)
            {
                this.value += score;
                bubble.Text.FormatScore(this.value);
            }

            /// <summary>
            /// Clears only the value; the bubble text keeps its last number until the next
            /// AddScore.
            /// </summary>
            public void ResetScore()
            {
                this.value = 0;
            }
        }

        public ScoreManager(Game game, ScoreText scoreText, Camera camera, SimpleInput input)
            : base(game) 
        {
            this.camera = camera;
            this.input = input;

            this.scoreText = scoreText;
        }

        public override void Initialize()
        {
            scoreBubbles = new BubbleBoard[MaxBubbles];
            for (int i = 0; i < MaxBubbles; i++)
            {
                // Every bubble is registered as a game component here and removed in Dispose; the
                // air time entry below restyles the existing last bubble through a nested
                // initializer instead of replacing it.
                scoreBubbles[i] = new BubbleBoard(Game, camera, new Rectangle(0, 0, 75, 40)) { ForeColour = Color.Yellow, BackgroundColour = Color.Blue };
                Game.Components.Add(scoreBubbles[i]);
            }

            //Add the air time and crowd surf scores
            airTimeScore = new Score(ScoreType.AirTime, scoreBubbles[MaxBubbles - 1]) { bubble = { BackgroundColour = Color.GreenYellow, Offset = new Vector3(80, 20, 0) } };

            // Crowd surf takes the second-to-last bubble and keeps the default yellow-on-blue
            // styling.
            inTheStandsScore = new Score(ScoreType.InTheStands, scoreBubbles[MaxBubbles - 2]);

            // Added as a game component and removed in Dispose; Draw also calls gui.Draw itself,
            // but only while the breakdown is on display.
            Game.Components.Add(gui = new GUIManager(Game, input));
            gui.SetTransition(new SlideVerticalTransition(Game, 3, true));

            gui.Add(new Menu.BlankScreen());
            // Screens are reached later by name: EndShot moves to the score screen and Update
            // moves back to the blank one.
            gui.Add(shotscoreScreen = new ShotScoreScreen(scoreText));

            base.Initialize();
        }

        protected override void LoadContent()
        {            
            base.LoadContent();
        }

        /// <summary>
        /// Prepares the manager for a set of shots/penalty round
        /// </summary>
        public void StartShot()
        {
            // Resets only per-shot data; TotalScore is left alone, so it carries across shots.
            State = GameState.AddingScores;

            ShotScore = 0;

            airTimeScore.ResetScore();

            inTheStandsScore.ResetScore();

            shotscoreScreen.Reset();            
            // The list is emptied and the two standing scores are re-added, so GetScoreValue and
            // ContainsScoreType always see them, even at zero.
            lstScores.Clear();

            lstScores.Add(airTimeScore);
            lstScores.Add(inTheStandsScore);
        }

        /// <summary>
        /// Overload for scores that do not follow a physics body.
        /// </summary>
        public void AddScore(ScoreType type, int score, Vector3 position)
        {
            AddScore(type, score, position, null);
        }

        /// <summary>
        /// Adds a score of the specified type
        /// </summary>
        /// <param name="type"></param>
        /// <param name="score"></param>
        public void AddScore(ScoreType type, int score, Vector3 position, Body body)
        {
            // Air time and crowd surf accumulate into their standing entries and move their bubble
            // to the latest position; every other type gets a new entry on each call, so three box
            // hits make three entries that GetScoreValue later sums.
            switch (type)
            {
                case ScoreType.AirTime:
                    // The bubble is shown on the first award after a reset, while the value is
                    // still zero.
                    if (airTimeScore.value == 0) airTimeScore.bubble.Show();
                    airTimeScore.AddScore(score);
                    airTimeScore.bubble.WorldPos = position;
                    break;
                case ScoreType.InTheStands:
                    if (inTheStandsScore.value == 0) inTheStandsScore.bubble.Show();
                    inTheStandsScore.AddScore(score);
                    inTheStandsScore.bubble.WorldPos = position;
                    break;
                case ScoreType.BoxHit:
                case ScoreType.BallBounce:
                case ScoreType.BalloonPopped:
                case ScoreType.HitThePost:
                case ScoreType.ItsGood:
                case ScoreType.WindBonus:
                case ScoreType.PerfectShot:
                case ScoreType.BonusScore:
                    // Takes the next pool bubble; after 18 transient scores the index wraps to 0,
                    // and the earlier entry's bubble is reused and shows the newest value.
                    var s = new Score(type, scoreBubbles[curBubble]);
                    s.AddScore(score);
                    s.attached = body;
                    s.bubble.WorldPos = position;
                    s.bubble.Show();
                    this.lstScores.Add(s);

                    curBubble++;
                    if (curBubble >= (MaxBubbles - NumStaticBubbles)) curBubble = 0;
                    break;
            }
        }

        /// <summary>
        /// Sums every entry of the type; a type with no entries gives 0.
        /// </summary>
        private int GetScoreValue(ScoreType type)
        {
            return lstScores.Where(i => i.type == type).Sum(i => i.value);
        }

        /// <summary>
        /// True once any entry of the type exists, whatever its value; after StartShot this is
        /// always true for AirTime and InTheStands.
        /// </summary>
        public bool ContainsScoreType(ScoreType type)
        {
            return lstScores.FirstOrDefault(i => i.type == type) != null;
        }



        public void EndShot()
        {           
            //Show the score screen           
            gui.MoveTo("ShotScoreScreen");

            int itsgood = GetScoreValue(ScoreType.ItsGood);
            // A goal is any positive It's Good total; zero or negative counts as a miss.
            if (itsgood > 0)
            {
                shotscoreScreen.Result = ShotScoreScreen.ResultType.Goal;
            }
            else
            {
                shotscoreScreen.Result = ShotScoreScreen.ResultType.Miss;
            }

            shotscoreScreen.AddScore("It's Good!", itsgood);                        
            shotscoreScreen.AddScore("Air Time", GetScoreValue(ScoreType.AirTime));
            shotscoreScreen.AddScore("Boxy Bonus", GetScoreValue(ScoreType.BoxHit));
            shotscoreScreen.AddScore("Bouncy", GetScoreValue(ScoreType.BallBounce));
            shotscoreScreen.AddScore("Balloon!", GetScoreValue(ScoreType.BalloonPopped));
            shotscoreScreen.AddScore("Off the Post", GetScoreValue(ScoreType.HitThePost));
            shotscoreScreen.AddScore("Bonus Score", GetScoreValue(ScoreType.BonusScore));

            // If they scored, add wind bonus
            if (itsgood > 0)
            {
                // The bands use strict comparisons: 1500 reads Gale Force, exactly 1000 reads
                // Strong Breeze, and exactly 50 reads Pretty Calm.
                var windBonus = GetScoreValue(ScoreType.WindBonus);
                if (windBonus > 2000) shotscoreScreen.AddScore("Hurricane", windBonus);
                else if (windBonus > 1000) shotscoreScreen.AddScore("Gale Force", windBonus);
                else if (windBonus > 500) shotscoreScreen.AddScore("Strong Breeze", windBonus);
                else if (windBonus > 50) shotscoreScreen.AddScore("Gentle Breeze", windBonus);
                else shotscoreScreen.AddScore("Pretty Calm", windBonus);
            }

            shotscoreScreen.AddScore("Crowd Surf", GetScoreValue(ScoreType.InTheStands));
            

            // Calculate the shot score
            ShotScore = 0;            
            // ShotScore sums the value of every entry in the list, of every type.
            lstScores.ForEach(i => ShotScore += i.value);
            HideScoringBubbles();
            // Update watches this state to learn when the score screen has finished.
            State = GameState.DisplayShotScore;
        }

        public int GetActiveTotalScore()
        {
            // While the score screen is still counting, its running totals are added so a
            // displayed total climbs during the breakdown; afterwards only TotalScore is returned.
            if (this.shotscoreScreen.Finished) return TotalScore;
            else return TotalScore + this.shotscoreScreen.GetActiveScoreTotals();
        }


        private void HideScoringBubbles()
        {
            for (int i = 0; i < MaxBubbles; i++)
            {
                scoreBubbles[i].Hide();
            }            
        }
        

        protected override void Dispose(bool disposing)
        {
            // Removes the components that Initialize registered.
            foreach (var bb in scoreBubbles) Game.Components.Remove(bb);
            Game.Components.Remove(gui);
            base.Dispose(disposing);
        }

        public override void Update(GameTime gameTime)
        {
            // Finished lasts one Update: the shot score is added to TotalScore there and the state
            // drops to Idle, so each EndShot adds ShotScore exactly once.
            switch (State)
            {
                case GameState.DisplayShotScore:
                    if (shotscoreScreen.Finished)
                    {
                        //Finished showing shot score, go back to blank screen
                        gui.MoveTo("Blank");
                        State = GameState.Finished;
                    }
                    break;
                case GameState.Finished:
                    HideScoringBubbles();
                    TotalScore += ShotScore;
                    State = GameState.Idle;
                    break;
            }

            // Update the positions of the bubbles
            lstScores.ForEach(i =>
                {
                    // Only transient scores given a body track it; the standing scores keep the
                    // position set by AddScore.
                    if (i.attached != null)
                    {
                        i.bubble.WorldPos = i.attached.Position;
                    }
                });

            base.Update(gameTime);
        }

        public void DrawBubbles()
        {
            // Kept separate from Draw, so bubbles are drawn only when the caller invokes this.
            for (int i = 0; i < MaxBubbles; i++)
            {
                scoreBubbles[i].Draw();
            }
        }

        /// <summary>
        /// Also draws the score total
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            //Draw the Gui and score totals
            if (State == GameState.DisplayShotScore)
            {                
                // The score screen is drawn only while the breakdown is on display.
                gui.Draw(gameTime);
            }

            base.Draw(gameTime);
        }
    }

}
