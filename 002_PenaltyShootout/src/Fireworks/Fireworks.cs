/*
 * Runs a 64x64 CPU-side firework particle simulation that paints packed colours into the pixel
 * buffer pix0. The AddFirework overloads pick a colour and position, and AddFireworkInternal
 * claims free slots from a fixed pool of parallel particle arrays. Each Draw advances every slot
 * one step through RenderParticles: rising rockets (state 2) become bursting particles (state 1),
 * which are freed (state 0) when they expire or leave the area. DrawPreProcess uploads pix0 to a
 * texture, draws it through fadeEffect into a render target and reads the result back into pix0.
 * The next frame's particles are therefore painted over the processed previous image. Initialize
 * must run before any AddFirework call, and LoadContent before Draw or DrawPreProcess.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fireworks
{
    public class Fireworks : DrawableGameComponent
    {     
        /// <summary>
        /// Size of the simulated image in pixels, which is also the size of the textures and render
        /// target.
        /// </summary>
        const uint m_nAppX = 64;
        const uint m_nAppY = 64;
        /// <summary>
        /// Row 59, five rows above the bottom edge, where every rocket starts climbing, whatever
        /// its target height.
        /// </summary>
        const uint m_nAppYOffGround = 64 - 5;
        const uint m_centerX = 32;
        const uint m_centerY = 32;

        /// <summary>
        /// 64 * 64 = 4096 entries in pix0.
        /// </summary>
        const uint pixls = m_nAppX * m_nAppY;
        const uint pixls2 = 3968;
        /// <summary>
        /// Capacity of the particle pool, shared by every firework currently alive.
        /// </summary>
        const int particles = 2000;
        // so that along with texture, can glow
        const int numTex = 2;

        Random rand = new Random();

        /// <summary>
        /// Most slots one firework may claim, so 2000 / 200 = 10 fireworks fill the pool.
        /// </summary>
        uint bit_max = 200;
        RenderTarget2D renderTarget;
        Effect fadeEffect;

        // declare particles
        double[] particle_px; 
        double[] particle_py;
        double[] particle_velocityX;
        double[] particle_velocityY;

        /// <summary>
        /// bit_sx/bit_sy hold the rocket's position while it rises. bit_state is 0 for a free slot,
        /// 2 for rising and 1 for exploding.
        /// </summary>
        uint[] bit_sx;
        uint[] bit_sy;  
        uint[] bit_life;
        uint[] bit_state;
        uint[] bit_pattern;
        uint[] bit_color;

        Texture2D[] tex;
        int curTex = 0;
        /// <summary>
        /// Row-major packed colours: pixel (x, y) is at index x + y * 64.
        /// </summary>
        uint[] pix0; 
        SpriteBatch spriteBatch;

        public Fireworks(Game game, Effect fade) : base(game)
        {
            this.fadeEffect = fade;
        }

        public Texture2D GetTexture()
        {
            return tex[curTex];
        }

        /// <summary>
        /// Allocates the pool, so AddFirework before this call would hit null arrays. Every slot
        /// starts at state 0 (free) because new arrays are zeroed.
        /// </summary>
        public override void Initialize()
        {
            // initialize particles
            particle_px = new double[particles];
            particle_py = new double[particles];
            particle_velocityX = new double[particles];
            particle_velocityY = new double[particles];

            bit_sx = new uint[particles];
            bit_sy = new uint[particles];
            bit_life = new uint[particles];
            bit_state = new uint[particles];
            bit_pattern = new uint[particles];
            bit_color = new uint[particles];

            base.Initialize();
        }

        /// <summary>
        /// Scans the pool in index order and turns each free slot into a rising particle, stopping
        /// after bit_max slots. If fewer slots are free, the firework gets fewer particles, and
        /// none when the pool is full. All particles of one call share start point (x, 59) and
        /// burst point (x, y), so they climb together and then spread out.
        /// </summary>
        private void AddFireworkInternal(int x, int y, uint color)
        {
            uint count = 0;
            for (int i = 0; i < particles; i++)
            {
                if (bit_state[i] == 0)
                {
                    particle_px[i] = x;
                    particle_py[i] = y;
                    
                    double angle = rand.NextDouble() * (2.0 * 3.14);
                    // Speed lies in [0, 1) pixels per step, so the burst spreads unevenly rather
                    // than as a ring.
                    double randomSpeed = rand.NextDouble();
                    particle_velocityX[i] = Math.Sin(angle) * (randomSpeed);
                    particle_velocityY[i] = Math.Cos(angle) * (randomSpeed);

                    // Lifetime of 100 to 199 explosion steps; the pattern is 0, 1 or 2.
                    bit_life[i] = (uint)(rand.NextDouble() * 100) + 100;
                    bit_pattern[i] = (uint)(rand.NextDouble() * 3);
                    bit_color[i] = color;
                
                    bit_sx[i] = (uint)x;
                    bit_sy[i] = m_nAppYOffGround;
                    bit_state[i] = 2;
                
                    if (++count == bit_max)
                    {
                        return;
                    }
                }
            }
        }

        public void AddFirework()
        {
            // Random target anywhere in the 64x64 area; Random.Next's upper bound is exclusive,
            // giving 0 to 63.
            AddFirework(rand.Next(0, (int)m_nAppX), rand.Next(0, (int)m_nAppY));
        }

        public void AddFirework(int x, int y)
        {
            // Each channel is 0 to 255. For example r=0x12, g=0x34, b=0x56 pack to 0xff123456 with
            // full alpha.
            uint r = (uint)(rand.NextDouble() * 256);
            uint g = (uint)(rand.NextDouble() * 256);
            uint b = (uint)(rand.NextDouble() * 256);
            uint color = 0xff000000 | (r << 16) | (g << 8) | b;
            AddFireworkInternal(x, y, color); 
        }

        public void AddFirework(int x, int y, Color color)
        {
            // The colour's packed form is written to pix0 unchanged.
            AddFireworkInternal(x, y, color.PackedValue);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            tex = new Texture2D[numTex];
            for (int i = 0; i < numTex; i++)
            {
                tex[i] = new Texture2D(GraphicsDevice, (int)m_nAppX, (int)m_nAppY);
            }
            // Same size as the textures, so one pixel of pix0 maps to one render-target pixel on
            // read-back.
            renderTarget = new RenderTarget2D(GraphicsDevice, (int)m_nAppX, (int)m_nAppY, false, 
                SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            pix0 = new uint[pixls];           
            // The buffer starts all black before any particle is drawn.
            for (int i = 0; i < pixls; i++)
            {
                pix0[i] = Color.Black.PackedValue;
            }
            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        { 
            base.Update(gameTime);
        }

        /// <summary>
        /// Writes one pixel. The check only rejects indexes past the end of the buffer.
        /// </summary>
        void bit_set(uint x, uint y, uint color)
        {
            uint loc = x + y * m_nAppX;
            if (loc < pix0.Length)
                pix0[loc] = color;
        }

        /// <summary>
        /// Advances each slot by one step; Draw calls it once per frame.
        /// </summary>
        void RenderParticles()
        {
            for (int i = 0; i < particles; i++)
            {
                switch (bit_state[i])
                {
                    case 1: // explosion
                        // Adds 0 to 0.02 downward velocity per step, pulling bursts down over
                        // time.
                        particle_velocityY[i] += rand.NextDouble() / 50;
                        particle_px[i] += particle_velocityX[i];
                        particle_py[i] += particle_velocityY[i];                        
                        bit_life[i]--;

                        // The bottom limit is row 61. Expired or out-of-area particles get opaque
                        // black and the slot is freed for reuse.
                        if (bit_life[i] == 0 || particle_px[i] < 0 || particle_py[i] < 0
                            || particle_px[i] > m_nAppX || particle_py[i] > (m_nAppY - 3))
                        {
                            bit_color[i] = 0xff000000;
                            bit_state[i] = 0;
                        }
                        else switch (bit_pattern[i])
                            {
                                case 0: // rain
                                    // Rain particles draw white on about half of their steps, so
                                    // they flicker.
                                    if ((uint)(rand.NextDouble() * 2) == 0)
                                    {
                                        bit_set((uint)particle_px[i], (uint)particle_py[i], 0xffffffff);
                                    }
                                    break;
                                case 1: // normal
                                case 2: // expl
                                    bit_set((uint)particle_px[i], (uint)particle_py[i], bit_color[i]);
                                    break;
                                default:
                                    break;
                            }
                        break;
                    case 2: // going up
                        // Climbs 5 rows per step. Clamping at 0 keeps the unsigned value from
                        // wrapping around below zero.
                        bit_sy[i] = bit_sy[i] >= 5 ? bit_sy[i] - 5 : 0;

                        // reached max height
                        if (bit_sy[i] <= particle_py[i])
                        {
                            bit_state[i] = 1;
                        }
                        else if ((int)(rand.NextDouble() * 20) == 0) // do trail
                        {
                            uint jitterX = (uint)(rand.NextDouble() * 2);
                            uint jitterY = (uint)(rand.NextDouble() * 5);
                            bit_set(bit_sx[i] + jitterX, bit_sy[i] + jitterY, 0xffffffff); // white in hex
                        }
                        break;
                    default:
                        break;
                }                
            }
        }

        /// <summary>
        /// Must run after LoadContent. The order matters: upload pix0, draw it through fadeEffect
        /// into renderTarget, and unbind the target before GetData reads it back into pix0.
        /// </summary>
        public void DrawPreProcess()
        {
            // finalize texture
            tex[curTex].SetData<uint>(pix0);

            // put into 2d render target
            GraphicsDevice.SetRenderTarget(renderTarget);
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, fadeEffect);
            spriteBatch.Draw(tex[curTex], new Rectangle(0, 0, (int)m_nAppX, (int)m_nAppY), Color.White);
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);

            renderTarget.GetData<uint>(pix0);
        }

        /// <summary>
        /// Only updates the simulation and pix0; the texture is refreshed by DrawPreProcess.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Unbinds texture slot 0. XNA refuses SetData on a texture still set on the device,
            // which DrawPreProcess would otherwise do to the same texture.
            GraphicsDevice.Textures[0] = null;            
            
            RenderParticles();
            
            base.Draw(gameTime);
        }
    }
}
