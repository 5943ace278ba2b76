/*
 * Runs the match ball as a JigLibX rigid body driven by a BallController, using one model for both
 * physics and rendering. Meshes named with a "physics_" prefix supply the collision vertices, and
 * the other meshes are drawn. LoadContent builds the body, skin, capsule and mass and then resets
 * the ball to its start. Update advances the controller and rebuilds the world matrix from the
 * body; drawing, the bounding sphere and the follow-camera positions all read that matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;
using JigLibX.Geometry;
using Lutas.Extensions;

namespace PenaltyShootout
{
    public class Ball : DrawableGameComponent, Camera.IFollowCamera
    {
        /// <summary>
        /// Ball centre height above the ground; ShootingPosition subtracts it from Y.
        /// </summary>
        public const float HeightOnGround = 0.17f;
        private const float friction = 10f;
        private const float gravity = 10f;

        /// <summary>
        /// Applied by LoadContent after Reset.
        /// </summary>
        public static readonly Vector3 StartPosition = new Vector3(-0.1f, 0.2f, -20.2f);

        private Model ball;
        private Matrix[] modelTransforms;
        private Camera cam;

        private Matrix world;
        private BallController controller;

        /// <summary>
        /// LoadContent sets the radius; the getter refreshes the centre from the world matrix on
        /// every read.
        /// </summary>
        private BoundingSphere boundingSphere = new BoundingSphere();
        public BoundingSphere BoundingSphere
        {
            get
            {
                boundingSphere.Center = world.Translation;
                return boundingSphere;
            }
        }

        public Model BallModel
        {
            get { return ball; }
        }

        private JigLibX.Physics.Body body;
        public JigLibX.Collision.CollisionSkin collision;

        public JigLibX.Physics.Body PhysicsBody
        {
            get { return body; }
        }

        public bool IsMoving
        {
            get { return body.IsActive; }
        }

        public Vector3 CurrentForce
        {
            get { return body.Velocity; }
        }

        /// <summary>
        /// Adds (0.1, -0.17, 0.55) to the ball position, so StartPosition (-0.1, 0.2, -20.2) gives
        /// (0, 0.03, -19.65).
        /// </summary>
        public Vector3 ShootingPosition()
        {
            return Position - new Vector3(-0.1f, HeightOnGround, -0.55f);
        }

        public Vector3 RunUpPosition()
        {
            return ShootingPosition() - new Vector3(0.5394103f, 0.007478485f, -1.590401f);
        }

        public Ball(Game game, Camera camera)
            : base(game)
        {
            cam = camera;
        }

        public override void Initialize()
        {
            // Created before base.Initialize, which is where XNA calls LoadContent, so the
            // controller already exists when LoadContent hands it the body.
            controller = new BallController();

            base.Initialize();
        }

        #region Physics

        public Vector3 Position
        {
            get { return body.Position; }
            // MoveTo keeps the current orientation here, and the Orientation setter likewise keeps
            // the current position.
            set { body.MoveTo(value, body.Orientation); }
        }

        public Matrix Orientation
        {
            get { return body.Orientation; }
            set { body.MoveTo(Position, value); }
        }

        /// <summary>
        /// Disables the body, zeroes the controller force, clears forces and velocity changes,
        /// marks the body inactive and resets orientation to identity. Position is left unchanged,
        /// so callers set it afterwards, as LoadContent does.
        /// </summary>
        public void Reset()
        {
            body.DisableBody();
            controller.force0 = Vector3.Zero;
            body.ClearForces();
            body.ClearVelChanged();
            body.SetInactive();
            body.SetOrientation(Matrix.Identity);
        }

        #endregion

        protected override void LoadContent()
        {
            ball = Game.Content.Load<Model>("Ball\\BallAndPhysicsMesh");
            // The absolute bone transforms are scaled by 0.01 and kept in modelTransforms, which
            // both drawing and the physics mesh conversion use. The capsule and bounding radius
            // below divide by 100 to match this scale.
            modelTransforms = new Matrix[ball.Bones.Count];
            ball.CopyAbsoluteBoneTransformsTo(modelTransforms);
            Matrix modelScale = Matrix.CreateScale(0.01f);
            for (int i = 0; i < modelTransforms.Length; i++)
            {
                modelTransforms[i] = modelTransforms[i] * modelScale;
            }

            ball.CopyBoneTransformsFrom(modelTransforms);

            foreach (ModelMesh mesh in ball.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.Projection = cam.Projection;
                    effect.TextureEnabled = true;
                    effect.EnableDefaultLighting();
                    effect.DiffuseColor = Game1.vDiffuse;
                    effect.AmbientLightColor = Game1.vAmbient;
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.Direction = Game1.vLightDirection;
                    effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;
                    effect.PreferPerPixelLighting = true;
                }
            }

            body = new JigLibX.Physics.Body();

            collision = new JigLibX.Collision.CollisionSkin(body);

            collision.Name = "Ball";

            controller.Initialize(body);

            List<Vector3> vertices = new List<Vector3>();
            List<JigLibX.Geometry.TriangleVertexIndices> indices = 
                new List<JigLibX.Geometry.TriangleVertexIndices>();

            // Takes triangles only from meshes whose names start with "physics_"
            // (case-insensitive), transformed by their scaled bone.
            foreach (ModelMesh mesh in ball.Meshes)
            {
                if (mesh.Name.StartsWith("physics_", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (ModelMeshPart meshPart in mesh.MeshParts)
                    {
                        PhysicsHelpers.ConvertToPhysicsMesh(meshPart, ref modelTransforms[mesh.ParentBone.Index],
                            ref vertices, ref indices, false);
                    }
                }
            }

            // The vertical extent of the physics vertices becomes the capsule length. The first
            // vertex replaces these starting values, but they stay unchanged if the list is empty.
            float yMin = 10;
            float yMax = -10;

            foreach (Vector3 pos in vertices)
            {
                if (pos.Y < yMin)
                    yMin = pos.Y;
                if (pos.Y > yMax)
                    yMax = pos.Y;
            }

            // Position and radius come from the first mesh's bounding sphere divided by 100; the
            // length comes from the height range measured above.
            Capsule capsule = new Capsule(ball.Meshes[0].BoundingSphere.Center / 100.0f,
                                        Matrix.Identity, ball.Meshes[0].BoundingSphere.Radius / 100.0f,
                                        yMax - yMin);

            collision.AddPrimitive(capsule, new MaterialProperties(1.0f, 0.5f, 0.3f));
            boundingSphere.Radius = ball.Meshes[0].BoundingSphere.Radius / 100.0f;

            body.CollisionSkin = collision;
            body.ApplyGravity = true;

            // 5.0 is passed as a density (MassTypeEnum.Density), so the body's mass comes from the
            // skin's shape rather than being 5.
            SetMass(collision, 5.0f);

            Reset();
            body.Position = StartPosition;

            base.LoadContent();
        }

        /// <summary>
        /// Gets the mass, centre of mass and inertia from the skin, gives the body the inertia
        /// about the centre of mass and the mass, and returns the centre of mass.
        /// </summary>
        protected Vector3 SetMass(CollisionSkin col, float mass)
        {
            JigLibX.Geometry.PrimitiveProperties primitiveProperties = new JigLibX.Geometry.PrimitiveProperties(
                JigLibX.Geometry.PrimitiveProperties.MassDistributionEnum.Solid,
                JigLibX.Geometry.PrimitiveProperties.MassTypeEnum.Density, mass);

            float m;
            Vector3 com;
            Matrix it, itCom;

            col.GetMassProperties(primitiveProperties, out m, out com, out it, out itCom);

            body.BodyInertia = itCom;
            body.Mass = m;

            return com;
        }

        public void ApplyForce(Vector3 acceleration)
        {
            // Stores five times the given vector as the controller force, replacing any earlier
            // one, along with a small application offset; DampForce scales this stored value.
            controller.force0 = acceleration * 5;
            controller.position = new Vector3(0.001f, 0.001f, 0);
        }

        public void DampForce(float percentage)
        {
            // For example, 0.5 halves the stored force and 0 clears it.
            controller.force0 *= percentage;
        }

        public override void Update(GameTime gameTime)
        {
            // Elapsed seconds from ticks: about 166,667 ticks at 60 fps gives roughly 0.0167.
            float time = gameTime.ElapsedGameTime.Ticks / (float)TimeSpan.TicksPerSecond;
            controller.UpdateController(time);

            // Combines the first primitive's local orientation with the body's orientation and
            // position. Drawing, BoundingSphere and the camera properties read this matrix, so
            // they reflect the body only as of the last Update.
            world = collision.GetPrimitiveLocal(0).Transform.Orientation
                * body.Orientation *
                Matrix.CreateTranslation(body.Position);

            base.Update(gameTime);
        }

        public void DrawShadow(Matrix shadow)
        {
            foreach (ModelMesh mesh in ball.Meshes)
            {
                // Meshes whose names start with "physics" are skipped, so only the visible ball is
                // drawn.
                if (!mesh.Name.StartsWith("physics", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // The shadow matrix applies after the ball's world transform, and with
                        // ambient and lights off the ball renders dark. These settings persist on
                        // the shared effects, so DrawBall re-enables light 0, while lights 1 and 2
                        // stay off.
                        effect.World = modelTransforms[mesh.ParentBone.Index] * world * shadow;
                        effect.AmbientLightColor = Vector3.Zero;
                        effect.Alpha = 1;
                        effect.DirectionalLight0.Enabled = false;
                        effect.DirectionalLight1.Enabled = false;
                        effect.DirectionalLight2.Enabled = false;

                        effect.View = cam.View;
                    }

                    mesh.Draw();
                }
            }
        }

        public void DrawBall(Camera camera)
        {
            foreach (ModelMesh mesh in ball.Meshes)
            {
                if (!mesh.Name.StartsWith("physics", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        // Diffuse, ambient and light 0 are reset on every draw because DrawShadow
                        // changes these same effect objects.
                        effect.World = modelTransforms[mesh.ParentBone.Index] * world;
                        effect.DiffuseColor = Game1.vDiffuse;
                        effect.AmbientLightColor = Game1.vAmbient;
                        effect.DirectionalLight0.Enabled = true;
                        effect.DirectionalLight0.Direction = Game1.vLightDirection;
                        effect.DirectionalLight0.DiffuseColor = Game1.vDiffuse;
                        effect.PreferPerPixelLighting = true;

                        effect.View = camera.View;
                    }

                    mesh.Draw();
                }
            }
        }

        #region Camera Properties

        public Matrix World
        {
            get { return world; }
        }

        /// <summary>
        /// Returns the world position of the ball to which the camera should look at
        /// </summary>
        public Vector3 LookAtPosition
        {
            get 
            {
                // When the body is disabled, the camera looks at the fixed point (0, 5, -50).
                if (body.IsBodyEnabled)
                    return world.Translation;
                else
                    return new Vector3(0, 5, -50);
            }
        }


        /// <summary>
        /// Is only relevant when the camera is following the ball
        /// </summary>
        public bool MatchLeftRightRotation
        {
            get { return true; }
        }
        /// <summary>
        /// Is only relevant when the camera is following the ball
        /// </summary>
        public bool MatchUpDownRotation
        {
            get { return true; }
        }

        public Vector3 CameraPosition
        {
            get 
            {
                Vector3 position;
                if (body.IsBodyEnabled)
                {
                    // Places the eye 1 above and 1.5 toward +Z of the ball, never below height 2:
                    // a ball at (0, 0.17, -20) gives (0, 1.17, -18.5), which is raised to (0, 2,
                    // -18.5).
                    position = (world.Translation + new Vector3(0, 1, 1.5f));

                    if (position.Y < 2)
                        position.Y = 2;

                }
                else
                {
                    position = (world.Translation + new Vector3(0, 1, 8));
                }

                // In both cases Z is clamped to no less than -50.
                if (position.Z < -50)
                    position.Z = -50;

                return position;
            }
        }

        public float CameraSpeed
        {
            get { return 3.0f; }
        }

        #endregion
        #region IFollowCamera Members

        public Camera.TweenType TweenRotation
        {
            get { return Camera.TweenType.None; }
        }

        #endregion
    }
}
