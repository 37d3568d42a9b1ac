/*
 * Queues XML load and save requests and runs them one at a time against an XNA storage container.
 * The game calls Update repeatedly. Each call takes the oldest queued request, obtains a
 * StorageDevice through the asynchronous selector, opens the container and then starts a worker
 * thread running DoLoad or DoSave. The worker sets Progress, calls the request's callback,
 * disposes the container and clears currentRequest and thread. Update polls thread to know when it
 * may start the next request.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Threading;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Aqualibrium
{
    /// <summary>
    /// One load or save of a file as type dataType. Progress starts as InProgress and
    /// StorageManager sets it to the outcome; a successful load leaves the deserialized object in
    /// Data.
    /// </summary>
    public class StorageManagerRequest
    {
        public enum RequestType
        {
            Load,
            Save
        }
        public enum RequestProgress
        {
            InProgress,
            NoStorageDevice,
            Success,
            Failure
        }

        /// <summary>
        /// Called once when the request finishes, on the worker thread that ran it.
        /// </summary>
        public delegate void StorageCallback(StorageManagerRequest request);
        private StorageCallback callback;

        private RequestType type;
        private RequestProgress progress;

        private object data;
        private Type dataType;
        private string filename;

        public string Filename
        {
            get { return filename; }
        }
        public object Data
        {
            get { return data; }
            set { data = value; }
        }
        public Type DataType
        {
            get { return dataType; }
        }
        public RequestType Type
        {
            get { return type; }
        }
        public RequestProgress Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        public StorageCallback Callback
        {
            get { return callback; }
        }

        public StorageManagerRequest(RequestType type,
                                     string filename,
                                     object data,
                                     Type dataType,
                                     StorageCallback callback)
        {
            this.type = type;
            this.filename = filename;
            this.data = data;
            this.dataType = dataType;
            this.callback = callback;

            // A save must carry an object to serialize; a load may pass null and has Data filled
            // in by DoLoad.
            if (type == RequestType.Save && data == null)
            {
                throw new System.Exception("No data was provided for saving");
            }

            progress = RequestProgress.InProgress;
        }

        /// <summary>
        /// Has no data and no callback, so the outcome is only seen by polling Progress.
        /// </summary>
        public StorageManagerRequest(RequestType type,
                                     string filename,
                                     Type dataType)
            : this(type, filename, null, dataType, null)
        {
        }

        public StorageManagerRequest(RequestType type,
                                     string filename,
                                     Type dataType,
                                     StorageCallback callback)
            : this(type, filename, null, dataType, callback)
        {
        }
    }

    public class StorageManager
    {
        private GameMain game;
        /// <summary>
        /// Non-null while a worker runs; the worker resets it to null when it finishes, and Update
        /// waits for that.
        /// </summary>
        private Thread thread = null;
        /// <summary>
        /// Shared by the selector and the container open. Only one is outstanding at a time,
        /// because Update chooses between them by whether device is null.
        /// </summary>
        private IAsyncResult result;

        private List<StorageManagerRequest> requests;
        private StorageDevice device;
        private StorageContainer container;

        private StorageManagerRequest currentRequest;
        /// <summary>
        /// Set by Reset. Update drops the device only once no request is queued or current, so the
        /// next request shows the selector again.
        /// </summary>
        private bool reset;
        /// <summary>
        /// While false, requests finish as NoStorageDevice without showing the selector.
        /// </summary>
        private bool enabled;

        public StorageManager(GameMain game)
        {
            this.game = game;
            this.requests = new List<StorageManagerRequest>();

            this.reset = false;
            this.enabled = true;
        }

        /// <summary>
        /// A queued request with the same type and filename is replaced in its existing slot rather
        /// than added twice. Example: with [Save a, Load b] queued, a new Save a overwrites slot 0
        /// and the queue stays two long. The request being run is no longer in the list, so it is
        /// never replaced.
        /// </summary>
        public void Request(StorageManagerRequest request)
        {
            for (int i = 0; i < requests.Count; ++i)
            {
                StorageManagerRequest r = requests[i];
                if (r.Type == request.Type &&
                    r.Filename == request.Filename)
                {
                    requests[i] = request;
                    return;
                }
            }
            requests.Add(request);
        }

        public bool IsBusy
        {
            get { return requests.Count != 0 || currentRequest != null; }
        }
        public int Count
        {
            get { return requests.Count; }
        }

        /// <summary>
        /// Runs on the worker thread. Exceptions from opening or deserializing are swallowed, and
        /// success is judged afterwards by whether Data is non-null. A null result with a
        /// disconnected device reports NoStorageDevice and drops the device; any other null result
        /// is a Failure.
        /// </summary>
        private void DoLoad()
        {
            // Load
            if (container != null)
            {
                Stream stream = null;
                try
                {
                    stream = container.OpenFile(currentRequest.Filename, FileMode.Open);
                    XmlSerializer serializer = new XmlSerializer(currentRequest.DataType);
                    currentRequest.Data = serializer.Deserialize(stream);
                }
                catch (Exception) { }

                if (stream != null)
                {
                    stream.Close();
                }
                // The container is disposed after every request, so Update opens a fresh one for
                // the next.
                container.Dispose();
                container = null;


                // get status of load
                if (currentRequest.Data == null)
                {
                    if (device != null && device.IsConnected == false)
                    {
                        currentRequest.Progress = StorageManagerRequest.RequestProgress.NoStorageDevice;
                        device = null;
                    }
                    else
                    {
                        currentRequest.Progress = StorageManagerRequest.RequestProgress.Failure;
                    }
                }
                else
                {
                    currentRequest.Progress = StorageManagerRequest.RequestProgress.Success;
                }
            }
            else
            {
                // Load failed, no container
                currentRequest.Progress = StorageManagerRequest.RequestProgress.NoStorageDevice;
                device = null;
            }
            // The callback runs before currentRequest and thread are cleared, so IsBusy is still
            // true inside it.
            if (currentRequest.Callback != null)
            {
                currentRequest.Callback(currentRequest);
            }
            currentRequest = null;
            thread = null;
        }

        /// <summary>
        /// Mirrors DoLoad, except that Success is set inside the try right after Serialize, and an
        /// exception is classed by whether the device is still connected. FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        private void DoSave()
        {
            // Save
            if (container != null)
            {
                Stream stream = null;
                try
                {
                    stream = container.OpenFile(currentRequest.Filename, FileMode.Create);
                    XmlSerializer serializer = new XmlSerializer(currentRequest.DataType);
                    serializer.Serialize(stream, currentRequest.Data);
                    currentRequest.Progress = StorageManagerRequest.RequestProgress.Success;
                }
                catch (Exception)
                {
                    if (device != null && device.IsConnected == false)
                    {
                        currentRequest.Progress = StorageManagerRequest.RequestProgress.NoStorageDevice;
                        device = null;
                    }
                    else
                    {
                        currentRequest.Progress = StorageManagerRequest.RequestProgress.Failure;
                    }
                }

                if (stream != null)
                {
                    stream.Close();
                }
                container.Dispose();
                container = null;
            }
            else
            {
                // Save failed, no container
                currentRequest.Progress = StorageManagerRequest.RequestProgress.NoStorageDevice;
                device = null;
            }

            if (currentRequest.Callback != null)
            {
                currentRequest.Callback(currentRequest);
            }
            currentRequest = null;
            thread = null;
        }


        /// <summary>
        /// Drops only queued requests; one already running still completes and calls its callback.
        /// </summary>
        public void CancelPendingRequests()
        {
            this.requests.RemoveRange(0, this.requests.Count);
        }

        public void Enable()
        {
            this.enabled = true;
        }

        /// <summary>
        /// The queue is cleared and the manager re-enabled at once, but forgetting the device waits
        /// until Update finds the manager idle.
        /// </summary>
        public void Reset()
        {
            reset = true;
            CancelPendingRequests();
            Enable();
        }

        /// <summary>
        /// Never blocks: each call advances the current request by at most one stage (device,
        /// container, thread) and returns, so it must be called repeatedly.
        /// </summary>
        public void Update()
        {
            if (thread != null)
            {
                // Busy...
                return;
            }

            if (currentRequest == null)
            {
                // Any Requests
                if (requests.Count != 0)
                {
                    currentRequest = requests[0];
                    requests.RemoveAt(0);
                }
                else if (reset)
                {
                    device = null;
                    reset = false;
                }
            }

            if (currentRequest != null)
            {
                // device and container checks
                bool ready = false;
                if (device == null)
                {
                    if (enabled)
                    {
                        // Selector and container calls are started or finished only when the game
                        // has no components or the Guide is not visible; otherwise this waits for
                        // a later Update.
                        if (game.Components.Count == 0 || Guide.IsVisible == false)
                        {
                            // async opening device
                            if (result == null)
                            {
                                result = StorageDevice.BeginShowSelector(null, null);
                            }
                            if (result != null && result.IsCompleted)
                            {
                                device = StorageDevice.EndShowSelector(result);
                                result = null;
                                // If no device was chosen, the request still runs with a null
                                // container, and DoLoad or DoSave report NoStorageDevice.
                                if (device == null)
                                {
                                    ready = true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With the manager disabled, the selector is skipped and the request fails
                        // at once as NoStorageDevice.
                        ready = true;
                    }
                }
                else
                {
                    if (container == null )
                    {
                        if (game.Components.Count == 0 || Guide.IsVisible == false)
                        {
                            if (result == null)
                            {
                                if (device != null && device.IsConnected == true)
                                {
                                    result = device.BeginOpenContainer("Aqualibrium",
                                        null, null);
                                }
                                else
                                {
                                    device = null;
                                    ready = true;
                                }
                            }
                            if (result != null && result.IsCompleted)
                            {
                                if (device != null && device.IsConnected == true)
                                {
                                    // If the device disconnected while the container was opening,
                                    // container stays null and the request fails as
                                    // NoStorageDevice.
                                    container = device.EndOpenContainer(result);
                                }
                                else
                                {
                                    device = null;
                                }
                                result = null;
                                ready = true;
                            }
                        }
                    }
                    else
                    {
                        ready = true;
                    }
                }

                // only run thread when container is ready, or load/save will fail
                if (ready == true)
                {
                    switch (currentRequest.Type)
                    {
                        // if container == null, this is a NoStorageDevice error
                        // Handled in Load/Save functions

                        case StorageManagerRequest.RequestType.Load:
                            thread = new Thread(new ThreadStart(DoLoad));
                            thread.Start();
                            break;

                        case StorageManagerRequest.RequestType.Save:
                            thread = new Thread(new ThreadStart(DoSave));
                            thread.Start();
                            break;
                    }

                    // disable the storage manager if we failed to get a device/container
                    if (device == null)
                    {
                        // Later requests then fail quickly until Enable or Reset is called.
                        enabled = false;
                    }
                }
            }
        }
    }
}
