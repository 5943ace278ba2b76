/*
 * Loads the level definitions from sixteen text files into a static array that the game reads by
 * zero-based index. Each level holds medal thresholds and a list of shots; each shot has a wind
 * strength, a layout texture name and marker locations parsed from space-separated lines.
 * LoadLevels must run once before GetLevel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Lutas.GUI;

namespace PenaltyShootout
{
    public class ShotLocation
    {
        public int Type { get; set; }
        public Vector3 Location { get; set; }
    }
    /// <summary>
    /// ShotLocations is null on a default instance and must be set before AddShotLocation is
    /// called.
    /// </summary>
    public struct ShotData
    {
        public string Name;
        public float WindStrength;
        public string LayoutTexture;
        public List<ShotLocation> ShotLocations;

        /// <summary>
        /// Splits on single spaces: token 1 is the type and tokens 2 and 3 are x and z, with token
        /// 0 ignored. For example "Marker 2 3.5 10" gives type 2 at (3.5, 0, -30). Numbers parse
        /// with the current culture.
        /// </summary>
        public void AddShotLocation(string text)
        {
            string[] data  = text.Split(' ');
            int type = int.Parse(data[1]);
            float x = float.Parse(data[2]), z = float.Parse(data[3]);
            ShotLocations.Add(new ShotLocation()
            {
                Type = type,
                Location = new Vector3(x, 0, -40 + z)
            });
        }
    }
    public struct LevelData
    {
        public string Name;
        public string Description;
        public string Image;
        public ShotData[] Shots;
        public int GoldValue;
        public int SilverValue;
        public int BronzeValue;
        public int Index;

        /// <summary>
        /// Checks the highest medal first, assuming Gold &gt;= Silver &gt;= Bronze. For example,
        /// with thresholds 300/200/100, a score of 250 yields Silver and 50 yields None.
        /// </summary>
        public SpinCoin.CoinType UnlockedMedal(int score)
        {
            if (score >= GoldValue) return SpinCoin.CoinType.Gold;
            if (score >= SilverValue) return SpinCoin.CoinType.Silver;
            if (score >= BronzeValue) return SpinCoin.CoinType.Bronze;
            return SpinCoin.CoinType.None;
        }
    }
    public class GameLevels
    {
        public const int NumLevels = 16;

        static LevelData[] Levels;

        public static LevelData GetLevel(int level)
        {
            // Indexes from 0 with no range check; it throws before LoadLevels has run or for
            // indexes outside 0 to 15.
            return Levels[level];
        }

        /// <summary>
        /// Reads name, image, description, gold, silver and bronze thresholds, then the shot count.
        /// Each shot then reads a wind line and a layout line, followed by marker lines.
        /// </summary>
        static LevelData LoadLevel(string filename)
        {
            LevelData data = new LevelData();
            using (Stream stream = TitleContainer.OpenStream(filename))
            using (StreamReader reader = new StreamReader(stream))
            {
                string line = "";
                data.Name = reader.ReadLine();
                data.Image = reader.ReadLine();
                data.Description = reader.ReadLine();
                data.GoldValue = int.Parse(reader.ReadLine());
                data.SilverValue = int.Parse(reader.ReadLine());
                data.BronzeValue = int.Parse(reader.ReadLine());
                int numShots = int.Parse(reader.ReadLine());
                data.Shots = new ShotData[numShots];
                for (int i = 0; i < numShots; ++i)
                {
                    data.Shots[i] = new ShotData()
                    {
                        WindStrength = float.Parse(reader.ReadLine()),
                        LayoutTexture = reader.ReadLine(),
                    };
                    data.Shots[i].ShotLocations = new List<ShotLocation>();
                    // The first line after the layout is always taken as a location. Later lines
                    // are added while they contain "Marker"; the first line that does not is
                    // consumed and dropped, ending that shot.
                    line = reader.ReadLine();
                    do
                    {
                        data.Shots[i].AddShotLocation(line);
                        line = reader.ReadLine();
                    } 
                    while (!reader.EndOfStream && line.Contains("Marker"));
                }

                // The loop also stops when the read that reaches end of stream returns the last
                // line, before that line is added. That line is added here to the final shot.
                if (!string.IsNullOrEmpty(line))
                {
                    data.Shots[numShots - 1].AddShotLocation(line);
                }
            }

            return data;
        }

        public static void LoadLevels(ContentManager content)
        {
            Levels = new LevelData[NumLevels];
            for (int i = 0; i < NumLevels; ++i)
            {
                // For example i = 0 opens Levels\Level1.txt under the content root, while Index
                // stays 0-based.
                string filename = Path.Combine(content.RootDirectory, "Levels\\Level" + (i + 1) + ".txt");
                Levels[i] = LoadLevel(filename);
                Levels[i].Index = i;
            }
        }
    }
}
