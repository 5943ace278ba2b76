/*
 * Stand-in for the Xbox-only Microsoft.Xna.Framework.GamerServices (XNA 4.0), which MonoGame does
 * not have: only the members the game calls. No gamer is ever signed in, the game always runs as
 * the unpaid trial, the Guide is never visible and the marketplace cannot be shown. Avatars are
 * random descriptions whose renderer draws nothing; their animations hold identity bone transforms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool isTrialMode = true;

        public static bool IsTrialMode { get { return isTrialMode; } }
        public static bool IsVisible { get { return false; } }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new InvalidOperationException("The marketplace is not available.");
        }
    }

    public enum GamerPresenceMode { None }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public class SignedInGamer : Gamer
    {
        public bool IsSignedInToLive { get { return false; } }
        public GamerPresence Presence { get; } = new GamerPresence();
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    /// <summary>The gamers signed in: always none, so every index answers null.</summary>
    public class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index] { get { return null; } }
        public IEnumerator<SignedInGamer> GetEnumerator() { yield break; }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>An operation that has already completed when it is handed to its callback.</summary>
    class CompletedResult : IAsyncResult
    {
        public CompletedResult(object state, object result) { AsyncState = state; Result = result; }
        public object Result { get; }
        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }

        public static IAsyncResult Run(AsyncCallback callback, object state, object result)
        {
            IAsyncResult asyncResult = new CompletedResult(state, result);
            if (callback != null)
                callback(asyncResult);
            return asyncResult;
        }
    }

    public enum AvatarBodyType { Female, Male }

    public class AvatarDescription
    {
        static readonly Random random = new Random();

        public AvatarBodyType BodyType { get; private set; }
        public bool IsValid { get; private set; }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription { BodyType = (AvatarBodyType)random.Next(2), IsValid = true };
        }

        /// <summary>
        /// The gamer is ignored and the callback runs before this returns, with a description whose
        /// IsValid is false, unlike XNA, which fetches the gamer's avatar asynchronously.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            return CompletedResult.Run(callback, state, new AvatarDescription());
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return (AvatarDescription)((CompletedResult)result).Result;
        }
    }

    public enum AvatarRendererState { Loading, Ready, Unavailable }

    public struct AvatarExpression { }

    public enum AvatarAnimationPreset { Stand4, Wave, MaleAngry, Celebrate, RefuseStart }

    /// <summary>Holds the avatar's pose and lighting, and draws nothing.</summary>
    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = 71;

        static readonly ReadOnlyCollection<Matrix> bindPose = new ReadOnlyCollection<Matrix>(Identities());
        static readonly ReadOnlyCollection<int> parentBones = new ReadOnlyCollection<int>(new List<int>(new int[BoneCount]).ConvertAll(i => -1));

        public AvatarRenderer(AvatarDescription description) : this(description, false) { }
        /// <summary>
        /// The description and loading flag are ignored and State is Ready at once, where XNA
        /// starts in Loading while the avatar loads.
        /// </summary>
        public AvatarRenderer(AvatarDescription description, bool useLoadingEffect) { State = AvatarRendererState.Ready; }

        internal static Matrix[] Identities()
        {
            Matrix[] bones = new Matrix[BoneCount];
            for (int i = 0; i < BoneCount; i++)
                bones[i] = Matrix.Identity;
            return bones;
        }

        public AvatarRendererState State { get; private set; }
        public ReadOnlyCollection<Matrix> BindPose { get { return bindPose; } }
        public ReadOnlyCollection<int> ParentBones { get { return parentBones; } }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 LightDirection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression) { }
        public void Dispose() { }
    }

    /// <summary>A preset animation: an identity pose whose position runs on with time.</summary>
    public class AvatarAnimation
    {
        public AvatarAnimation(AvatarAnimationPreset preset) { }

        public TimeSpan CurrentPosition { get; set; }
        public ReadOnlyCollection<Matrix> BoneTransforms { get; } = new ReadOnlyCollection<Matrix>(AvatarRenderer.Identities());
        public AvatarExpression Expression { get; } = new AvatarExpression();

        /// <summary>
        /// The loop flag is ignored, so CurrentPosition grows past any end, unlike XNA, where
        /// looping wraps the position back into the animation's length.
        /// </summary>
        public void Update(TimeSpan elapsedAnimationTime, bool loop)
        {
            CurrentPosition += elapsedAnimationTime;
        }
    }
}
