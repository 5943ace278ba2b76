/*
 * A drawable cube that pairs a JigLibX box body with a shared textured mesh. Initialize creates
 * the controller and then the physics, which sizes the box, derives mass from a density and places
 * the body at the start position. Update hands any pending push to the controller and rebuilds the
 * world matrix from the body's pose, which Draw and DrawShadow then use. All cubes share one
 * static vertex buffer and one static BasicEffect, each built by the first cube to load content.
 * Reset puts the cube back at its start with no forces, and Remove detaches it from the physics
 * system.
 */
using System;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace PenaltyShootout
{
    public class Cube : DrawableGameComponent
    {
        #region Fields

        /// <summary>
        /// 6 faces × 2 triangles × 3 vertices = 36, drawn as a plain triangle list with no index
        /// buffer.
        /// </summary>
        private const int NUM_VERTICES = 36;
        
        /// <summary>
        /// the world matrix for the cube
        /// </summary>
        private Matrix world;

        /// <summary>
        /// the cube controller
        /// </summary>
        private CubeController controller;

        /// <summary>
        /// the physics entity for the cube
        /// </summary>
        private Body body;
        /// <summary>
        /// collision skin for the cube, 
        /// its material defines the cube's roughness/elasticity, etc.
        /// </summary>
        private CollisionSkin collision;

        /// <summary>
        /// vertex buffer for the cube
        /// </summary>
        private static VertexBuffer vertexBuffer;
        
        /// <summary>
        /// the texture for the cube
        /// </summary>
        private Texture2D texture;

        /// <summary>
        /// the cube mass (kg)
        /// </summary>
        private float cubeMass;

        /// <summary>
        /// Immovable object
        /// Immovable objects are not affected by forces and movement (other objects still affect them though)
        /// </summary>
        public readonly bool Immovable;

        /// <summary>
        /// Kept so UnloadContent can unsubscribe the handler that the CollisionCallback setter
        /// added.
        /// </summary>
        private CollisionCallbackFn collCallback;
        #endregion

        /// <summary>
        /// Shared by every cube, so per-draw settings such as World and Texture overwrite each
        /// other and must be set just before each draw.
        /// </summary>
        public static BasicEffect Effect;
        #region Properties

        /// <summary>
        /// Reading gives the translation of the world matrix, which only Update refreshes, so a
        /// value just set is not seen until the next Update. Setting moves the body and keeps its
        /// orientation.
        /// </summary>
        public Vector3 Position
        {
            get { return this.World.Translation; }
            set { this.body.MoveTo(value, this.body.Orientation); }
        }

        /// <summary>
        /// Where Reset places the body; the constructor replaces this default.
        /// </summary>
        public Vector3 StartPosition = new Vector3(-0.1f, 50, 10);

        /// <summary>
        /// Full edge lengths of the box; the mesh is scaled by half of this because its vertices
        /// span −1 to 1.
        /// </summary>
        public Vector3 Size = new Vector3(10, 10, 10);
        
        public Matrix World
        {
            get { return this.world; }
        }

        public Body PhysicsBody 
        {
            get { return this.body; }
        }

        /// <summary>
        /// True while the physics body is active rather than asleep or set inactive.
        /// </summary>
        public bool IsMoving 
        {
            get { return body.IsActive; }
        }

        public Color Colour 
        {
            get; 
            private set; 
        }

        public Texture2D Texture
        {
            get { return this.texture; }
        }

        /// <summary>
        /// Each assignment subscribes the handler to the skin's collision callback. The skin exists
        /// only after Initialize, so this must not be set before then.
        /// </summary>
        public CollisionCallbackFn CollisionCallback
        {
            set
            {
                this.collCallback = value;
                collision.callbackFn += collCallback; 
            } 
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Uniform cube: one edge length is used on all three axes.
        /// </summary>
        public Cube(Game game, Vector3 startPosition, float size, Color colour, float mass, Texture2D texture, bool immovable)
            : this(game, startPosition, new Vector3(size, size, size), colour, mass, texture, immovable) {

        }

        /// <summary>
        /// Only stores settings; no physics or graphics exist until Initialize and LoadContent run.
        /// The mass argument is later used as a density by SetMass.
        /// </summary>
        public Cube(Game game, Vector3 startPosition, Vector3 size, Color colour, float mass, Texture2D texture, bool immovable)
            : base(game)
        {
            this.Colour = colour;
            this.StartPosition = startPosition;
            this.Size = size;
            
            this.cubeMass = mass;
            this.texture = texture;
            this.Immovable = immovable;
        }

        #endregion

        #region Initialize

        /// <summary>
        /// The controller must exist before CreatePhysics, which hands it the new body.
        /// </summary>
        public override void Initialize()
        {
            // constructs a new controller for this cube
            this.controller = new CubeController(this);

            // creates the physics for the cube
            this.CreatePhysics();
            base.Initialize();
        }

        /// <summary>
        /// Fills the shared buffer with a cube spanning −1 to 1 on each axis, six vertices per
        /// face. Each face carries one normal for lighting and its own texture corners.
        /// </summary>
        private void ConstructCube()
        {
            VertexPositionNormalTexture[] p = new VertexPositionNormalTexture[NUM_VERTICES];

            Vector3 topLeftFront  = new Vector3(-1.0f, 1.0f, -1.0f);
            Vector3 topLeftBack   = new Vector3(-1.0f, 1.0f, 1.0f);
            Vector3 topRightFront = new Vector3(1.0f, 1.0f, -1.0f);
            Vector3 topRightBack  = new Vector3(1.0f, 1.0f, 1.0f);

            Vector3 btmLeftFront  = new Vector3(-1.0f, -1.0f, -1.0f);
            Vector3 btmLeftBack   = new Vector3(-1.0f, -1.0f, 1.0f);
            Vector3 btmRightFront = new Vector3(1.0f, -1.0f, -1.0f);
            Vector3 btmRightBack  = new Vector3(1.0f, -1.0f, 1.0f);

            Vector3 frontNormal  = new Vector3(0.0f, 0.0f, -1.0f);
            Vector3 backNormal   = new Vector3(0.0f, 0.0f, 1.0f);
            Vector3 topNormal    = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 bottomNormal = new Vector3(0.0f, -1.0f, 0.0f);
            Vector3 leftNormal   = new Vector3(-1.0f, 0.0f, 0.0f);
            Vector3 rightNormal  = new Vector3(1.0f, 0.0f, 0.0f);

            Vector2 topRight   = new Vector2(1.0f, 0.0f);
            Vector2 topLeft    = new Vector2(0.0f, 0.0f);
            Vector2 botRight   = new Vector2(1.0f, 1.0f);
            Vector2 botLeft    = new Vector2(0.0f, 1.0f);

            p[0]  = new VertexPositionNormalTexture(topLeftFront, frontNormal, topRight);
            p[1]  = new VertexPositionNormalTexture(btmLeftFront, frontNormal, botRight);
            p[2]  = new VertexPositionNormalTexture(topRightFront, frontNormal, topLeft);
            p[3]  = new VertexPositionNormalTexture(btmLeftFront, frontNormal, botRight);
            p[4]  = new VertexPositionNormalTexture(btmRightFront, frontNormal, botLeft);
            p[5]  = new VertexPositionNormalTexture(topRightFront, frontNormal, topLeft);
            p[6]  = new VertexPositionNormalTexture(topLeftBack, backNormal, topLeft);
            p[7]  = new VertexPositionNormalTexture(topRightBack, backNormal, topRight);
            p[8]  = new VertexPositionNormalTexture(btmLeftBack, backNormal, botLeft);
            p[9]  = new VertexPositionNormalTexture(btmLeftBack, backNormal, botLeft);
            p[10] = new VertexPositionNormalTexture(topRightBack, backNormal, topRight);
            p[11] = new VertexPositionNormalTexture(btmRightBack, backNormal, botRight);
            p[12] = new VertexPositionNormalTexture(topLeftFront, topNormal, botRight);
            p[13] = new VertexPositionNormalTexture(topRightBack, topNormal, topLeft);
            p[14] = new VertexPositionNormalTexture(topLeftBack, topNormal, topRight);
            p[15] = new VertexPositionNormalTexture(topLeftFront, topNormal, botRight);
            p[16] = new VertexPositionNormalTexture(topRightFront, topNormal, botLeft);
            p[17] = new VertexPositionNormalTexture(topRightBack, topNormal, topLeft);
            p[18] = new VertexPositionNormalTexture(btmLeftFront, bottomNormal, topRight);
            p[19] = new VertexPositionNormalTexture(btmLeftBack, bottomNormal, botRight);
            p[20] = new VertexPositionNormalTexture(btmRightBack, bottomNormal, botLeft);
            p[21] = new VertexPositionNormalTexture(btmLeftFront, bottomNormal, topRight);
            p[22] = new VertexPositionNormalTexture(btmRightBack, bottomNormal, botLeft);
            p[23] = new VertexPositionNormalTexture(btmRightFront, bottomNormal, topLeft);
            p[24] = new VertexPositionNormalTexture(topLeftFront, leftNormal, topLeft);
            p[25] = new VertexPositionNormalTexture(btmLeftBack, leftNormal, botRight);
            p[26] = new VertexPositionNormalTexture(btmLeftFront, leftNormal, botLeft);
            p[27] = new VertexPositionNormalTexture(topLeftBack, leftNormal, topRight);
            p[28] = new VertexPositionNormalTexture(btmLeftBack, leftNormal, botRight);
            p[29] = new VertexPositionNormalTexture(topLeftFront, leftNormal, topLeft);
            p[30] = new VertexPositionNormalTexture(topRightFront, rightNormal, topRight);
            p[31] = new VertexPositionNormalTexture(btmRightFront, rightNormal, botRight);
            p[32] = new VertexPositionNormalTexture(btmRightBack, rightNormal, botLeft);
            p[33] = new VertexPositionNormalTexture(topRightBack, rightNormal, topLeft);
            p[34] = new VertexPositionNormalTexture(topRightFront, rightNormal, topRight);
            p[35] = new VertexPositionNormalTexture(btmRightBack, rightNormal, botLeft);

            // The buffer is static, so this runs once and later cubes reuse it.
            vertexBuffer = new VertexBuffer(Game.GraphicsDevice, typeof(VertexPositionNormalTexture), NUM_VERTICES, BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionNormalTexture>(p);

        }

        private void CreatePhysics()
        {
            this.body = new Body();
            this.collision = new CollisionSkin(this.body);
            this.collision.Name = "Cube";
            this.controller.Initialize(this.body);
            // Puts the box corner at minus half the size so the box is centred on the body origin.
            // For example, size 10 gives a box from −5 to 5, matching the half-size mesh scale.
            Vector3 pos = new Vector3(-Size.X / 2, -Size.Y / 2, -Size.Z / 2);
            var box = new Box(pos, Matrix.Identity, Size);
            // The three values go to JigLibX MaterialProperties as elasticity, static roughness
            // and dynamic roughness.
            collision.AddPrimitive(box, new MaterialProperties(0.7f, 0.6f, 0.9f));

            this.body.CollisionSkin = collision;
            this.body.Immovable = Immovable;
            // Immovable cubes also ignore gravity.
            this.body.ApplyGravity = (Immovable == true) ? false : true;
            // Must follow AddPrimitive, since the mass properties are computed from the skin's
            // primitives.
            this.SetMass(cubeMass);

            // Places the new body at StartPosition and sets it active or inactive.
            this.Reset();
        }
        
        public void Reset()
        {
            // The body is disabled while forces are cleared and it is moved, then enabled again,
            // so nothing from before the reset carries over.
            this.body.DisableBody();

            // Clearing the controller's pending force stops a push queued before the reset from
            // firing afterwards.
            this.controller.force0 = Vector3.Zero;
            this.body.ClearForces();
            this.body.ClearVelChanged();

            this.body.MoveTo(StartPosition, Matrix.Identity);

            this.body.EnableBody();

            // Movable cubes are woken so they start falling at once; immovable ones are left
            // inactive.
            if (!Immovable)
                this.body.SetActive();
            else
                this.body.SetInactive();

        }

        /// <summary>
        /// Detaches the cube from the physics system and drops its references. After this, Update,
        /// Reset, SetMass and the draw methods would hit null fields, so the cube must not be used
        /// again.
        /// </summary>
        public void Remove()
        {
            controller.DisableController();

            body.Immovable = true;

            PhysicsSystem.CurrentPhysicsSystem.RemoveBody(body);
            PhysicsSystem.CurrentPhysicsSystem.RemoveController(controller);
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(collision);

            collision.RemoveAllPrimitives();
            collision = null;

            controller = null;
            body = null;
        }
        #endregion

        #region Graphics

        protected override void LoadContent()
        {
            // Only the first cube to load content builds the shared mesh; later cubes reuse it.
            if (vertexBuffer == null)
                this.ConstructCube();

            // The shared effect is likewise set up once, with lighting colours and light direction
            // taken from Game1.
            if (Effect == null)
            {
                Effect = new BasicEffect(GraphicsDevice);
                Effect.TextureEnabled = true;
                Effect.EnableDefaultLighting();
                Effect.LightingEnabled = true;
                Effect.EmissiveColor  = Game1.vPitchSpecular;
                Effect.DiffuseColor  = Game1.vDiffuse;
                Effect.AmbientLightColor = Game1.vAmbient;
                Effect.SpecularPower = Game1.pitchSpecularPower;
                Effect.SpecularColor = Game1.vPitchSpecular;

                Effect.PreferPerPixelLighting = true;

                Effect.DirectionalLight0.Enabled = true;
                Effect.DirectionalLight0.Direction = Game1.vLightDirection;
                Effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;


            }
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // Detaches the handler that the CollisionCallback setter added to the skin.
            if (collCallback != null)
                collision.callbackFn -= collCallback;
            base.UnloadContent();
        }
        #endregion

        /// <summary>
        /// Treats the given value as a density for a solid box. GetMassProperties returns the
        /// resulting mass, which goes into body.Mass, and the inertia about the centre of mass. For
        /// example, density 1 on a 10×10×10 box gives mass 1000. CreatePhysics ignores the returned
        /// centre of mass.
        /// </summary>
        protected Vector3 SetMass(float mass)
        {
            PrimitiveProperties primitiveProperties =
                new PrimitiveProperties(PrimitiveProperties.MassDistributionEnum.Solid,
                PrimitiveProperties.MassTypeEnum.Density,
                mass);

            float bodyMass;
            Vector3 com;
            Matrix it, itCoM;

            collision.GetMassProperties(primitiveProperties, out bodyMass, out com, out it, out itCoM);

            body.BodyInertia = itCoM;
            body.Mass = bodyMass;

            return com;
        }

        /// <summary>
        /// Queues a force for the controller to apply once on its next update. Assigning again
        /// before then replaces it, and a zero vector queues nothing.
        /// </summary>
        public void ApplyForce(Vector3 acceleration)
        {
            this.controller.force0 = acceleration;
        }

        public override void Update(GameTime gameTime)
        {
            // A cube removed during this frame's updates has no body left to update.
            if (body == null)
                return;
            // Elapsed seconds from ticks; for example, 166,667 ticks ÷ 10,000,000 ≈ 0.0167 s at 60
            // frames per second.
            float deltaTime = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond;
            // Runs the controller here, so a queued push is passed to the body during this Update.
            // The world matrix is then rebuilt in this order: half-size scale (size 10 gives 5, so
            // the ±1 mesh spans ±5), the primitive's local orientation, the body's orientation,
            // then the body's position.
            this.controller.UpdateController(deltaTime);

            // updates the world of the cube
            world = Matrix.CreateScale(Size * 0.5f) //Size
                                * collision.GetPrimitiveLocal(0).Transform.Orientation //Local rotation
                                * body.Orientation // Body Rotation
                                * Matrix.CreateTranslation(body.Position); // New position

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the same mesh with the shadow matrix applied after the world transform. Texture is
        /// not set here, so the shared effect keeps the one last assigned.
        /// </summary>
        public void DrawShadow(Camera camera, Matrix shadow)
        {
            Cube.Effect.Projection = camera.Projection;
            Cube.Effect.View = camera.View;
            Cube.Effect.World = world * shadow;

            this.DrawVerts();
        }

        /// <summary>
        /// Sets the shared effect's matrices and this cube's texture on every draw, since other
        /// cubes overwrite them.
        /// </summary>
        public void Draw(Camera camera)
        {
            Cube.Effect.Projection = camera.Projection;
            Cube.Effect.View = camera.View;
            Cube.Effect.World = world;
            Cube.Effect.Texture = texture;

            this.DrawVerts();
        }

        /// <summary>
        /// Applies every pass of the shared effect's current technique and draws 36 / 3 = 12
        /// triangles from the shared buffer.
        /// </summary>
        public void DrawVerts(){

            foreach (EffectPass pass in Effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                GraphicsDevice.SetVertexBuffer(vertexBuffer);
                GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, NUM_VERTICES / 3);
            }

        }
    }
}
