/*
 * Builds, tracks and draws physics cubes grouped by CubeType in a dictionary of lists. Layout
 * helpers place cubes through AddCube, which creates each Cube with the texture for its type,
 * files it under that type and registers it with Game.Components. Clear must be called before any
 * cube is added, because the per-type lists are only created there. Initialize must load the
 * textures and TeamTexture must be set first, since each cube receives them when created. Reset,
 * IsStationary, IsExplosive and the draw methods then walk these lists.
 */
using System;  
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using JigLibX.Geometry;
using JigLibX.Physics;
using Lutas;
using Lutas.Extensions;

namespace PenaltyShootout
{
    public class Structure : DrawableGameComponent
    {
        Camera camera;
        /// <summary>
        /// After Clear this holds lists for Static, Dynamic, Explosive and Mystery; Gap and Empty
        /// cubes are filed under Static.
        /// </summary>
        Dictionary<CubeType, List<Cube>> listCubes = new Dictionary<CubeType, List<Cube>>();
        Texture2D texExplosive;
        Texture2D texMystery;
        Texture2D texStatic;
        Random rnd = new Random();
        /// <summary>
        /// Read as each cube is created, so changing it affects only cubes added afterwards.
        /// </summary>
        public float CubeMass { get; set; }

        public Texture2D TeamTexture;

        public enum CubeType { Gap, Static, Dynamic, Explosive, Mystery, Empty = Gap }

        public Structure(Game game, Camera camera)
            : base(game)
        {
            this.camera = camera;
            CubeMass = 1f;
        }

        public void AddTower(Vector3 startPos, int MaxX, int MaxY, int MaxZ, float size)
        {
            // Neighbours are spaced with a 0.1 gap, and the start is shifted back by MaxX/2 and
            // MaxZ/2 whole steps in integer division, so MaxX 5 starts X at −2×bSize, roughly
            // centring the tower on startPos.
            float bSize = size + .1f;
            Vector3 SPos = startPos + new Vector3(-MaxX / 2 * bSize, 0f, -MaxZ / 2 * bSize);
            // Each layer is a hollow rectangle: two full rows along X at the front and back Z,
            // then side columns for the inner Z positions, so MaxX 4 and MaxZ 3 give 4+4+1+1=10
            // cubes per layer.
            for (int k = 0; k < MaxY; k++)
            {
                float yPos = k * bSize + SPos.Y;
                for (int i = 0; i < MaxX; i++)
                {
                    AddCube(new Vector3(i * bSize + SPos.X, yPos, SPos.Z), size, rnd.RandomColour());
                    AddCube(new Vector3(i * bSize + SPos.X, yPos, (MaxZ - 1) * bSize + SPos.Z), size, rnd.RandomColour());
                }
                // The first and last rows above hold the corners.
                for (int i = 1; i < MaxZ - 1; i++)
                {
                    AddCube(new Vector3(SPos.X, yPos, i * bSize + SPos.Z), size, rnd.RandomColour());
                    AddCube(new Vector3((MaxX - 1) * bSize + SPos.X, yPos, i * bSize + SPos.Z), size, rnd.RandomColour());
                }
            }
        }

        public void AddStack(Vector3 startPos, int numStack, Vector3 size)
        {
            // Stacks along Y with the same 0.1 gap, and every stacked cube is Dynamic.
            float bSize = size.Y + .1f;
            for (int i = 0; i < numStack; i++)
                this.AddCube(startPos + new Vector3(0, i * bSize, 0), size, rnd.RandomColour(), CubeType.Dynamic);
            
        }

        public bool IsExplosive(Body body)
        {
            // Throws if Clear has not yet created the Explosive list.
            return listCubes[CubeType.Explosive].Exists(cube => cube.PhysicsBody == body);
        }

        public bool IsStationary()
        {
            // Returns false as soon as any cube in any list has an active physics body, and true
            // when every list is empty.
            foreach (List<Cube> list in listCubes.Values)
            {
                if (list.FirstOrDefault(cube => cube.PhysicsBody.IsActive) != null)
                    return false;
            }
            return true;
        }

        public void MakePyramid(int MaxX, Vector3 baseCentre, Vector3 size)
        {
            // Each pass lays a square layer centred on baseCentre, then climbs by size.Y and
            // narrows by 2. The bounds give 2×(MaxX/2)+1 cubes per side, so MaxX 5 yields 5×5,
            // 3×3, 1×1 and MaxX 4 yields 5×5 then 3×3; the do-while still lays one cube when MaxX
            // is 0.
            float currY = baseCentre.Y;
            do
            {
                for (int z = -MaxX / 2; z < MaxX / 2 + 1; z++)
                {
                    for (int x = -MaxX / 2; x < MaxX / 2 + 1; x++)
                    {
                        AddCube(new Vector3(x * size.X + baseCentre.X, currY, z * size.Z + baseCentre.Z), size, Color.White, CubeType.Dynamic);
                    }
                }
                currY += size.Y;
                MaxX -= 2;
            } while (MaxX > 0);
        }

        

        public override void Initialize()
        {
            // These textures go to Explosive, Mystery and Static or Gap cubes, so they must be
            // loaded before such cubes are added.
            texExplosive = Game.Content.Load<Texture2D>(@"Cube\BombBlock");
            texMystery = Game.Content.Load<Texture2D>(@"Cube\MysteryBlock");
            texStatic = Game.Content.Load<Texture2D>(@"Cube\Block");
        }

        /// <summary>
        /// Removes all cubes
        /// </summary>
        public void Unload()
        {
            // Keeps the type keys, unlike Clear, so cubes can be added again afterwards without
            // calling Clear.
            foreach (List<Cube> cubes in this.listCubes.Values)
            {
                foreach (Cube cube in cubes)
                {
                    Game.Components.Remove(cube);
                    cube.Remove();
                }
                cubes.Clear();
            }
        }

        /// <summary>
        /// Add a dynamic cube using the team texture
        /// </summary>
        /// <param name="position">Position to add the cube</param>
        /// <param name="size">size of the cube</param>
        /// <param name="colour">Colour tint of the cube</param>
        private void AddCube(Vector3 position, float size, Color colour)
        {
            this.AddCube(position, new Vector3(size), colour, CubeType.Dynamic);
        }
        
        /// <summary>
        /// Add a cube of any type, size, colour and texture
        /// </summary>
        /// <param name="position">Position to add the cube</param>
        /// <param name="size">x y z of the cube</param>
        /// <param name="colour">Colour tint of the cube</param>
        /// <param name="type">Type of cube</param>
        public void AddCube(Vector3 position, Vector3 size, Color colour, CubeType type)
        {
            Cube newCube;
            switch (type)
            {
                case CubeType.Dynamic:
                    // Only dynamic cubes pass false as the last Cube argument and use TeamTexture;
                    // every other type passes true.
                    newCube = new Cube(Game, position, size, colour, CubeMass, TeamTexture, false);
                    listCubes[CubeType.Dynamic].Add(newCube);
                    break;
                case CubeType.Explosive:
                    newCube = new Cube(Game, position, size, colour, CubeMass, texExplosive, true);
                    listCubes[CubeType.Explosive].Add(newCube);
                    break;
                case CubeType.Mystery:
                    newCube = new Cube(Game, position, size, colour, CubeMass, texMystery, true);
                    listCubes[CubeType.Mystery].Add(newCube);
                    break;
                default:
                    newCube = new Cube(Game, position, size, colour, CubeMass, texStatic, true);
                    listCubes[CubeType.Static].Add(newCube);
                    break; 
            }
            // Registering the cube in Game.Components lets the game loop update it; Unload and
            // Clear remove it again.
            Game.Components.Add(newCube);
        }

        /// <summary>
        /// Return all structure cubes to their origin
        /// </summary>
        public void Reset()
        {
            foreach (List<Cube> cubes in this.listCubes.Values)
            {
                cubes.ForEach(cube => cube.Reset());
            }
        }

        /// <summary>
        /// Completely remove all cubes
        /// </summary>
        public void Clear()
        {
            foreach (List<Cube> cubes in this.listCubes.Values)
            {
                cubes.ForEach(cube =>
                    {
                        // Each cube is disabled and dropped from Components before its own Remove
                        // call.
                        cube.Enabled = false;
                        Game.Components.Remove(cube);
                        cube.Remove();
                    });
                cubes.Clear();
            }
            // The dictionary is emptied and then refilled with four fresh lists, one for each type
            // other than Gap.
            this.listCubes.Clear();
            GC.Collect();
            this.listCubes.Add(CubeType.Static, new List<Cube>());
            this.listCubes.Add(CubeType.Dynamic, new List<Cube>());
            this.listCubes.Add(CubeType.Explosive, new List<Cube>());
            this.listCubes.Add(CubeType.Mystery, new List<Cube>());
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        /// <summary>
        /// Draw shadows for all the cubes
        /// </summary>
        /// <param name="camera">Camera to use</param>
        /// <param name="shadow">Shadow matrix to shadow with</param>
        public void DrawShadow(Camera camera, Matrix shadow)
        {
            foreach (List<Cube> cubes in this.listCubes.Values)
                cubes.ForEach(cube => cube.DrawShadow(camera, shadow));
        }

        /// <summary>
        /// Draw real version of all the cubes
        /// </summary>
        /// <param name="camera">Camera to use</param>
        public void Draw(Camera camera)
        {
            // Opaque blending, culling of counter-clockwise triangles and default depth testing
            // are set first, so state left by earlier drawing does not carry over to the cubes.
            this.Game.GraphicsDevice.BlendState = BlendState.Opaque;
            this.Game.GraphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            this.Game.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            foreach (List<Cube> cubes in this.listCubes.Values)
                cubes.ForEach(cube => cube.Draw(camera));
        }
    }
}
