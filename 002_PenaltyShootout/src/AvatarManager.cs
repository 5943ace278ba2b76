/*
 * Holds one Avatar field per player, AvatarP1 and AvatarP2, beside a parameterless constructor,
 * StartGame and a per-frame Update whose bodies are all empty.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Lutas;
using Lutas.GUI;

namespace PenaltyShootout
{
    public class AvatarManager
    {
        Avatar AvatarP1;
        Avatar AvatarP2;

        public AvatarManager()
        {
        }

        public void StartGame()
        {
        }

        public void Update(GameTime gameTime)
        {
        }
    }
}
