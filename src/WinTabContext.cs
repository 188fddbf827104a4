using System;

namespace ProjectVodka
{
    /// <summary>
    /// Encapsulates a single WinTab32 context (i.e., sent commands are routed to that context)
    /// </summary>
    public class WinTabContext
    {
        /// <summary>
        /// IntPtr.Zero marks "no open context"; IsValid, Close and the finaliser all rely on it.
        /// </summary>
        private IntPtr m_hCTX;
        private bool m_bEnabled;
        /// <summary>
        /// Set by Open: a wrapper restored from a handle does not own it, so its finaliser leaves it open.
        /// </summary>
        private bool m_bOwner;
        /// <summary>
        /// Kept as a field so Open can pin it and hand its address to the driver.
        /// </summary>
        private LOGCONTEXT m_srLogContext;

        /// <summary>
        /// Creates a single context that must be opened with Open()
        /// </summary>
        public WinTabContext()
        {
            this.m_hCTX = IntPtr.Zero;
        }

        /// <summary>
        /// Converts a specified context
        /// </summary>
        /// <param name="hCTX">An integer referring to an existing context</param>
        public WinTabContext(IntPtr hCTX)
        {
            this.m_hCTX = hCTX;
        }

        /// <summary>
        /// Finaliser to ensure that all contexts are properly freed
        /// </summary>
        ~WinTabContext()
        {
            // The check is needed because Close throws on a zero handle.
            if (this.m_bOwner && this.IsValid) Close();
        }

        /// <summary>
        /// Converts an integer of a previously created context to one useable in software
        /// </summary>
        /// <param name="x">An integer object referring to a valid context</param>
        public static explicit operator WinTabContext(IntPtr x)
        {
            // No context is opened here; the wrapper takes the handle as is, and its finaliser
            // leaves it to the wrapper that opened it.
            return new WinTabContext(x);
        }
        /// <summary>
        /// Converts an active context to an integer which can be stored to later be returned
        /// </summary>
        /// <param name="x">An active context converted to an integer</param>
        public static explicit operator IntPtr(WinTabContext x)
        {
            return x.m_hCTX;
        }

        /// <summary>
        /// Opens a Wintab32 context for use
        /// </summary>
        /// <param name="hWnd">A window handle to which the context should attach</param>
        /// <param name="bEnable">Enables context immediately on opening</param>
        /// <returns>A valid, populated context</returns>
        public unsafe WinTabContext Open(IntPtr hWnd, bool bEnable)
        {
            // Pinning keeps the field at a fixed address while the driver writes and reads it.
            fixed (LOGCONTEXT* srLogContext = &this.m_srLogContext)
            {
                // The driver's default context fills every field first; the lines below override
                // only options, packet contents and modes.
                WinTabInvoker.WTInfo((uint)InfoCategory.DEFCONTEXT, 0, srLogContext);
                // MESSAGES makes the driver post packet messages to hWnd, which
                // WinTabMessenger.WndProc handles.
                this.m_srLogContext.lcOptions = ContextOption.SYSTEM | ContextOption.MESSAGES | ContextOption.CSRMESSAGES;
                this.m_srLogContext.lcPktData = WTPKT.STATUS | WTPKT.CHANGED | WTPKT.CURSOR | WTPKT.BUTTONS | WTPKT.X | WTPKT.Y | WTPKT.NORMAL_PRESSURE;
                // BUTTONS in relative mode yields the UP/DOWN codes that the messenger switches
                // on.
                this.m_srLogContext.lcPktMode = WTPKT.BUTTONS;
                this.m_srLogContext.lcSysMode = 0;

                // If the open fails, m_hCTX stays zero and IsValid reports false; the method still
                // returns this.
                this.m_hCTX = WinTabInvoker.WTOpen(hWnd, srLogContext, Convert.ToInt32(bEnable));
            }

            // Recorded even when the open failed.
            this.m_bEnabled = bEnable;
            this.m_bOwner = true;

            return this;
        }

        /// <summary>
        /// Closes an open WinTab context. Otherwise raises an exception.
        /// </summary>
        public void Close()
        {
            // Closing an unopened or already closed context throws, so check IsValid first.
            if (m_hCTX != IntPtr.Zero)
            {
                WinTabInvoker.WTClose(m_hCTX);
                // Zeroing stops the finaliser from closing the same handle again.
                m_hCTX = IntPtr.Zero;
            }
            else throw new Exception("Context is not initialized.");
        }

        /// <summary>
        /// Shows the driver's configuration dialog for the current context
        /// </summary>
        /// <param name="hWnd">Owner window of the dialog box</param>
        /// <returns>True if the dialog box was displayed; false otherwise</returns>
        public bool Config(IntPtr hWnd)
        {
            return WinTabInvoker.WTConfig(m_hCTX, hWnd) != 0;
        }

        /// <summary>
        /// Enables or Disables the current context depending on the mode in which the application is running
        /// </summary>
        public bool Enabled
        {
            get { return m_bEnabled; }
            set {
                // Skips the native call when the state is unchanged.
                if (m_bEnabled == value) return;
                WinTabInvoker.WTEnable(m_hCTX, Convert.ToInt32(value));
                // The cached flag is updated whether or not WTEnable succeeded.
                m_bEnabled = value;
            }
        }

        /// <summary>
        /// Enables or disables the overlap function on the current context
        /// </summary>
        /// <param name="bOverlap">T/F whether the function should be enabled</param>
        public void Overlap(Boolean bOverlap)
        {
            // Nonzero raises the context to the top of the overlap order; zero lowers it to the
            // bottom.
            WinTabInvoker.WTOverlap(m_hCTX, Convert.ToInt16(bOverlap));
        }

        /// <summary>
        /// Returns whether or not the context is in a valid state
        /// </summary>
        public bool IsValid { get { return m_hCTX != IntPtr.Zero; } }

    }
}
