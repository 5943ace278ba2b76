using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using PenaltyShootout;

namespace Tournament
{
    /// <summary>
    /// A team stands for a level: its name and its logo.
    /// </summary>
    public class Team
    {
        public string Name;
        public Texture2D LogoTexture;
    }

    /// <summary>
    /// The teams of the tournament, one for each level in GameLevels.
    /// </summary>
    public class Tournament
    {
        ContentManager content;

        public Tournament(ContentManager content)
        {
            this.content = content;
        }

        public IEnumerable<Team> GetTeams()
        {
            for (int i = 0; i < GameLevels.NumLevels; ++i)
            {
                LevelData level = GameLevels.GetLevel(i);
                yield return new Team() { Name = level.Name, LogoTexture = content.Load<Texture2D>("Logos\\TeamLogo_" + level.Image.Replace(" ", "")) };
            }
        }
    }
}
