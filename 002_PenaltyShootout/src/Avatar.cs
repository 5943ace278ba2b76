/*
 * Drives one player's avatar in the shootout. It fetches or randomises the avatar's look, plays
 * either a built-in preset animation or a custom clip loaded from content, poses the skeleton in
 * world space, and draws the avatar or its shadow. Each frame, Update checks loading, rebuilds the
 * world matrix, lets the shooting logic strike the ball at a set point in the kick clip, then
 * advances whichever animation is active. animationIndex chooses the animation source: -1 means
 * the preset animation, and any other value indexes the custom clips, which must have been loaded
 * through PreLoadAnim first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace PenaltyShootout
{
	public class Avatar : DrawableGameComponent
	{
		private bool isDiving;
		private Vector3 position;
		private Matrix rotation;
		private float startAngle;
		private float destAngle;
		private Vector3 divingSpeed;
		private float divingFloorHeight;
		private bool mirrorAnim;
		/// <summary>
		/// Only its Z is read, to put the avatar back at depth 48.7 when a custom clip other than
		/// the kick ends.
		/// </summary>
		private readonly Vector3 KeeperPosition = new Vector3(0, -20,48.7f);

		/// <summary>
		/// Index of the walk clip in both anims and customAnimations; it is the only custom clip
		/// played looping.
		/// </summary>
		const int WALK = 7;

		public enum Mode
		{
			Idle = 0,
			Walking = 1,
			Shooting = 2,
			Goalkeeper = 3
		}

		private Mode currentMode;
		private Matrix world;
		private AvatarDescription description = null;
		private AvatarRenderer renderer = null;
		private AvatarAnimation animation = null;
		AvatarAnimationPreset preset;
		ContentManager content;

		Camera cam;
		int playerIndex;

		public bool IsLoaded
		{
			get
			{
				return renderer != null && renderer.State == AvatarRendererState.Ready;
			}
		}

		public void Reset()
		{
		}

		private void SetupKeeper()
		{
		}

		private void SetupShooting()
		{
			position = ball.RunUpPosition();
			rotation = Matrix.Identity;
			startAngle = 0;
		}

		public Mode CurrentMode
		{
			get { return currentMode; }
			// Switching mode clears rotation and any custom clip, so the preset animation plays
			// unless the new mode starts a clip. Walking restarts the walk clip from zero, and
			// that clip must already be preloaded. Shooting moves the avatar to the ball's run-up
			// spot.
			set
			{
				currentMode = value;
				rotation = Matrix.Identity;
				divingSpeed = Vector3.Zero;
				mirrorAnim = false;
				animationIndex = -1;
	
				isDiving = false;

				switch (value)
				{
					case Mode.Walking:
						animationIndex = WALK;
						customAnimations[animationIndex].CurrentPosition = TimeSpan.Zero;
						break;

					case Mode.Shooting: SetupShooting(); break;
					case Mode.Goalkeeper: SetupKeeper(); break;
				}
			}
		}

		public Matrix World
		{
			get
			{
				return world;
			}
		}

		public Vector3 HeadPosition
		{
			get
			{
				// Reads bone 19 from the world-space bones, so it reflects the pose from the
				// latest UpdateAnimation and is the origin until a ready renderer has been posed.
				return bonesWorldSpace[19].Translation;
			}
		}

		public void SetPresetAnimation(AvatarAnimationPreset val)
		{
			preset = val;
			// The cached animation is rewound, so choosing the same preset again replays it from
			// the start.
			animation = GetAnimationPreset(preset); 
		}

		public int PlayerID
		{
			get
			{
				return playerIndex;
			}
		}

		public Vector3 Position
		{
			get { return position; }
			set { position = value; }
		}

		private Vector3 ballForceToApply = Vector3.Zero;
		int animationIndex = -1;
		Dictionary<AvatarAnimationPreset, AvatarAnimation> dictAnims = new Dictionary<AvatarAnimationPreset, AvatarAnimation>();
		/// <summary>
		/// Static, so every Avatar shares these clip players: a clip loaded by one avatar is reused
		/// by the others, and two avatars in the same clip share its playback position.
		/// </summary>
		static CustomAvatarAnimation.CustomAvatarAnimationPlayer[] customAnimations = new CustomAvatarAnimation.CustomAvatarAnimationPlayer[CustomAnimation.End];

		string[] anims = {"Avatar\\Shoot2" ,"Avatar\\Strafe Left", "Avatar\\Strafe Right", "Avatar\\dive", "Avatar\\diveLeft", "Avatar\\diveLeftHigh", 
							"Avatar\\pick up", "Avatar\\walk"};

		List<Matrix> bonesWorldSpace;

		private Ball ball;

		public Avatar(Game game, Camera camera, int index, Ball theBall)
			: base(game)
		{
			cam = camera;
			playerIndex = index;
			ball = theBall;
		}
		// Shortcut to get to the game camera 
		public Camera Camera
		{
			get { return cam; }
			set { cam = value; }
		}

		public void MoveAvatar(Vector3 pos, Matrix rot)
		{
			position = pos;
			rotation = rot;
		}

		public override void Initialize()
		{
			// One identity matrix per bone, so BonesToWorldSpace and HeadPosition can index by
			// bone before any pose exists; this must run before Update.
			bonesWorldSpace = new List<Matrix>(AvatarRenderer.BoneCount);
			for (int i = 0; i < AvatarRenderer.BoneCount; ++i)
			{
				bonesWorldSpace.Add(Matrix.Identity);
			}
			rotation = Matrix.Identity;

			base.Initialize();
		}

		/// <summary>
		/// Loads anims[item] through this component's ContentManager, so it works only after
		/// LoadContent. A slot already filled by any avatar is left alone.
		/// </summary>
		public void PreLoadAnim(int item)
		{
			if (customAnimations[item] != null)
			{
				return;
			}

			CustomAvatarAnimation.CustomAvatarAnimationData data = content.Load<CustomAvatarAnimation.CustomAvatarAnimationData>(anims[item]);

			customAnimations[item] = new CustomAvatarAnimation.CustomAvatarAnimationPlayer(data.Name, data.Length, data.Keyframes, data.ExpressionKeyframes);
		}

		protected override void LoadContent()
		{
			// A private content manager lets UnloadContent release only what this avatar loaded.
			content = new ContentManager(Game.Content.ServiceProvider, Game.Content.RootDirectory);

			SetMass(5f);

			GetAnimationPreset(AvatarAnimationPreset.Stand4);

			Reset();
			base.LoadContent();
		}

		protected override void UnloadContent()
		{
			content.Unload();
			base.UnloadContent();
		}

		protected Vector3 SetMass(float mass)
		{
			return Vector3.Zero;
		}

		/// <summary>
		/// Combines each bone's animated transform with its bind pose and then with its parent's
		/// world matrix. The root bone uses renderer.World, which holds whatever the latest draw
		/// call set. A parent must have a lower index than its children so that its entry is
		/// already updated in this pass. A null animation leaves the previous pose in place.
		/// </summary>
		private static void BonesToWorldSpace(AvatarRenderer renderer,
			AvatarAnimation animation,
			List<Matrix> boneToUpdate)
		{
			if (animation == null)
			{
				return;
			}
			IList<Matrix> bind = renderer.BindPose;
			IList<Matrix> transforms = animation.BoneTransforms;
			IList<int> parentBones = renderer.ParentBones;
			for (int i = 0; i < AvatarRenderer.BoneCount; ++i)
			{
				Matrix parent = (parentBones[i] != -1) ? boneToUpdate[parentBones[i]] : renderer.World;

				boneToUpdate[i] = Matrix.Multiply(
					Matrix.Multiply(transforms[i], bind[i]),
					parent); // Parent transform
			}
		}

		private static void BonesToWorldSpace(AvatarRenderer renderer,
		CustomAvatarAnimation.CustomAvatarAnimationPlayer animation,
		List<Matrix> boneToUpdate)
		{
			IList<Matrix> bind = renderer.BindPose;
			IList<Matrix> transforms = animation.BoneTransforms;
			IList<int> parentBones = renderer.ParentBones;
			for (int i = 0; i < AvatarRenderer.BoneCount; ++i)
			{
				Matrix parent = (parentBones[i] != -1) ? boneToUpdate[parentBones[i]] : renderer.World;

				boneToUpdate[i] = Matrix.Multiply(
					Matrix.Multiply(transforms[i], bind[i]),
					parent); // Parent transform
			}
		}

		private AvatarAnimation GetAnimationPreset(AvatarAnimationPreset val)
		{
			if (!dictAnims.ContainsKey(val))
			{
				dictAnims[val] = new AvatarAnimation(val);
			}
			
			dictAnims[val].CurrentPosition = TimeSpan.Zero;

			return dictAnims[val];
		}

		/// <summary>
		/// Replaces the renderer. With index -1 or no gamer signed in at that index, a random
		/// avatar is built at once and its body type is returned. Otherwise the gamer's avatar is
		/// fetched asynchronously, the renderer stays null until LoadGamerAvatar runs, and Male is
		/// returned whatever avatar arrives.
		/// </summary>
		public AvatarBodyType ReloadAvatar(int index) // external function
		{
			if (renderer != null)
			{
				renderer.Dispose();
				renderer = null;
			}

			if (index == -1 || Gamer.SignedInGamers[(PlayerIndex)index] == null)
			{
				description = AvatarDescription.CreateRandom();
				renderer = new AvatarRenderer(description);

				playerIndex = index;

				animation = GetAnimationPreset(preset);
				return description.BodyType;
			}

			LoadingAsync = true;
			AvatarDescription.BeginGetFromGamer(Gamer.SignedInGamers[(PlayerIndex)index], LoadGamerAvatar, null);

			playerIndex = index;

			return AvatarBodyType.Male;
		}

		/// <summary>
		/// Completion callback of the avatar fetch; an invalid description falls back to a random
		/// avatar, so either branch leaves a renderer.
		/// </summary>
		void LoadGamerAvatar(IAsyncResult result)
		{
			description = AvatarDescription.EndGetFromGamer(result);
			if (description.IsValid)
			{
				renderer = new AvatarRenderer(description);
			}
			else
			{
				renderer = new AvatarRenderer(AvatarDescription.CreateRandom(), true);
			}

			animation = GetAnimationPreset(preset);
			// Cleared last, so the game thread never sees no renderer and no pending load.
			LoadingAsync = false;
		}

		/// <summary>
		/// Volatile because it is cleared by the fetch callback, which may not run on the game
		/// thread that reads it each frame.
		/// </summary>
		volatile bool LoadingAsync = false;
		private void CheckAvatarLoaded()
		{
			// A fetch starts only when there is no renderer, none is pending and a player index is
			// set, so an avatar with index -1 gets a renderer only through ReloadAvatar.
			if (LoadingAsync == false && renderer == null && playerIndex != -1)
			{
				// loaded asynchronously as it can take a while
				try
				{
					LoadingAsync = true;
					AvatarDescription.BeginGetFromGamer(Gamer.SignedInGamers[(PlayerIndex)playerIndex], LoadGamerAvatar, null);
					animation = GetAnimationPreset(preset); // don't want animations from menu to screw us up
				}
				catch
				{
					// The gamer's avatar can't be asked for (e.g. signed out): use a random one, as
					// LoadGamerAvatar does for an invalid one, rather than asking again every frame.
					renderer = new AvatarRenderer(AvatarDescription.CreateRandom(), true);
					LoadingAsync = false;
				}
			}

			if (renderer != null && renderer.State == AvatarRendererState.Unavailable)
			{
				// At this point and no other information, let's reload the avatar
				// (essentially creating a random avatar)
				ReloadAvatar(playerIndex);
			}
		}

		private void UpdateAnimation(GameTime gameTime)
		{
			// set the cutom animations
			if (animationIndex != -1)
			{
				if(animationIndex != WALK)
				{
					// When a one-shot clip ends, the avatar stays where the clip moved it.
					// position takes bone 21's world translation, depth is reset for every clip
					// except the kick, and Stand4 resumes from its start. world is rebuilt here
					// because Update built it before this call.
					if (customAnimations[animationIndex].CurrentPosition >= customAnimations[animationIndex].Length)
					{
						position = bonesWorldSpace[21].Translation;
						if (animationIndex != CustomAnimation.Kick)
						{
							position.Z = KeeperPosition.Z;
						}
						animationIndex = -1;
						preset = AvatarAnimationPreset.Stand4;
						animation = GetAnimationPreset(preset);
						world = rotation * Matrix.CreateTranslation(position);
					}
					else
					{
						customAnimations[animationIndex].Update(gameTime.ElapsedGameTime, false);
					}
				}
				else
				{
					customAnimations[animationIndex].Update(gameTime.ElapsedGameTime, true);
				}

				// if we can, update the bones to match the new animation
				if (renderer != null && animationIndex != -1 && renderer.State == AvatarRendererState.Ready)
				{
					BonesToWorldSpace(renderer, customAnimations[animationIndex], bonesWorldSpace);
				}
			}
			else
			{
				if (animation != null)
				{
					// Presets loop, except Wave, MaleAngry and Celebrate, which play once.
					animation.Update(gameTime.ElapsedGameTime, (preset != AvatarAnimationPreset.Wave) && (preset != AvatarAnimationPreset.MaleAngry) && preset != AvatarAnimationPreset.Celebrate);
				}

				if (renderer != null && renderer.State == AvatarRendererState.Ready)
				{
					BonesToWorldSpace(renderer, animation, bonesWorldSpace);
				}
			}
		}

		/// <summary>
		/// Starts the kick clip from the ball's shooting spot and stores the force. The ball is
		/// struck later by ShootingUpdate, which runs only while CurrentMode is Shooting.
		/// </summary>
		public void Shoot(Vector3 force)
		{
			position = ball.ShootingPosition();
			animationIndex = CustomAnimation.Kick;
			customAnimations[animationIndex].CurrentPosition = TimeSpan.Zero;
			ballForceToApply = force;
		}

		private void ShootingUpdate(GameTime gameTime)
		{
			// Fires once per shot, when the kick clip is within 1220 ms of its end. Zeroing the
			// force afterwards stops a second strike, and a zero force never kicks. The clip
			// position checked is last frame's, because UpdateAnimation advances it after this
			// call.
			if(animationIndex == CustomAnimation.Kick && ballForceToApply.Length() != 0 && customAnimations[animationIndex].CurrentPosition >= customAnimations[animationIndex].Length - TimeSpan.FromMilliseconds(1220))
			{
				// The sound follows Z: Z = -5 plays the soft kick, Z = -8 the normal one, and Z =
				// -10 or below the hard one.
				if(ballForceToApply.Z > -7.5f)
				{
					SoundManager.instance.PlaySound("BallKickSoft");
				}
				else if(ballForceToApply.Z > -10)
				{
					SoundManager.instance.PlaySound("Footballkick");
				}
				else
				{
					SoundManager.instance.PlaySound("BallKickHard");
				}
				ball.PhysicsBody.EnableBody();
				ball.ApplyForce(ballForceToApply);
				ballForceToApply = Vector3.Zero;
			}
		}

		public override void Update(GameTime gameTime)
		{
			CheckAvatarLoaded();

			if (renderer != null)
			{
				if (mirrorAnim)
				{
					// Scaling X by -1 before rotating mirrors the avatar left to right.
					world = Matrix.CreateScale(new Vector3(-1, 1, 1)) * rotation * Matrix.CreateTranslation(position);
				}
				else
				{
					world = rotation * Matrix.CreateTranslation(position);
				}
			}
			switch (currentMode)
			{
				case Mode.Shooting:
					ShootingUpdate(gameTime);
					break;

				case Mode.Walking:
					break;
			}
			UpdateAnimation(gameTime);

			base.Update(gameTime);
		}

		/// <summary>
		/// Draws the avatar flattened by shadowMatrix, with light colours of -10 so the lit result
		/// goes dark. The expression always comes from the preset animation, even while a custom
		/// clip drives the bones.
		/// </summary>
		public void DrawShadow(Matrix shadowMatrix)
		{
			if (renderer != null && Visible)
			{
				renderer.World = world * shadowMatrix;
				renderer.View = cam.View;
				renderer.Projection = cam.Projection;
				renderer.AmbientLightColor = -10 * Vector3.One;
				renderer.LightColor = -10 * Vector3.One;
				renderer.LightDirection = Vector3.Zero;

				if (animationIndex == -1)
				{
					renderer.Draw(animation.BoneTransforms, animation.Expression);
				}
				else
				{
					renderer.Draw(customAnimations[animationIndex].BoneTransforms, animation.Expression);
 				}
			}
		}

		public void DrawAvatar(Matrix view)
		{
			if (renderer != null && Visible)
			{
				renderer.World = world;
				renderer.View = view;
				renderer.Projection = cam.Projection;
				renderer.AmbientLightColor = Game1.vAmbient;
				renderer.LightColor = Game1.vDiffuse;
				renderer.LightDirection = Game1.vLightDirection;
				
				if(animation != null)
				{
					if (animationIndex == -1)
					{
						renderer.Draw(animation.BoneTransforms, animation.Expression);
					}
					else
					{
						renderer.Draw(customAnimations[animationIndex].BoneTransforms, animation.Expression);
					}
				}

			}
		}

		/// <summary>
		/// Rebuilds world from rotation and position without mirroring, and scales about the
		/// avatar's own origin because the scale is applied before world.
		/// </summary>
		public void DrawAvatar(Camera camera, float scale)
		{
			if (renderer != null && Visible)
			{
				world = rotation * Matrix.CreateTranslation(position);
				renderer.World = Matrix.CreateScale(scale) * world;
				renderer.View = camera.View;
				renderer.Projection = camera.Projection;
				renderer.AmbientLightColor = Game1.vAmbient;
				renderer.LightColor = Game1.vDiffuse;
				renderer.LightDirection = Game1.vLightDirection;

				if (animation != null)
				{
					if (animationIndex == -1)
					{
						renderer.Draw(animation.BoneTransforms, animation.Expression);
					}
					else
					{
						renderer.Draw(customAnimations[animationIndex].BoneTransforms, animation.Expression);
					}
				}
			}
		}
	}
}
