using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// Describes the position of a single bone at a point in time.
    /// This is the same as AnimationClip.Keyframe, except the public
    /// setter for the Transform is replaced by a ContentSerializerAttribute.
    /// </summary>
    public class AvatarKeyFrame
    {
        [ContentSerializerAttribute]
        public int Bone { get; private set; }
        [ContentSerializerAttribute]
        public TimeSpan Time { get; private set; }
        /// <summary>
        /// Bone transform relative to its parent, NOT an absolute bone transform
        /// </summary>
        [ContentSerializerAttribute]
        public Matrix Transform { get; private set; }

        private AvatarKeyFrame() { }

        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }
    }
}
