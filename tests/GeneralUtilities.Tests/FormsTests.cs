/*
 * Runs Windows Forms controls on the test thread to check three helpers. dgAuctionRowFinder must
 * return the current row or bid of a bound DataGrid or DataGridView. StopWatch's Clock must tick
 * on the thread that started it. AudioWebBrowser must not raise GotFocus for WM_SETFOCUS the way
 * WebBrowser does.
 */
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace GeneralUtilities.Tests
{
    public class FormsTests
    {
        [Fact]
        public void RowFinderReturnsTheCurrentRowOfASortedGrid()
        {
            DataTable table = new DataTable("lots");
            table.Columns.Add("LotNumber");
            table.Rows.Add("3");
            table.Rows.Add("1");
            table.Rows.Add("2");
            // The descending sort shows 3, 2, 1 while the table stores 3, 1, 2, so position 1 is
            // "2" in the view but "1" in the table; the assertions catch a finder that indexes the
            // table instead of the view.
            table.DefaultView.Sort = "LotNumber DESC";
            using (Form form = new Form())
            {
                DataGrid grid = new DataGrid();
                grid.DataSource = table;
                DataGridView view = new DataGridView();
                view.DataSource = table;
                form.Controls.Add(grid);
                form.Controls.Add(view);
                form.Show();
                // Both grids share the form's currency manager for table, so this one Position
                // moves the current row of both.
                form.BindingContext[table, ""].Position = 1;

                Assert.Equal("2", dgAuctionRowFinder.CurrentRow(grid)["LotNumber"]);
                Assert.Equal("2", dgAuctionRowFinder.CurrentViewRow(view)["LotNumber"]);
            }
        }

        [Fact]
        public void RowFinderReturnsTheCurrentBid()
        {
            Bid first = new Bid("B", "alice", 10f, BidType.Internet);
            Bid second = new Bid("B", "bob", 15f, BidType.Floor);
            BindingList<Bid> bids = new BindingList<Bid> { first, second };
            using (Form form = new Form())
            {
                DataGrid grid = new DataGrid();
                grid.DataSource = bids;
                form.Controls.Add(grid);
                form.Show();
                // Position 1 of the list is second, bob's bid.
                form.BindingContext[bids, ""].Position = 1;
                Assert.Same(second, dgAuctionRowFinder.CurrentBid(grid));
            }
        }

        [Fact]
        public void StopWatchTicksOnTheThreadThatStartedIt()
        {
            StopWatch watch = new StopWatch();
            int tickThread = 0;
            // Records the ticking thread and stops the clock so it fires once.
            watch.Clock.Tick += delegate { tickThread = Thread.CurrentThread.ManagedThreadId; watch.StopClock(); };
            watch.SetInterval(20);
            watch.StartClock();
            Stopwatch elapsed = Stopwatch.StartNew();
            // Timer ticks arrive through the message loop, so this thread pumps with DoEvents for
            // up to 10 seconds.
            while (tickThread == 0 && elapsed.ElapsedMilliseconds < 10000)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, tickThread);
            Assert.Equal(20, watch.Clock.Interval);
        }

        [Fact]
        public void AudioWebBrowserSkipsTheBrowsersOwnHandling()
        {
            Assert.True(RaisesGotFocus(new WebBrowser()));
            Assert.False(RaisesGotFocus(new AudioWebBrowser()));
        }

        private static bool RaisesGotFocus(WebBrowser browser)
        {
            const int WM_SETFOCUS = 0x0007;
            using (browser)
            {
                bool raised = false;
                browser.GotFocus += delegate { raised = true; };
                // WndProc is protected, so it is reached by reflection, and Invoke dispatches to
                // the most derived override, letting each browser's own handling run.
                object message = Message.Create(browser.Handle, WM_SETFOCUS, System.IntPtr.Zero, System.IntPtr.Zero);
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(browser, new[] { message });
                return raised;
            }
        }
    }
}
