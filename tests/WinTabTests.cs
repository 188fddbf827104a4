/*
 * Tests the tablet wrapper from end to end. Each test instance writes Stroke to a temporary file,
 * points the WINTAB_PEN environment variable at it and loads the driver. Contexts are opened
 * through Open, which records them so Dispose can close any still valid. Deliver builds the
 * WT_PACKET message for each serial, with the context's handle in LParam, and passes it to a fresh
 * WinTabMessenger. It returns the raised events as strings, so each assertion compares ordered
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The stand-in driver keeps one state for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProjectVodka.Tests
{
    public class WinTabTests : IDisposable
    {
        /// <summary>
        /// Every context a test opens, so Dispose can close those left open. A context already
        /// closed is skipped because a second Close throws.
        /// </summary>
        private readonly List<WinTabContext> m_Opened = new List<WinTabContext>();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own file holding the
        /// stroke.
        /// </summary>
        private readonly string m_Pen = Path.GetTempFileName();

        // A stroke: hovering, the tip down, a move with more pressure, the tip up, the eraser.
        private static readonly string[] Stroke =
        {
            "1000 2000 0 0 1",
            "1000 2000 300 1 1",
            "1200 2100 450 1 1",
            "1200 2100 0 0 1",
            "1200 2100 0 0 2",
        };

        public WinTabTests()
        {
            // Each line reads as x, y, pressure, a tip flag and a cursor number. For example, the
            // second line, 1000 2000 300 1 1, comes back as ButtonDown 1000,2000 p300 c1 in the
            // expected events.
            File.WriteAllLines(m_Pen, Stroke);
            Environment.SetEnvironmentVariable("WINTAB_PEN", m_Pen);
            // The result is not checked here; LoadWinTabLoadsTheDriver asserts it on its own.
            WinTabInvoker.LoadWinTab();
        }

        public void Dispose()
        {
            foreach (WinTabContext context in m_Opened)
                if (context.IsValid) context.Close();
            File.Delete(m_Pen);
        }

        private WinTabContext Open(bool enable)
        {
            // IntPtr.Zero is passed as the window because the tests hand the messages to a
            // messenger themselves through Deliver, so no form is needed.
            WinTabContext context = new WinTabContext().Open(IntPtr.Zero, enable);
            m_Opened.Add(context);
            return context;
        }

        // Plays Windows' part: hands the driver's WT_PACKET for each serial to a messenger, and
        // returns the events that it raised with the packets' values.
        private static List<string> Deliver(WinTabContext context, params int[] serials)
        {
            List<string> events = new List<string>();
            WinTabMessenger messenger = new WinTabMessenger();
            Action<string, PacketEventArgs> log = (name, e) => events.Add(string.Format("{0} {1},{2} p{3} c{4}",
                name, e.pkts.pkX, e.pkts.pkY, e.pkts.pkNormalPressure, e.pkts.pkCursor));
            messenger.NewPackets += e => log("NewPackets", e);
            messenger.ButtonDown += e => log("ButtonDown", e);
            messenger.ButtonUp += e => log("ButtonUp", e);
            messenger.CursorMove += e => log("CursorMove", e);
            messenger.NPressureChange += e => log("NPressureChange", e);
            messenger.CursorChange += e => log("CursorChange", e);
            foreach (int serial in serials)
            {
                // WParam carries the packet serial and LParam the context, cast to its handle.
                // Serial 1 stands for the first Stroke line, serial 2 for the second, and so on.
                Message m = Message.Create(IntPtr.Zero, (int)PACKETHEADER.WT_PACKET, (IntPtr)serial, (IntPtr)context);
                // Every WT_PACKET must be reported as handled; a form would otherwise pass it on
                // to base.WndProc.
                Assert.True(messenger.WndProc(ref m));
            }
            return events;
        }

        [Fact]
        public void LoadWinTabLoadsTheDriver()
        {
            Assert.True(WinTabInvoker.LoadWinTab());
            Assert.True(WinTabInvoker.Valid);
        }

        [Fact]
        public void OpenGivesAContextWhoseHandleConvertsBothWays()
        {
            WinTabContext context = Open(true);

            Assert.True(context.IsValid);
            IntPtr handle = (IntPtr)context;
            Assert.NotEqual(IntPtr.Zero, handle);
            // Converting the handle to a wrapper and back to IntPtr must give the same value.
            Assert.Equal(handle, (IntPtr)(WinTabContext)handle);

            // A wrapper restored from the handle and collected leaves the context open.
            Thread thread = new Thread(() => Assert.True(((WinTabContext)handle).IsValid));
            // The restored wrapper is referenced only on this thread, so after Join the collection
            // can finalise it. The original context must still answer Config afterwards.
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Assert.True(context.Config(IntPtr.Zero));
        }

        [Fact]
        public void PacketMessagesRaiseTheEventsThatTheStrokeCalls()
        {
            List<string> events = Deliver(Open(true), 1, 2, 3, 4, 5);

            Assert.Equal(new[]
            {
                "NewPackets 1000,2000 p0 c1", "CursorMove 1000,2000 p0 c1", "NPressureChange 1000,2000 p0 c1", "CursorChange 1000,2000 p0 c1",
                "NewPackets 1000,2000 p300 c1", "ButtonDown 1000,2000 p300 c1", "NPressureChange 1000,2000 p300 c1",
                "NewPackets 1200,2100 p450 c1", "CursorMove 1200,2100 p450 c1", "NPressureChange 1200,2100 p450 c1",
                "NewPackets 1200,2100 p0 c1", "ButtonUp 1200,2100 p0 c1", "NPressureChange 1200,2100 p0 c1",
                "NewPackets 1200,2100 p0 c2", "CursorChange 1200,2100 p0 c2",
            }, events);
        }

        [Fact]
        public void OtherMessagesAreLeftToTheForm()
        {
            bool raised = false;
            WinTabMessenger messenger = new WinTabMessenger();
            messenger.NewPackets += e => raised = true;
            // Only the message number sets this apart from a packet message, since LParam holds a
            // valid context and WParam a serial.
            Message m = Message.Create(IntPtr.Zero, 0x000F /* WM_PAINT */, (IntPtr)1, (IntPtr)Open(true));

            Assert.False(messenger.WndProc(ref m));
            Assert.False(raised);
        }

        [Fact]
        public void ADisabledContextGetsNoPacketsUntilEnabled()
        {
            WinTabContext context = Open(false);

            List<string> events = Deliver(context, 1, 2, 3);
            // Only ButtonDown and CursorMove are ruled out; the other events are not asserted
            // either way.
            Assert.DoesNotContain(events, e => e.StartsWith("ButtonDown") || e.StartsWith("CursorMove"));

            context.Enabled = true;
            // The same serials are delivered again, so any change in the events comes from Enabled
            // alone.
            events = Deliver(context, 1, 2, 3);
            Assert.Contains(events, e => e.StartsWith("ButtonDown"));
            Assert.Contains(events, e => e.StartsWith("CursorMove"));
        }

        [Fact]
        public void TheTopContextOfTheOverlapOrderGetsThePackets()
        {
            WinTabContext older = Open(true), newer = Open(true);
            // Serial 2 is the tip-down line of Stroke, so this is true only when that context's
            // events include its ButtonDown with pressure 300.
            Func<WinTabContext, bool> getsTipDown = c => Deliver(c, 2).Contains("ButtonDown 1000,2000 p300 c1");

            // Without Overlap, the context opened last gets the packets.
            Assert.True(getsTipDown(newer));
            Assert.False(getsTipDown(older));

            // Overlap(true) puts older on top. Overlap(false) below then gives the packets back to
            // newer.
            older.Overlap(true);
            Assert.True(getsTipDown(older));
            Assert.False(getsTipDown(newer));

            older.Overlap(false);
            Assert.True(getsTipDown(newer));
            Assert.False(getsTipDown(older));
        }

        [Fact]
        public void ConfigAnswersForAnOpenContextOnly()
        {
            WinTabContext context = Open(true);
            Assert.True(context.Config(IntPtr.Zero));

            context.Close();
            // After Close, Config returns false rather than throwing as a second Close does.
            Assert.False(context.Config(IntPtr.Zero));
        }

        [Fact]
        public void CloseEndsTheContextAndASecondCloseThrows()
        {
            WinTabContext context = Open(true);

            context.Close();
            Assert.False(context.IsValid);
            // Assert.Throws requires exactly Exception, not a derived type.
            Exception e = Assert.Throws<Exception>(() => context.Close());
            Assert.Equal("Context is not initialized.", e.Message);
        }

        [Fact]
        public void TheFinaliserClosesAContextThatIsStillOpen()
        {
            // Opened on a thread that ends, so that no stack still holds the context.
            IntPtr handle = IntPtr.Zero;
            // Only the handle leaves the thread, so no live reference keeps the wrapper from being
            // finalised.
            Thread thread = new Thread(() => handle = (IntPtr)new WinTabContext().Open(IntPtr.Zero, true));
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // A fresh wrapper over the old handle finds the context already closed by the
            // finaliser, so Config returns false.
            Assert.False(((WinTabContext)handle).Config(IntPtr.Zero));
        }
    }
}
