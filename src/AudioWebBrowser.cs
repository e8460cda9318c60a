/*
 * A WebBrowser whose WndProc sends every window message to DefWndProc, skipping the base control's
 * own handling.
 */
using System.Windows.Forms;

namespace GeneralUtilities
{
    public class AudioWebBrowser : System.Windows.Forms.WebBrowser
    {
        protected override void WndProc(ref Message m)
        {
            base.DefWndProc(ref m);
        }
        public AudioWebBrowser() 
        {
        }
    }
}
