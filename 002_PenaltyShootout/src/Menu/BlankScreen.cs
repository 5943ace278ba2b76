/*
 * A screen named "Blank" with no content of its own that reports false for
 * AcceptDefaultBackButton, declining the default back-button handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Lutas.GUI;

namespace PenaltyShootout.Menu
{
    public class BlankScreen : Screen
    {
        public BlankScreen()
            : base("Blank")
        {
        }

        public override bool AcceptDefaultBackButton
        {
            get
            {
                return false;
            }
        }
    }
}
