/*
 * Mirrors the page byte for byte. With Pack=4 and Unicode, each ByValTStr string takes SizeConst
 * UTF-16 characters of 2 bytes each, inline. For example, three 4-byte enums and ints take 12
 * bytes, then four 15-character strings add 4 × 30 = 120, which puts CompletedLaps at offset 132.
 */
using System.Runtime.InteropServices;

namespace AssettoCorsaSharedMemory {
    /// <summary>
    /// The game's graphics page, field by field in the order the game writes it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct Graphics {
        public int PacketId;
        public AC_STATUS Status;
        public AC_SESSION_TYPE Session;
        /// <summary>
        /// Holds 15 UTF-16 characters, 30 bytes. When marshaling out, at most 14 characters fit
        /// before the terminating null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string CurrentTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string LastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string BestTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string Split;
        public int CompletedLaps;
        public int Position;
        public int iCurrentTime;
        public int iLastTime;
        public int iBestTime;
        public float SessionTimeLeft;
        public float DistanceTraveled;
        public int IsInPit;
        public int CurrentSectorIndex;
        public int LastSectorTime;
        public int NumberOfLaps;
        /// <summary>
        /// 33 characters are 66 bytes, ending at offset 242. Two bytes of padding follow so that
        /// ReplayTimeMultiplier starts 4-aligned at 244.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string TyreCompound;
        public float ReplayTimeMultiplier;
        public float NormalizedCarPosition;
        public Coordinates CarCoordinates;
        public float PenaltyTime;
        public AC_FLAG_TYPE Flag;
    }
}
