using System.Windows.Forms;

namespace ProjectVodka
{
    /// <summary>
    /// Encapsulates the functionality of intercepting Wacom device messages. Hook to a form using WndProc.
    /// </summary>
    public class WinTabMessenger
    {
        /// <summary>
        /// Raised when new Wacom packets arrive from the device.
        /// </summary>
        public event NewPacketsHandler NewPackets;
        /// <summary>
        /// Raised when a button is pressed.
        /// </summary>
        public event ButtonDownHandler ButtonDown;
        /// <summary>
        /// Raised when a button is released.
        /// </summary>
        public event ButtonUpHandler ButtonUp;
        /// <summary>
        /// Raised when the cursor is moved across the device.
        /// </summary>
        public event CursorMoveHandler CursorMove;
        /// <summary>
        /// Raised when pressure exerted on the stylus changes.
        /// </summary>
        public event NPressureChangeHandler NPressureChange;
        /// <summary>
        /// Raised when the cursor device changes.
        /// </summary>
        public event CursorChangeHandler CursorChange;

        /// <summary>
        /// Processes a message and triggers relevant events
        /// </summary>
        /// <param name="m">A .NET message packet</param>
        /// <returns>True if the message is recognised and handled; false otherwise (always processes base messages)</returns>
        public unsafe bool WndProc(ref Message m)
        {
            // A new args object is made for each message, so handlers that keep it do not see
            // later packets overwrite it.
            PacketEventArgs pea = new PacketEventArgs();

            if (m.Msg == (int)PACKETHEADER.WT_PACKET)
            {
                // For WT_PACKET the serial number comes from WParam and the owning context handle
                // from LParam.
                WinTabInvoker.WTPacket(m.LParam, (uint)m.WParam, &pea.pkts);

                // NewPackets is raised for every packet, before any of the more specific events.
                if (NewPackets != null)
                    NewPackets(pea);

                // Only the relative UP and DOWN codes raise events; any other button value raises
                // neither.
                switch ((RelativeButton)pea.pkts.pkButtons)
                {
                    case RelativeButton.UP:
                        if (ButtonUp != null)
                            ButtonUp(pea);
                        break;

                    case RelativeButton.DOWN:
                        if (ButtonDown != null)
                            ButtonDown(pea);
                        break;
                }

                // A change in either axis raises one CursorMove, not one per axis.
                if ((pea.pkts.pkChanged & WTPKT.X) != 0 || (pea.pkts.pkChanged & WTPKT.Y) != 0)
                {
                    if (CursorMove != null)
                        CursorMove(pea);
                }

                if ((pea.pkts.pkChanged & WTPKT.NORMAL_PRESSURE) != 0)
                {
                    if (NPressureChange != null)
                       NPressureChange(pea);
                }

                if ((pea.pkts.pkChanged & WTPKT.CURSOR) != 0)
                {
                    if (CursorChange != null)
                        CursorChange(pea);
                }

                return true;
            }

            // Other messages are left untouched so the form can pass them on to its base handler.
            return false;
        }
    }
}
