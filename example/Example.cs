using System;
using System.Windows.Forms;

namespace ProjectVodka
{
    /// <summary>
    /// The library's example: a form that opens a tablet context on its own window and prints the pen's events
    /// </summary>
    public class ExampleForm : Form
    {
        private readonly WinTabMessenger m_Messenger = new WinTabMessenger();
        private WinTabContext m_Context;

        /// <summary>
        /// Creates the form and subscribes to every event of the messenger
        /// </summary>
        public ExampleForm()
        {
            this.Text = "WinTab example";
            m_Messenger.NewPackets += e => Print("NewPackets", e);
            m_Messenger.ButtonDown += e => Print("ButtonDown", e);
            m_Messenger.ButtonUp += e => Print("ButtonUp", e);
            m_Messenger.CursorMove += e => Print("CursorMove", e);
            m_Messenger.NPressureChange += e => Print("NPressureChange", e);
            m_Messenger.CursorChange += e => Print("CursorChange", e);
        }

        /// <summary>
        /// Loads the driver and opens an enabled context on the form's window once the window exists
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!WinTabInvoker.LoadWinTab())
            {
                Console.WriteLine("No tablet driver was found.");
                return;
            }
            m_Context = new WinTabContext().Open(this.Handle, true);
        }

        /// <summary>
        /// Closes the context with the form
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            if (m_Context != null && m_Context.IsValid) m_Context.Close();
            base.OnFormClosed(e);
        }

        /// <summary>
        /// Hands every message to the messenger, and to the form those that it does not handle
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (!m_Messenger.WndProc(ref m)) base.WndProc(ref m);
        }

        private static void Print(string name, PacketEventArgs e)
        {
            Console.WriteLine("{0} x={1} y={2} pressure={3} cursor={4} buttons=0x{5:X}",
                name, e.pkts.pkX, e.pkts.pkY, e.pkts.pkNormalPressure, e.pkts.pkCursor, e.pkts.pkButtons);
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
