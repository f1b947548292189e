// Stand-in for the larger program's Win32Util library: Win32Window(handle).MakeToolWindow gives the window the
// tool-window style (no taskbar button, no task switcher entry), written over System.Windows.Forms.
// Windows also keeps a minimized window off the screen; X11 without a window manager would leave it on the
// desktop, so a tool window that is shown minimized is hidden here.
using System;
using System.Windows.Forms;

namespace Win32Util
{
    public class Win32Window
    {
        private readonly IntPtr m_handle;

        public Win32Window(IntPtr handle)
        {
            m_handle = handle;
        }

        public void MakeToolWindow()
        {
            Form form = Control.FromHandle(m_handle) as Form;
            if (form == null)
            {
                return;
            }
            form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            form.ShowInTaskbar = false;
            form.Shown += delegate
            {
                if (form.WindowState == FormWindowState.Minimized)
                {
                    form.Hide();
                }
            };
        }
    }
}
