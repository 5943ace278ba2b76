/*
 * Holds a start and a destination rectangle and a private three-value state that defaults to Idle.
 * Update switches on that state and does no work in any case, and Lerp returns false.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Lutas.GUI
{
    public class BlendItem
    {
        enum BlendState { 
            Idle,
            Moving,
            End
        }

        Rectangle start;
        Rectangle dest;
        /// <summary>
        /// Nothing in this class assigns it, so it keeps its default, Idle.
        /// </summary>
        BlendState State { get; set; }

        public BlendItem(Rectangle start, Rectangle dest)
        {
            this.start = start;
            this.dest = dest;
        }

        public void Update(float elapsedMillis)
        {
            switch (State)
            {
                case BlendState.Idle:
                    break;
                case BlendState.Moving:
                    break;
                case BlendState.End:
                    break;
            }
        }

        public bool Lerp(float elapsedMillis)
        {
            return false;
        }
    }
}
