/*
 * Static utilities shared across screens: setting presence on every signed-in profile, guarding
 * the trial-mode marketplace behind Live sign-in and purchase privileges, polling four gamepads
 * and the keyboard for a start press, and cycling through in-game music. The buy check keeps its
 * last message box in a static field so repeated calls do not stack duplicates while one is still
 * among the game's components. The music order is shuffled once on first use and then repeats in
 * that order.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Lutas;
using Lutas.GUI;

namespace PenaltyShootout
{
    internal class Helpers
    {
        /// <summary>
        /// Last message box ShowBuyMenu added; checked against game.Components so a second one is
        /// not added while the first is still showing.
        /// </summary>
        private static GameMessageBox infoMessageBox;

        public static void SetPresenceMode(GamerPresenceMode mode)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer != null)
                {
                    gamer.Presence.PresenceMode = mode;
                }
            }
        }
        /// <summary>
        /// Sets mode and value together on every non-null signed-in profile.
        /// </summary>
        public static void SetPresenceModeValue(GamerPresenceMode mode, int value)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer != null)
                {
                    gamer.Presence.PresenceMode = mode;
                    gamer.Presence.PresenceValue = value;
                }
            }
        }

        /// <summary>
        /// This shows a menu that allows you to purchase more game products. 
        /// It returns false if the given player cannot purchase.
        /// </summary>
        public static bool ShowBuyMenu(Game game, PlayerIndex player, SimpleInput input)
        {
            try
            {
                // Outside trial mode nothing is shown and the method falls through to return true.
                if (Guide.IsTrialMode)
                {
                    SignedInGamer signedInGamer = SignedInGamer.SignedInGamers[player];

                    // One message covers two cases, no profile at that index or a local profile
                    // without Live; the local profile case gets an extra sentence prefixed.
                    if (signedInGamer == null || !signedInGamer.IsSignedInToLive)
                    {
                        if (infoMessageBox == null || !game.Components.Contains(infoMessageBox))
                        {
                            string msg = "Please sign in with a Live Enabled account to purchase.";
                            if (signedInGamer != null)
                                msg = "Player is not a Live Enabled account. " + msg;

                            game.Components.Add(infoMessageBox =
                                new GameMessageBox(
                                game,
                                GameMessageBox.MessageBoxTitle.Upgrade,
                                input,
                                msg,
                                true,
                                false));
                        }
                        return false;
                    }
                    if (!signedInGamer.Privileges.AllowPurchaseContent)
                    {
                        // Only membership in Components is tested here, with no separate null
                        // check on the field.
                        if (!game.Components.Contains(infoMessageBox))
                        {
                            game.Components.Add(infoMessageBox =
                                new GameMessageBox(
                                game,
                                GameMessageBox.MessageBoxTitle.Upgrade,
                                input,
                                "This Live account is not allowed to purchase content.",
                                true,
                                false));
                        }
                        return false;
                    }

                    // Opens the marketplace for this player; the method then returns true.
                    Guide.ShowMarketplace(player);
                }
            }
            catch (Exception)
            {
                // Any exception from the profile lookup, privilege check or Guide calls becomes
                // false, the same answer as a player who cannot purchase.
                return false;
            }
            return true;
        }

        /// <summary>
        /// True if any of the four connected pads has A or Start held, or Space is held; it samples
        /// current state, so a held button keeps returning true on later calls.
        /// </summary>
        public static bool CheckButtonStarted()
        {
            GamePadState[] gamePadState = {
                                  GamePad.GetState(PlayerIndex.One),
                                  GamePad.GetState(PlayerIndex.Two),
                                  GamePad.GetState(PlayerIndex.Three),
                                  GamePad.GetState(PlayerIndex.Four),
                              };

            for (int i = 0; i < 4; i++)
            {
                if (gamePadState[i].IsConnected)
                {
                    if (gamePadState[i].Buttons.A == ButtonState.Pressed || gamePadState[i].Buttons.Start == ButtonState.Pressed)
                    {
                        return true;
                    }
                }
            }
            if (Keyboard.GetState().IsKeyDown(Keys.Space))
            {
                return true;
            }
            return false;
        }

        public static string[] InGameMusicTracks = {
                "GettingSafer",
                "InSearchOfTreasures",
            };

        /// <summary>
        /// Shared by every call: trackOrder is built once on first use and nextTrack indexes into
        /// it.
        /// </summary>
        static Random random = new Random();
        static int[] trackOrder;
        static int nextTrack = 0;
        public static string GetNextMusicTrack()
        {
            if (trackOrder == null)
            {
                // Shuffle the tracks for the first run
                trackOrder = new int[InGameMusicTracks.Length];
                for (int i = 0; i < InGameMusicTracks.Length; i++)
                {
                    trackOrder[i] = i;
                }
                // Fishers-Yates shuffle
                for (int i = InGameMusicTracks.Length - 1; i >= 0; i--)
                {
                    int tmp = trackOrder[i];
                    // Picks from 0 to i inclusive, so a position can keep its own value; at i = 0
                    // the swap is with itself.
                    int swapIndex = random.Next(i + 1);
                    trackOrder[i] = trackOrder[swapIndex];
                    trackOrder[swapIndex] = tmp;
                }
            }

            // Incremented before use, so the first call returns trackOrder[1], not trackOrder[0];
            // with two tracks the positions then alternate 0, 1, 0.
            nextTrack++;
            if (nextTrack >= InGameMusicTracks.Length)
            {
                nextTrack = 0;
            }

            return Helpers.InGameMusicTracks[trackOrder[nextTrack]];
        }
    }
}
