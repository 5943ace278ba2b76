/*
 * A camera that stays at a fixed position, looking at a fixed point, both set at construction; it
 * reports zero speed and a ten-percent ease for rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace PenaltyShootout
{
	public class StaticCamera : Camera.IFollowCamera
	{
		/// <summary>
		/// Not read within this class.
		/// </summary>
		public Camera.IFollowCamera PreviousCamera;
		Vector3 pos;
		Vector3 lookAt;

		public StaticCamera(Vector3 pos, Vector3 lookAt)
		{
			this.pos = pos;
			this.lookAt = lookAt;
		}
		#region IFollowCamera Members

		public Vector3 LookAtPosition
		{
			get { return lookAt; }
		}

		public Vector3 CameraPosition
		{
			get { return pos; }
		}

		public bool MatchLeftRightRotation
		{
			get { return true; }
		}

		public bool MatchUpDownRotation
		{
			get { return true; }
		}

		public float CameraSpeed
		{
			get { return 0.0f; }
		}

		public Camera.TweenType TweenRotation
		{
			get { return Camera.TweenType.TenPercentEase; }
		}

		#endregion
	}
}
