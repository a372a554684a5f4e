/*
 * Event payloads: GraphicsEventArgs carries one Graphics snapshot from AssettoCorsa to its
 * GraphicsUpdated subscribers, and GameStatusEventArgs wraps a single AC_STATUS value.
 */
using System;

namespace AssettoCorsaSharedMemory {
    public delegate void GraphicsUpdatedHandler(object sender, GraphicsEventArgs e);

    public class GraphicsEventArgs : EventArgs {
        /// <summary>
        /// Graphics is a struct, so each event argument holds its own copy of the snapshot.
        /// </summary>
        public Graphics Graphics { get; private set; }

        public GraphicsEventArgs(Graphics graphics) {
            Graphics = graphics;
        }
    }

    public class GameStatusEventArgs : EventArgs {
        public AC_STATUS GameStatus { get; private set; }

        public GameStatusEventArgs(AC_STATUS status) {
            GameStatus = status;
        }
    }
}
