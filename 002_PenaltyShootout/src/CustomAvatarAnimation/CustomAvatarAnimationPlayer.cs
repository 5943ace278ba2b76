/*
 * Loads a custom avatar animation from content and plays it back as one transform per avatar bone.
 * CustomAvatarAnimationDataReader fills a CustomAvatarAnimationData from the content stream; its
 * name, length, keyframes and expression keyframes match the parameters the
 * CustomAvatarAnimationPlayer constructor takes. The player keeps a time-sorted copy of the
 * keyframes. Every write to CurrentPosition, from the constructor, Update or a caller, recomputes
 * the whole bone array that callers read through BoneTransforms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace CustomAvatarAnimation
{
    /// <summary>
    /// A custom avatar animation as content: its name, its length and its keyframes.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public string Name;
        public TimeSpan Length;
        public List<AvatarKeyFrame> Keyframes;
        public List<AvatarExpression> ExpressionKeyframes;
    }

    /// <summary>
    /// Reads CustomAvatarAnimationData: the name, the length in ticks, the keyframe count, then
    /// each keyframe's bone, time in ticks and transform.
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            CustomAvatarAnimationData data = new CustomAvatarAnimationData();
            data.Name = input.ReadString();
            // Length is stored as a tick count (100 ns each), read as an Int64.
            data.Length = TimeSpan.FromTicks(input.ReadInt64());
            int count = input.ReadInt32();
            data.Keyframes = new List<AvatarKeyFrame>(count);
            for (int i = 0; i < count; i++)
                data.Keyframes.Add(new AvatarKeyFrame(input.ReadInt32(), TimeSpan.FromTicks(input.ReadInt64()), input.ReadMatrix()));
            // Expression keyframes are not in the stream, so the list starts empty.
            data.ExpressionKeyframes = new List<AvatarExpression>();
            return data;
        }
    }

    /// <summary>
    /// Plays a custom avatar animation: each bone's transform, relative to its parent, is
    /// interpolated between the keyframes around the current position.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        /// <summary>
        /// A sorted copy: UpdateBoneTransforms stops at the first later keyframe, which gives the
        /// right pair only when keyframes are in time order. The caller's list keeps its own order.
        /// </summary>
        readonly List<AvatarKeyFrame> keyframes;
        /// <summary>
        /// One matrix per avatar bone, indexed by the bone numbers stored in the keyframes.
        /// </summary>
        readonly Matrix[] boneTransforms = new Matrix[AvatarRenderer.BoneCount];
        TimeSpan currentPosition;

        public string Name { get; private set; }
        public TimeSpan Length { get; private set; }
        /// <summary>
        /// Wraps boneTransforms itself, so it shows each recomputation without copying, and callers
        /// cannot write through it.
        /// </summary>
        public ReadOnlyCollection<Matrix> BoneTransforms { get; private set; }
        public List<AvatarExpression> ExpressionKeyframes { get; private set; }

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes, List<AvatarExpression> expressionKeyframes)
        {
            Name = name;
            Length = length;
            this.keyframes = new List<AvatarKeyFrame>(keyframes);
            this.keyframes.Sort((a, b) => a.Time.CompareTo(b.Time));
            ExpressionKeyframes = expressionKeyframes;
            BoneTransforms = new ReadOnlyCollection<Matrix>(boneTransforms);
            // Set through the property so the transforms for time zero exist before first use.
            CurrentPosition = TimeSpan.Zero;
        }

        public TimeSpan CurrentPosition
        {
            get { return currentPosition; }
            // Every set recomputes all bones, even when the value is unchanged; this setter does
            // no clamping, which is left to Update.
            set
            {
                currentPosition = value;
                UpdateBoneTransforms();
            }
        }

        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            TimeSpan position = currentPosition + elapsedAnimationTime;
            // Past the end, a looping animation wraps by the remainder and a non-looping one stays
            // on its last frame. With Length 2 s, 2.5 s becomes 0.5 s when looping and 2 s
            // otherwise. A zero Length is never used as a divisor; it clamps instead.
            if (position >= Length)
                position = loop && Length > TimeSpan.Zero ? TimeSpan.FromTicks(position.Ticks % Length.Ticks) : Length;
            CurrentPosition = position;
        }

        void UpdateBoneTransforms()
        {
            for (int bone = 0; bone < boneTransforms.Length; bone++)
            {
                // For this bone, before ends as the last keyframe at or before the position and
                // after as the first later one; the sorted order lets the scan stop there.
                AvatarKeyFrame before = null, after = null;
                foreach (AvatarKeyFrame keyframe in keyframes)
                {
                    if (keyframe.Bone != bone)
                        continue;
                    if (keyframe.Time <= currentPosition)
                        before = keyframe;
                    else
                    {
                        after = keyframe;
                        break;
                    }
                }
                // Before the first or after the last keyframe, the bone holds that nearest
                // keyframe; a bone with no keyframes gets the identity.
                if (before == null || after == null)
                {
                    AvatarKeyFrame only = before ?? after;
                    boneTransforms[bone] = only == null ? Matrix.Identity : only.Transform;
                    continue;
                }
                // The fraction of the way from before to after: keyframes at 1 s and 3 s with the
                // position at 1.5 s give 0.25. after.Time is strictly later than the position and
                // before.Time is not, so the divisor is never zero.
                float amount = (float)((currentPosition - before.Time).TotalSeconds / (after.Time - before.Time).TotalSeconds);
                boneTransforms[bone] = Interpolate(before.Transform, after.Transform, amount);
            }
        }

        /// <summary>
        /// The matrices are not blended entry by entry. Each is split into scale, rotation and
        /// translation; scale and translation are lerped and rotation is slerped. They are then
        /// rebuilt in scale, rotation, translation order, so the result holds a pure rotation
        /// between keyframes.
        /// </summary>
        static Matrix Interpolate(Matrix from, Matrix to, float amount)
        {
            Vector3 scaleFrom, scaleTo, translationFrom, translationTo;
            Quaternion rotationFrom, rotationTo;
            from.Decompose(out scaleFrom, out rotationFrom, out translationFrom);
            to.Decompose(out scaleTo, out rotationTo, out translationTo);
            return Matrix.CreateScale(Vector3.Lerp(scaleFrom, scaleTo, amount)) *
                Matrix.CreateFromQuaternion(Quaternion.Slerp(rotationFrom, rotationTo, amount)) *
                Matrix.CreateTranslation(Vector3.Lerp(translationFrom, translationTo, amount));
        }
    }
}
