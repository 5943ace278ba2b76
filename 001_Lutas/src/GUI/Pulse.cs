/*
 * Animates one float through a list of scripted actions that Update plays in order, advancing by
 * elapsed milliseconds and writing the eased result to Value. Each moving action eases from the
 * previous action's destination to its own, so the list acts as a chain of keyframes. A Loop jumps
 * back to the last LoopLabel added, and running past the last action sets Completed. Reset rewinds
 * to the start value but keeps the queued actions.
 */
namespace Lutas.GUI
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Xna.Framework;


    public class Pulse
    {
        /// <summary>
        /// The aliases share the underlying values of SmoothStep, Wait and Sine, so they behave
        /// exactly like those three.
        /// </summary>
        public enum ActionType{
            SmoothStep,
            Wait,
            LoopLabel,
            Loop,
            Set,
            Sine,
            LinearMove = SmoothStep,
            LinearTransformation = SmoothStep,
            Pause = SmoothStep,
            Goto = SmoothStep,
            Pulse = SmoothStep,
            Scale = SmoothStep,
            To = SmoothStep,
            Hold = Wait,
            Sin = Sine
        }

        /// <summary>
        /// Sentinel for curAction once the list is exhausted; -1 means no action has started yet.
        /// </summary>
        const int CompletedAction = -5;

        float prevLocation;
        float curActionTimeLeft;
        int loopLocation;

        public float Value { get; private set; }
        public bool Completed { get { return curAction == CompletedAction; } }

        List<SAction> actions = new List<SAction>();
        int curAction = -1;
        readonly float Start;

        public Pulse(float start)
        {
            prevLocation = start;
            Start = start;
        }

        public void AddAction(ActionType actionType, float duration, float destination)
        {
            if (actionType == Pulse.ActionType.LoopLabel)
                loopLocation = actions.Count;
            SAction action = new SAction();
            action.type = actionType; action.time = duration; action.destination = destination;
            actions.Add(action);
        }

        public void AddLoopLabel()
        {
            loopLocation = actions.Count;
            actions.Add(new SAction { type = ActionType.LoopLabel });
        }

        public void AddLoop()
        {
            actions.Add(new SAction { type = ActionType.Loop });
        }

        public void Reset()
        {
            Value = Start;
            prevLocation = Start;
            curAction = -1;
            curActionTimeLeft = 0;
        }

        public void Update(GameTime gameTime)
        {
            Update((float)gameTime.ElapsedGameTime.TotalMilliseconds);
        }

        public void Update(float milliseconds)
        {
            if (curAction != CompletedAction )
            {
                float prevTimeLeft = curActionTimeLeft;
                curActionTimeLeft -= milliseconds;

                // Leftover time carries across actions: with 70 ms left in a 100 ms step and 80 ms
                // elapsed, 10 ms passes into the next action, and any action shorter than the
                // remainder, such as a zero-length LoopLabel, is passed within this same call.
                while (curActionTimeLeft <= 0)
                {
                    milliseconds -= prevTimeLeft;

                    // SmoothStep, Set and Sine (values 0, 4 and 5) hand their destination on as
                    // the next start; Wait and the loop markers leave it unchanged.
                    if (curAction >= 0 && (actions[curAction].type == ActionType.SmoothStep || actions[curAction].type >= ActionType.Set))
                        prevLocation = actions[curAction].destination;

                    curAction++;

                    if (curAction == actions.Count)
                    {//end reached
                        curAction = CompletedAction;
                        return;
                    }
                    if (actions[curAction].type == ActionType.Loop)
                        curAction = loopLocation;

                    prevTimeLeft = actions[curAction].time;
                    curActionTimeLeft = actions[curAction].time - milliseconds;
                }

                float timeGone = actions[curAction].time - curActionTimeLeft;
                // The loop only exits with time left between zero and the action's length, so time
                // is positive here and percent lies in [0, 1).
                float percent = timeGone / actions[curAction].time;

                switch (actions[curAction].type)
                {
                    case ActionType.SmoothStep:
                        {
                            Value = MathHelper.SmoothStep(prevLocation, actions[curAction].destination, percent);
                        }
                        break;

                    case ActionType.Set:
                        Value = actions[curAction].destination;
                        break;

                    case ActionType.Sine:
                        // Sine over a quarter turn gives an ease-out: at percent 0.5 the value is
                        // about 71 percent of the way to the destination.
                        Value = MathHelper.Lerp(prevLocation, actions[curAction].destination, (float)Math.Sin(percent * MathHelper.PiOver2));
                        break;

                    default: break;
                }
            }
        }


        struct SAction
        {
            public ActionType type;
            public float time;
            public float destination;
        }
    }
}
