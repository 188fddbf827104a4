using System;
using System.Runtime.InteropServices;

namespace ProjectVodka
{
    /// <summary>
    /// Categories of information that WTInfo() returns
    /// </summary>
    public enum InfoCategory : uint
    {
        /// <summary>
        /// The default context of the system
        /// </summary>
        DEFCONTEXT = 3
    }

    /// <summary>
    /// Window messages that the driver posts
    /// </summary>
    public enum PACKETHEADER
    {
        /// <summary>
        /// A packet is ready; WParam holds its serial number and LParam its context
        /// </summary>
        WT_PACKET = 0x7FF0
    }

    /// <summary>
    /// Options of a logging context
    /// </summary>
    [Flags]
    public enum ContextOption : uint
    {
        /// <summary>
        /// A system cursor context
        /// </summary>
        SYSTEM = 0x1,
        /// <summary>
        /// The driver posts packet messages to the owning window
        /// </summary>
        MESSAGES = 0x4,
        /// <summary>
        /// The driver posts cursor messages to the owning window
        /// </summary>
        CSRMESSAGES = 0x8
    }

    /// <summary>
    /// Bits naming the fields of a packet
    /// </summary>
    [Flags]
    public enum WTPKT : uint
    {
        /// <summary>
        /// Status of the cursor
        /// </summary>
        STATUS = 0x2,
        /// <summary>
        /// The fields that changed since the previous packet
        /// </summary>
        CHANGED = 0x8,
        /// <summary>
        /// The cursor that made the packet
        /// </summary>
        CURSOR = 0x20,
        /// <summary>
        /// The state of the buttons
        /// </summary>
        BUTTONS = 0x40,
        /// <summary>
        /// The x coordinate
        /// </summary>
        X = 0x80,
        /// <summary>
        /// The y coordinate
        /// </summary>
        Y = 0x100,
        /// <summary>
        /// The tip pressure
        /// </summary>
        NORMAL_PRESSURE = 0x400
    }

    /// <summary>
    /// Button codes of a packet in relative button mode: the code in the high word, the button number in the low word
    /// </summary>
    public enum RelativeButton : uint
    {
        /// <summary>
        /// The pen tip was released
        /// </summary>
        UP = 0x10000,
        /// <summary>
        /// The pen tip was pressed
        /// </summary>
        DOWN = 0x20000
    }

    /// <summary>
    /// A logging context in the Unicode layout of WTInfoW() and WTOpenW()
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct LOGCONTEXT
    {
        public fixed char lcName[40];
        public ContextOption lcOptions;
        public uint lcStatus;
        public uint lcLocks;
        public uint lcMsgBase;
        public uint lcDevice;
        public uint lcPktRate;
        public WTPKT lcPktData;
        public WTPKT lcPktMode;
        public WTPKT lcMoveMask;
        public uint lcBtnDnMask;
        public uint lcBtnUpMask;
        public int lcInOrgX;
        public int lcInOrgY;
        public int lcInOrgZ;
        public int lcInExtX;
        public int lcInExtY;
        public int lcInExtZ;
        public int lcOutOrgX;
        public int lcOutOrgY;
        public int lcOutOrgZ;
        public int lcOutExtX;
        public int lcOutExtY;
        public int lcOutExtZ;
        public int lcSensX;
        public int lcSensY;
        public int lcSensZ;
        public int lcSysMode;
        public int lcSysOrgX;
        public int lcSysOrgY;
        public int lcSysExtX;
        public int lcSysExtY;
        public int lcSysSensX;
        public int lcSysSensY;
    }

    /// <summary>
    /// A packet with the fields that WinTabContext.Open() asks for, in the driver's order
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PACKET
    {
        public uint pkStatus;
        public WTPKT pkChanged;
        public uint pkCursor;
        public uint pkButtons;
        public int pkX;
        public int pkY;
        public uint pkNormalPressure;
    }

    /// <summary>
    /// The packet handed to the events of WinTabMessenger
    /// </summary>
    public struct PacketEventArgs
    {
        /// <summary>
        /// The packet that was fetched from the driver
        /// </summary>
        public PACKET pkts;
    }

    /// <summary>
    /// Handles WinTabMessenger.NewPackets
    /// </summary>
    public delegate void NewPacketsHandler(PacketEventArgs e);
    /// <summary>
    /// Handles WinTabMessenger.ButtonDown
    /// </summary>
    public delegate void ButtonDownHandler(PacketEventArgs e);
    /// <summary>
    /// Handles WinTabMessenger.ButtonUp
    /// </summary>
    public delegate void ButtonUpHandler(PacketEventArgs e);
    /// <summary>
    /// Handles WinTabMessenger.CursorMove
    /// </summary>
    public delegate void CursorMoveHandler(PacketEventArgs e);
    /// <summary>
    /// Handles WinTabMessenger.NPressureChange
    /// </summary>
    public delegate void NPressureChangeHandler(PacketEventArgs e);
    /// <summary>
    /// Handles WinTabMessenger.CursorChange
    /// </summary>
    public delegate void CursorChangeHandler(PacketEventArgs e);
}
