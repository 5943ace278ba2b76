/*
 * A plain data record for one participant, with identity, controller, avatar, input, a score
 * manager and shot outcomes, and no behaviour of its own.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;
using Lutas;


namespace PenaltyShootout
{
    public class Player
    {
        public bool Enabled;
        public string Name;
        public string PlayerNumber;

        public int ControllerID;

        public int PlayerNo;
        public int Index;

        public Avatar Avatar;
        public SimpleInput Input;

        /// <summary>
        /// TotalScore on this manager is the value that carries between this player's shots.
        /// </summary>
        public ScoreManager score;

        /// <summary>
        /// Holds a list of success (true) and failures (false) for each shot
        /// </summary>
        public List<bool> lstShots;
    }
}
