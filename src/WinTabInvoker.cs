using System;
using System.Runtime.InteropServices;

namespace ProjectVodka
{
    /// <summary>
    /// A class which encapsulates the underlying WinTab32.DLL from Wacom and translates it into a .NET-compatible format
    /// </summary>
    public static class WinTabInvoker
    {

        // ------------------------
        // SECTION: METHODS
        // ------------------------

        #region Methods

        /// <summary>
        /// Loads the WinTab32.DLL and prepares it for use
        /// </summary>
        /// <returns>True, if the Wacom tablet is connected and has a valid driver installed</returns>
        public static bool LoadWinTab()
        {
            // Load the DLL
            IntPtr hWintab = LoadLibrary("WinTab32.dll");

            // Check for failure
            if (hWintab == IntPtr.Zero) return false;

            // If any export is missing, GetProcAddress yields zero and
            // GetDelegateForFunctionPointer throws on it, so the catch below frees the library and
            // turns that into a false result instead of an exception.
            try
            {
                // Load the individual functions
                IntPtr hWTOpen = GetProcAddress(hWintab, "WTOpenW");
                // Only WTOpen and WTInfo are requested by their wide-character "W" names; the
                // other five exports are requested by their plain names.
                IntPtr hWTClose = GetProcAddress(hWintab, "WTClose");
                // The wide-character variant is the one stored in WTInfo, so the buffers passed to
                // it later get the Unicode layout.
                IntPtr hWTInfo = GetProcAddress(hWintab, "WTInfoW");
                // Serial numbers passed to this function come from WT_PACKET messages, as
                // WinTabMessenger does.
                IntPtr hWTPacket = GetProcAddress(hWintab, "WTPacket");
                IntPtr hWTEnable = GetProcAddress(hWintab, "WTEnable");
                IntPtr hWTOverlap = GetProcAddress(hWintab, "WTOverlap");
                // The delegate type for this export takes a context handle and an owner window,
                // matching the call in WinTabContext.Config.
                IntPtr hWTConfig = GetProcAddress(hWintab, "WTConfig");

                // Convert them into viable function pointers
                WTOpen = (WTOpenDelegate)Marshal.GetDelegateForFunctionPointer(hWTOpen, typeof(WTOpenDelegate));
                // The conversion does not check the delegate signature against the native export,
                // so a mismatched delegate type shows up only when it is called.
                WTClose = (WTCloseDelegate)Marshal.GetDelegateForFunctionPointer(hWTClose, typeof(WTCloseDelegate));
                // If one conversion throws, the delegates assigned before it keep their new values
                // while Valid stays false.
                WTInfo = (WTInfoDelegate)Marshal.GetDelegateForFunctionPointer(hWTInfo, typeof(WTInfoDelegate));
                WTPacket = (WTPacketDelegate)Marshal.GetDelegateForFunctionPointer(hWTPacket, typeof(WTPacketDelegate));
                WTEnable = (WTEnableDelegate)Marshal.GetDelegateForFunctionPointer(hWTEnable, typeof(WTEnableDelegate));
                WTOverlap = (WTOverlapDelegate)Marshal.GetDelegateForFunctionPointer(hWTOverlap, typeof(WTOverlapDelegate));
                WTConfig = (WTConfigDelegate)Marshal.GetDelegateForFunctionPointer(hWTConfig, typeof(WTConfigDelegate));
            }
            catch (Exception) { FreeLibrary(hWintab); return false; }

            // Well then, we are now set for basically all functions
            m_Valid = true;
            // Valid becomes true only after all seven delegates were created. Calling this method
            // again loads the library again, which raises its reference count, and reassigns every
            // delegate.
            return true;
        }

        #endregion /* Methods */

        // ------------------------
        // SECTION: MEMBERSHIP
        // ------------------------

        #region Membership

        private static bool m_Valid = false;

        /// <summary>
        /// Whether the Wintab32.dll library was properly loaded and the Wacom device is ready for use
        /// </summary>
        public static bool Valid { get { return m_Valid; } }

        #endregion

        // ------------------------
        // SECTION: DELEGATES
        // ------------------------

        #region Delegates

        /// <summary>
        /// Delegate referring to WTOpen() library function
        /// </summary>
        /// <param name="hWnd">Handler to a window to be used as a context</param>
        /// <param name="lpLogCtx">Logging context</param>
        /// <param name="fEnable">Context is enabled</param>
        /// <returns>A HCTX handler on success; NULL on failure</returns>
        public unsafe delegate IntPtr WTOpenDelegate(IntPtr hWnd, void* lpLogCtx, int fEnable);

        /// <summary>
        /// Delegate referring to WTClose() library function
        /// </summary>
        /// <param name="hCTX">A logging context</param>
        /// <returns>0 on failure; non-zero otherwise</returns>
        public delegate int WTCloseDelegate(IntPtr hCTX);

        /// <summary>
        /// Delegate referring to WTInfo() library function
        /// </summary>
        /// <param name="nCategory">Category of Information desired</param>
        /// <param name="nIndex">Specific index of information within the desired Category</param>
        /// <param name="pBuf">A pointer to a buffer of sufficient size to hold all the data</param>
        /// <returns>The number of bytes to retrieve; zero otherwise. Information is copied to the buffer</returns>
        public unsafe delegate uint WTInfoDelegate(uint nCategory, uint nIndex, void* pBuf);

        /// <summary>
        /// Delegate referring to WTPacket() library function
        /// </summary>
        /// <param name="hCTX">Handle to the context owning the queue</param>
        /// <param name="wSerial">Serial number of the packet</param>
        /// <param name="pBuf">A pointer to a buffer to receive the packet</param>
        /// <returns>Non-zero when successful; zero otherwise</returns>
        public unsafe delegate int WTPacketDelegate(IntPtr hCTX, uint wSerial, void* pBuf);

        /// <summary>
        /// Delegate referring to WTEnable() library function
        /// </summary>
        /// <param name="hCTX">Context to enable or disable</param>
        /// <param name="fEnable">Enable or disable the context</param>
        /// <returns>Result is zero if failure; otherwise, non-zero</returns>
        public delegate int WTEnableDelegate(IntPtr hCTX, int fEnable);

        /// <summary>
        /// Delegate referring to WTOverlap() libary function
        /// </summary>
        /// <param name="hCTX">Context to lower or raise</param>
        /// <param name="fEnable">True raises the context to top; false lowers to bottom</param>
        /// <returns>Nonzero if successful; zero otherwise</returns>
        public delegate int WTOverlapDelegate(IntPtr hCTX, int fEnable);

        /// <summary>
        /// Delegate referring to WTConfig() library function
        /// </summary>
        /// <param name="hCTX">Context to set. Must not be active; the application must close the context and open again</param>
        /// <param name="hWnd">Owner window of the modal dialog box</param>
        /// <returns>Nonzero if the library displays the dialog box; zero otherwise</returns>
        public delegate int WTConfigDelegate(IntPtr hCTX, IntPtr hWnd);
        
        #endregion

        // ------------------------
        // SECTION: FUNCTION-POINTER STORAGE
        // ------------------------

        #region Function-pointer Storage

        /// <summary>
        /// Storage location for WTOpen() functions
        /// </summary>
        public static WTOpenDelegate WTOpen;
        /// <summary>
        /// Storage location for WTClose() functions
        /// </summary>
        public static WTCloseDelegate WTClose;
        /// <summary>
        /// Storage location for WTInfo() functions
        /// </summary>
        public static WTInfoDelegate WTInfo;
        /// <summary>
        /// Storage location for WTPacket() functions
        /// </summary>
        public static WTPacketDelegate WTPacket;
        /// <summary>
        /// Storage location for WTEnable() functions
        /// </summary>
        public static WTEnableDelegate WTEnable;
        /// <summary>
        /// Storage location for WTOverlap() functions
        /// </summary>
        public static WTOverlapDelegate WTOverlap;
        /// <summary>
        /// Storage location for WTConfig() functions
        /// </summary>
        public static WTConfigDelegate WTConfig;

        #endregion

        // ------------------------
        // SECTION: DLL IMPORTS
        // ------------------------

        #region Imports

        /// <summary>
        /// Loads the specified module into the address space of the calling process.
        /// The specified module may cause other modules to be loaded.
        /// </summary>
        /// <param name="lpFileName">The name of the module. This can be either a library module (a .dll file) or an execuable module</param>
        /// <returns>Handle to the module; zero on failure</returns>
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = false)]
        public static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// Frees the loaded dynamic-link library (DLL) module and, if necessary, decrements its reference count.
        /// When the reference count reaches zero, the module is unloaded from the address space of the calling process and the handle is no longer valid. 
        /// </summary>
        /// <param name="hModule">Handle to the loaded library module. The LoadLibrary or GetModuleHandle function returns this handle</param>
        /// <returns>Non-zero on success, false otherwise</returns>
        [DllImport("kernel32", SetLastError = true, ExactSpelling = false)]
        public static extern bool FreeLibrary(IntPtr hModule);
        
        /// <summary>
        /// Retrieves the address of an exported function or variable from the specified dynamic-link library (DLL)
        /// </summary>
        /// <param name="hModule">Module handle</param>
        /// <param name="lpProcName">
        /// A string referring to the function name to be imported. 
        /// This can also be the function's ordinal value. Higher order words (of a size larger than 2-bytes) must contain a value of zero
        /// </param>
        /// <returns>Address of the exported function or variable; zero on failure</returns>
        [DllImport("kernel32", SetLastError = true, ExactSpelling = false, CharSet = CharSet.Ansi)]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        #endregion
    }
}
