/*
 * Polls the game's graphics page, a named memory-mapped file, and hands each snapshot to
 * GraphicsUpdated subscribers. Start moves the status from DISCONNECTED to CONNECTING and tries to
 * open the mapping, and a 2-second retry timer repeats the attempt until it succeeds. On success
 * the retry timer stops, the status becomes CONNECTED, and the one-shot graphics timer starts.
 * Each graphics tick copies one Graphics struct from the start of the mapping, raises the event,
 * then re-arms itself.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Timers;

namespace AssettoCorsaSharedMemory {
    /// <summary>
    /// Reads the game's graphics page from its shared memory and raises GraphicsUpdated every GraphicsInterval ms.
    /// </summary>
    public class AssettoCorsa {
        /// <summary>
        /// Fires ConnectToSharedMemory until the mapping opens, and also serves as the lock object
        /// that serialises connection attempts.
        /// </summary>
        private Timer sharedMemoryRetryTimer;
        private Timer graphicsTimer;
        /// <summary>
        /// Goes DISCONNECTED, then CONNECTING, then CONNECTED. Start acts only from DISCONNECTED,
        /// so calling it a second time does nothing.
        /// </summary>
        private AC_MEMORY_STATUS memoryStatus = AC_MEMORY_STATUS.DISCONNECTED;
        private MemoryMappedFile graphicsMMF;

        public event GraphicsUpdatedHandler GraphicsUpdated;

        public AssettoCorsa() {
            // AutoReset keeps its default of true, so the timer fires every 2000 ms until
            // ConnectToSharedMemory stops it.
            sharedMemoryRetryTimer = new Timer(2000);
            sharedMemoryRetryTimer.Elapsed += sharedMemoryRetryTimer_Elapsed;
            graphicsTimer = new Timer(1000);
            // Fires once per Start. The handler re-arms it at the end, so reads never overlap and
            // the next read comes one interval after the previous handler finished.
            graphicsTimer.AutoReset = false;
            graphicsTimer.Elapsed += graphicsTimer_Elapsed;
        }

        /// <summary>
        /// Delay in ms between the end of one graphics read and the next, 1000 by default.
        /// System.Timers.Timer rejects values of zero or less.
        /// </summary>
        public double GraphicsInterval {
            get { return graphicsTimer.Interval; }
            set { graphicsTimer.Interval = value; }
        }

        /// <summary>
        /// Connects to the shared memory, and keeps trying while the game has not created it yet.
        /// </summary>
        public void Start() {
            if (memoryStatus != AC_MEMORY_STATUS.DISCONNECTED)
                return;
            memoryStatus = AC_MEMORY_STATUS.CONNECTING;
            // The timer is started before the first direct attempt, so a miss is retried 2 s later
            // without further calls.
            sharedMemoryRetryTimer.Start();
            ConnectToSharedMemory();
        }

        private void sharedMemoryRetryTimer_Elapsed(object sender, ElapsedEventArgs e) {
            ConnectToSharedMemory();
        }

        private void ConnectToSharedMemory() {
            // Retry ticks run on thread-pool threads and can race the direct call from Start.
            // Inside the lock, the status check makes every attempt after the first success return
            // at once.
            lock (sharedMemoryRetryTimer) {
                if (memoryStatus != AC_MEMORY_STATUS.CONNECTING)
                    return;
                try {
                    // Throws FileNotFoundException until the game has created the mapping.
                    // Returning leaves the status CONNECTING, so the next retry tick tries again.
                    graphicsMMF = MemoryMappedFile.OpenExisting("Local\\acpmf_graphics");
                }
                catch (FileNotFoundException) {
                    return;
                }
                // Stopping retries before setting CONNECTED and starting reads means only one
                // successful attempt starts the graphics timer.
                sharedMemoryRetryTimer.Stop();
                memoryStatus = AC_MEMORY_STATUS.CONNECTED;
                graphicsTimer.Start();
            }
        }

        private void graphicsTimer_Elapsed(object sender, ElapsedEventArgs e) {
            // Marshal.SizeOf gives the unmanaged size of the Pack=4 layout, which is the number of
            // bytes the game's page holds for one Graphics.
            byte[] bytes = new byte[Marshal.SizeOf(typeof(Graphics))];
            using (var stream = graphicsMMF.CreateViewStream()) {
                // The view stream starts at offset 0, so the struct is always read from the start
                // of the mapping.
                stream.Read(bytes, 0, bytes.Length);
            }
            // Pinning keeps the buffer's address fixed while PtrToStructure reads from it. The
            // handle can be freed at once because the result is a separate managed struct.
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Graphics graphics = (Graphics)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Graphics));
            handle.Free();

            // The finally re-arms the one-shot timer even when a subscriber throws, so polling
            // continues.
            try {
                if (GraphicsUpdated != null)
                    GraphicsUpdated(this, new GraphicsEventArgs(graphics));
            }
            finally {
                graphicsTimer.Start();
            }
        }
    }
}
