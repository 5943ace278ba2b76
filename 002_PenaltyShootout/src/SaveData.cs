/*
 * Keeps one process-wide copy of the game's options and per-level scores, and moves it to and from
 * an XNA storage container asynchronously. Load and Save first ask the player for a storage device
 * if none is cached, then show a "please wait" message box. Only when that box reports it is
 * displaying does the code open the container; the container callback reads or writes the binary
 * file, disposes the container and closes the box. Active is true while this is pending, IsLoaded
 * after a read completes and WasCancelled when the selector returned no device.
 * CreateSaveDataObject must run first, since it sets the Game and fills data with defaults.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace PenaltyShootout
{
    internal class SaveData
    {
        const string OptionsSave = "options.sav";

        /// <summary>
        /// Fixed count of level scores; the file stores exactly this many, so changing it changes
        /// the file layout.
        /// </summary>
        public const int NumLevels = 16;

        public struct Data
        {
            // Game options data
            public uint[] levelScores;
            public uint unlockedLevel;
            public bool soundOn;
            public bool musicOn;
            public bool rumbleOn;

            // Helps
            public bool showHelp;

            /// <summary>
            /// Allocates levelScores; the load path reads into this array in place, so defaults
            /// must be set before any read.
            /// </summary>
            public void SetDefaultSettings()
            {
                unlockedLevel = 1;
                levelScores = new uint[NumLevels];

                soundOn = true;
                musicOn = true;
                rumbleOn = true;

                showHelp = true;
            }
        }


        public static String StorageName = "AvatarFieldGoal";

        /// <summary>
        /// Set by CreateSaveDataObject; all the state is static, so only the constructor's side
        /// effect on data matters.
        /// </summary>
        static SaveData Instance;
        static Game Game;
        /// <summary>
        /// Cached after a successful selector; later Load or Save calls skip the selector while it
        /// stays connected.
        /// </summary>
        static StorageDevice storage;
        static GameMessageBox saveDataInfobox;

        static bool loaded = false;
        static bool cancelled = false;
        static bool active = false;

        public static Data data;

        public static void CreateSaveDataObject(Game game)
        {
            Instance = new SaveData();
            Game = game;
        }

        public static bool IsLoaded
        {
            get { return loaded; }
        }

        public static bool WasCancelled
        {
            get { return cancelled; }
        }

        public static bool Active
        {
            get { return active; }
        }

        public static void ResetLoadedState()
        {
            loaded = false;
        }

        /// <summary>
        /// Private, so instances come only from CreateSaveDataObject, which resets the shared data
        /// to defaults each time it runs.
        /// </summary>
        private SaveData()
        {
            data = new Data();
            data.SetDefaultSettings();
        }

        private static bool IsStorageValid()
        {
            return storage != null && storage.IsConnected;
        }

        /// <summary>
        /// Begin loading save data from the device
        /// </summary>
        public static void Load()
        {
            // Cleared up front so IsLoaded stays false until this request's read completes.
            loaded = false;

            if (!IsStorageValid())
            {
                // While the Guide is on screen the call just returns, so the caller has to try
                // again later.
                if (Guide.IsVisible)
                    return;
                //SaveData has never been loaded
                object state = "Getting load device";
                try
                {
                    if (!Guide.IsVisible)
                    {
                        active = true;
                        StorageDevice.BeginShowSelector(LoadResult, state);
                    }
                }
                catch (Exception)
                {
                    // If the selector cannot be opened, the operation is abandoned and Active goes
                    // back to false.
                    active = false;
                }
            }
            else
            {
                InternalLoad();
            }
        }

        /// <summary>
        /// Begin saving save data to the device
        /// </summary>
        public static void Save()
        {
            //Storage is not validated, get a device
            if (!IsStorageValid())
            {
                if (Guide.IsVisible)
                    return;
                object state = "Getting save device";
                if (!Guide.IsVisible)
                {
                    active = true;
                    StorageDevice.BeginShowSelector(SaveResult, state);
                }
            }
            else
                InternalSave();
        }

        private static void SaveResult(IAsyncResult result)
        {
            storage = StorageDevice.EndShowSelector(result);
            // A null device means the player dismissed the selector; the operation then ends
            // without touching data.
            cancelled = storage == null;

            if (IsStorageValid())
            {
                InternalSave();
            }
            else
            {
                active = false;
            }
        }

        private static void LoadResult(IAsyncResult result)
        {
            storage = StorageDevice.EndShowSelector(result);
            cancelled = storage == null;

            if (IsStorageValid())
            {
                InternalLoad();
            }
            else
            {
                active = false;
            }
        }

        private static void OpenContainer(StorageDevice storageDevice, AsyncCallback cb, string saveGameName)
        {
            storageDevice.BeginOpenContainer(saveGameName, cb, null);
        }

        private static void PostContainerLoad(IAsyncResult res)
        {
            if (!res.IsCompleted)
                return;

            StorageContainer container;

            try
            {
                // If EndOpenContainer throws InvalidOperationException, the wait box is closed and
                // the operation ends with Active false.
                container = storage.EndOpenContainer(res);
            }
            catch (InvalidOperationException)
            {
                if (Game.Components.Contains(saveDataInfobox))
                {
                    saveDataInfobox.FinishDisplaying();
                    saveDataInfobox = null;
                }

                active = false;
                return;
            }

            res.AsyncWaitHandle.Close();

            try
            {
                string fileName = OptionsSave;

                // A missing file is not an error: loaded becomes true and data keeps its current
                // values.
                if (container.FileExists(fileName))
                {
                    using (Stream stream = container.OpenFile(fileName, FileMode.Open))
                    {
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // Field order must match PostContainerSave exactly: a uint, four
                            // bools, then NumLevels uints, 4 + 4 + 16 × 4 = 72 bytes; musicOn
                            // comes before soundOn here.
                            data.unlockedLevel = reader.ReadUInt32();

                            data.musicOn = reader.ReadBoolean();
                            data.soundOn = reader.ReadBoolean();
                            data.rumbleOn = reader.ReadBoolean();
                            data.showHelp = reader.ReadBoolean();

                            for (int i = 0; i < NumLevels; i++)
                                data.levelScores[i] = reader.ReadUInt32();
                        
                            reader.Close();
                        }
                        stream.Close();

                        // After reading, any unlocked level above 1 is set back to 1.
                        if (data.unlockedLevel > 1)
                            data.unlockedLevel = 1;
                    }
                }

                // An exception during the read skips this line, so IsLoaded stays false, but
                // fields already read keep their new values.
                loaded = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                active = false;
                // The finally block runs on success and failure alike, so once a container is
                // opened Active drops and the container is disposed.
                container.Dispose();
            }

            if (Game.Components.Contains(saveDataInfobox))
            {
                saveDataInfobox.FinishDisplaying();
                saveDataInfobox = null;
            }
        }

        private static void InternalLoad()
        {
            // An existing box is reused rather than stacked, and the handler is attached only when
            // a new box is created.
            if (saveDataInfobox == null)
            {
                Game.Components.Add(saveDataInfobox = new GameMessageBox(Game, GameMessageBox.MessageBoxTitle.None,
                    null, "Loading - please wait", false, false));
                saveDataInfobox.DisplayingMessage +=
                    new GameMessageBox.DisplayingMessageDelegate(loadingInfobox_DisplayingMessage);
            }
            active = true;
        }

        private static void loadingInfobox_DisplayingMessage()
        {
            // A fresh delegate instance still removes the handler, because delegates compare by
            // target and method; this keeps the container from opening more than once per box.
            saveDataInfobox.DisplayingMessage -=
                new GameMessageBox.DisplayingMessageDelegate(loadingInfobox_DisplayingMessage);
            OpenContainer(PostContainerLoad);
        }
 
        private static void PostContainerSave(IAsyncResult res)
        {
            if (!res.IsCompleted)
                return;

            StorageContainer container;

            try
            {
                container = storage.EndOpenContainer(res);
            }
            catch (InvalidOperationException)
            {
                if (Game.Components.Contains(saveDataInfobox))
                {
                    saveDataInfobox.FinishDisplaying();
                    saveDataInfobox = null;
                }

                active = false;
                return;
            }

            res.AsyncWaitHandle.Close();

            try
            {

                string fileName = OptionsSave;

                // FileMode.Create truncates any existing file, so each save rewrites the whole
                // 72-byte record.
                using (Stream stream = container.OpenFile(fileName, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(data.unlockedLevel);

                        writer.Write(data.musicOn);
                        writer.Write(data.soundOn);
                        writer.Write(data.rumbleOn);
                        writer.Write(data.showHelp);

                        for (int i = 0; i < NumLevels; i++)
                            writer.Write(data.levelScores[i]);
                        
                        writer.Close();
                    }
                    stream.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                active = false;
                container.Dispose();
            }

            if (Game.Components.Contains(saveDataInfobox))
            {
                saveDataInfobox.FinishDisplaying();
                saveDataInfobox = null;
            }
        }

        private static void InternalSave()
        {
            if (saveDataInfobox == null)
            {
                Game.Components.Add(saveDataInfobox = new GameMessageBox(Game, GameMessageBox.MessageBoxTitle.None,
                    null, "Saving - please wait", false, false));
                saveDataInfobox.DisplayingMessage += new GameMessageBox.DisplayingMessageDelegate(saveDataInfobox_DisplayingMessage);
            }
            active = true;
        }

        private static void saveDataInfobox_DisplayingMessage()
        {
            saveDataInfobox.DisplayingMessage -= new GameMessageBox.DisplayingMessageDelegate(saveDataInfobox_DisplayingMessage);
            OpenContainer(PostContainerSave);
        }

        /// <summary>
        /// Loads and saves both open the container named by StorageName on the cached device.
        /// </summary>
        private static void OpenContainer(AsyncCallback callback)
        {
            storage.BeginOpenContainer(StorageName, callback, null);
        }
    }
}
