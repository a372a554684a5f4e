/*
 * Declares the shared types for reading Assetto Corsa shared memory data: a handler signature for
 * game status change events, enums for memory connection state, game status, session type and
 * flag, and a three-float coordinate struct.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.IO.MemoryMappedFiles;
using System;

using System.Runtime.ExceptionServices;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;



// Extensions to retrieve Shared Memory data from Assetto Corsa game
namespace AssettoCorsaSharedMemory {
    public delegate void GameStatusChangedHandler(object sender, GameStatusEventArgs e);

    /// <summary>
    /// Unlike the other enums this one has no access modifier, so it is internal to the assembly.
    /// </summary>
    enum AC_MEMORY_STATUS {
        DISCONNECTED,
        CONNECTING,
        CONNECTED
    }

    public enum AC_STATUS {
        AC_OFF,
        AC_REPLAY,
        AC_LIVE,
        AC_PAUSE
    }

    public enum AC_SESSION_TYPE {
         /// <summary>
         /// AC_UNKNOWN is pinned at -1, so the rest count on from 0: AC_PRACTICE is 0 and AC_DRAG
         /// is 6.
         /// </summary>
         AC_UNKNOWN = -1,
        AC_PRACTICE,
        AC_QUALIFY,
        AC_RACE,
        AC_HOTLAP,
        AC_TIME_ATTACK,
        AC_DRIFT,
        AC_DRAG
    }

    public enum AC_FLAG_TYPE {
        AC_NO_FLAG,
        AC_BLUE_FLAG,
        AC_YELLOW_FLAG,
        AC_BLACK_FLAG,
        AC_WHITE_FLAG,
        AC_CHECKERED_FLAG,
        AC_PENALTY_FLAG
    }


    public struct Coordinates {
        public float X;
        public float Y;
        public float Z;
    }
}
