using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace PingPong
{
    /// <summary>
    /// Storage component.
    /// </summary>
    public class Storage : GameComponent
    {
        #region State Enumerator
        /// <summary>
        /// Enumerator of storage state.
        /// </summary>
        public enum State
        {
            /// <summary>
            /// Status starts at None until a device is chosen or the player declines a retry.
            /// </summary>
            None = 0, // No state.
            Invalid, // Invalid state.
            Valid, // Valid state.
        }
        #endregion

        #region Variables
        private State state; // State of storage.

        /// <summary>
        /// Shared by loading and saving, and closed again by CloseContainer.
        /// </summary>
        private Stream stream; // Title storage stream.

        private StorageDevice device; // Title storage device.
        private StorageContainer container; // Title storage container.

        private XmlSerializer serializer; // Serializer for title storage.

        /// <summary>
        /// These flags are set on the calling thread and cleared by async callbacks; the busy-wait
        /// loops spin on them, so they are volatile and each loop reads them afresh.
        /// </summary>
        private volatile bool
            pendent, // Storage device selector currently pendent.
            devbusy, // Storage device is currently busy.
            conbusy; // Storage container is currently busy.

        #endregion
        #region Construction
        /// <summary>
        /// Constructs a new storage component.
        /// </summary>
        public Storage() : base(PingPong.Game)
        {
            // Initialize.
            PingPong.Game.Components.Add(this);
        }
        #endregion
        #region Selection
        /// <summary>
        /// Gets or sets state of storage.
        /// </summary>
        public State Status
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Selects a storage device if there is none selected.
        /// </summary>
        public void SelectDevice()
        {
            // Check if storage is already valid.
            if (state != State.Valid)
            {
                // Yes continue.
                device = null;
                // Cleared in SetDevice once the selector result is ended; LoadGameData and
                // SaveGameData spin until then.
                devbusy = true;
                // Update opens the selector on a later frame, once the Guide is not visible.
                pendent = true;
            }
        }

        /// <summary>
        /// Sets the selected storage device.
        /// </summary>
        /// <param name="result">Result of loading storage device.</param>
        private void SetDevice(IAsyncResult result)
        {
            // The result is ended only when complete; otherwise device stays null and the retry
            // prompt is shown.
            if (result.IsCompleted)
            {
                device = StorageDevice.EndShowSelector(result);
                devbusy = false;
            }

            // Check if have a device.
            if (device != null)
            {
                // Yes with device. Continue.
                LoadGameData();
                // Set after loading, so a second SelectDevice call does nothing once a device was
                // accepted.
                state = State.Valid;
            }
            else
            {
                // Failures when showing the message box are swallowed, so storage then stays in
                // its previous state.
                try
                {
                    // No with device. Ask it not to crash again.
                    while (Guide.IsVisible) { } // Wait before building message box.
                    string title = "Warning", message = "You did not select a valid title storage device. Your configuration will not be saved!\n\nDo you want to retry?";
                    string[] options = {"Yes. Select new storage.", "No. Continue without storage."};
                    Guide.BeginShowMessageBox(title, message, options, 0, MessageBoxIcon.Warning, ReselectDevice, null);
                }
                catch { }
            }
        }

        /// <summary>
        /// Asks the player if they want to reselect storage device.
        /// </summary>
        /// <param name="ar">Result of showing message box.</param>
        private void ReselectDevice(IAsyncResult ar)
        {
            // A null index means the box closed without a choice, which is treated like declining.
            int? index = Guide.EndShowMessageBox(ar);

            // Check if a result has returned.
            if (index != null)
            {
                // Check if player selected to reselect device.
                if(index == 0)
                {
                    // Yes. Reselect.
                    SelectDevice();
                }
                else
                {
                    // No. Do not reselect and continue.
                    state = State.Invalid;
                }
            }
            else
            {
                // No result returned. Continue on.
                state = State.Invalid;
            }
        }
        #endregion
        #region Load/Save
        /// <summary>
        /// Opens storage container.
        /// </summary>
        /// <returns>Was storage container successfully opened?</returns>
        private bool OpenContainer()
        {
            try
            {
                // Initialize.
                conbusy = true;
                // Opening waits on the handle and ContainerReady clears conbusy; any exception
                // reports failure and no container is kept.
                IAsyncResult result = device.BeginOpenContainer("4P-Ping-Pong", ContainerReady, null);
                result.AsyncWaitHandle.WaitOne();
                container = device.EndOpenContainer(result);
                result.AsyncWaitHandle.Close();
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Closes the opened storage container.
        /// </summary>
        private void CloseContainer()
        {
            try
            {
                // Runs after both successful and failed reads or writes, so the stream and
                // container are released each time.
                if (stream != null) stream.Close();
                if (container != null) container.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// Finishes loading storage container.
        /// </summary>
        /// <param name="result">Async result of loading storage container.</param>
        private void ContainerReady(IAsyncResult result)
        {
            // Runs on completion of the open and releases the busy-wait in LoadGameData and
            // SaveGameData.
            conbusy = false;
        }

        /// <summary>
        /// Loads game data from title storage.
        /// </summary>
        public void LoadGameData()
        {
            // Holds defaults, which are applied when there is no device, no file or an unreadable
            // file.
            Gamedata gamedata = new Gamedata();

            // Wait for storage device to be available.
            while (devbusy) { }

            // Check if storage device exists and is connected.
            if (device != null && device.IsConnected)
            {
                // Yes open container.
                if (OpenContainer())
                { 
                    // Wait for storage container to be available.
                    while (conbusy) { }

                    // Check if storage container contains file configuration.
                    if(!container.FileExists("config"))
                    {
                        // No file. Close and load defaults.
                        CloseContainer();
                        // Defaults are applied here, and the code below still tries to open the
                        // file.
                        AssignGamedata(ref gamedata);
                    }

                    // A missing file or bad XML leaves gamedata at its defaults.
                    try
                    {
                        // Yes file. Open it and assign.
                        stream = container.OpenFile("config", FileMode.Open);
                        serializer = new XmlSerializer(typeof(Gamedata));
                        gamedata = (Gamedata)serializer.Deserialize(stream);
                    }
                    catch
                    {
                        // Error in file. Load defaults.
                        gamedata = new Gamedata();
                    }

                    // Close container.
                    CloseContainer();
                }
            }

            // Assign gamedata loaded.
            AssignGamedata(ref gamedata);

        }

        /// <summary>
        /// Assigns gamedata to PingPong.
        /// </summary>
        /// <param name="gamedata">Gamedata.</param>
        private void AssignGamedata(ref Gamedata gamedata)
        {
            // Check if game is on trial mode.
            if (Guide.IsTrialMode)
            {
                // Yes on trial mode. Set all superballs to false.
                gamedata.powerballs = false;
                // In trial mode superballs are forced off even if the saved file enabled them.
                gamedata.breakballs = false;
                gamedata.multiballs = false;
            }

            // Set gamedata to PingPong.
            PingPong.SetBallSpeed((Level)gamedata.speed);
            // Stored values are cast to Level unchecked; the Ball setters map unknown values to
            // Medium.
            PingPong.SetBallSize((Level)gamedata.size);
            PingPong.SetSliderLength((Level)gamedata.length);
            PingPong.SetSliderDifficulty((Level)gamedata.difficulty);
            PingPong.SetPowerballs(gamedata.powerballs);
            PingPong.SetBreakballs(gamedata.breakballs);
            PingPong.SetMultiballs(gamedata.multiballs);
            PingPong.SetVibration(gamedata.vibration);
            PingPong.SetSoundFX(gamedata.soundfx);
        }

        /// <summary>
        /// Saves game data in the title storage device.
        /// </summary>
        public void SaveGameData(Level speed, Level size, Level length, Level difficulty, bool powerballs, bool breakballs, bool multiballs, bool vibration, bool soundfx)
        {
            // Create gamedata.
            Gamedata gamedata = new Gamedata((int)speed, (int)size, (int)length, (int)difficulty, powerballs, breakballs, multiballs, vibration, soundfx);

            // Check if gamedata is successfully created.
            if (gamedata != null)
            {
                // Yes success. Continue to save it.

                // Wait for storage device to be available.
                while (devbusy) { }

                // Check if storage device exists and is connected then open it.
                if (device != null && device.IsConnected)
                {
                    // Yes storage device exists and connected. Open container.
                    if (OpenContainer())
                    {
                        // Wait for storage container to be available.
                        while (conbusy) { }

                        // Check if storage container contains file configuration.
                        if(container.FileExists("config"))
                        {
                            // Yes configuration file exists. Delete it to make way for new file.
                            container.DeleteFile("config");
                        }

                        // Write errors are ignored, and the old file has already been deleted by
                        // then.
                        try
                        {
                            // Open configuration file.
                            stream = container.CreateFile("config");
                            serializer = new XmlSerializer(typeof(Gamedata));

                            // Save configuration file to storage.
                            serializer.Serialize(stream, gamedata);
                        }
                        catch { }

                        // Close container.
                        CloseContainer();
                    }
                }
            }
        }
        #endregion
        #region Management
        /// <summary>
        /// Updates states.
        /// </summary>
        /// <param name="time">Speed of time.</param>
        public override void Update(GameTime time)
        {
            try
            {
                // The selector cannot open while the Guide is visible, so the request waits in
                // pendent across frames.
                if(pendent && !Guide.IsVisible)
                {
                    // Show device selector.
                    StorageDevice.BeginShowSelector(SetDevice, null);
                    pendent = false;
                }
            }
            catch { }

            // Update handler.
            base.Update(time);
        }
        #endregion
    }
}
