using System;
using System.Drawing;
using System.Windows.Forms;

namespace DraneVo
{
    /// <summary>
    /// The helper's icon in the notification area, shown while the helper runs.
    /// </summary>
    class ProcessIcon : IDisposable
    {
        private NotifyIcon notifyIcon = new NotifyIcon();

        internal void Display()
        {
            notifyIcon.Icon = SystemIcons.Application;
            notifyIcon.Text = "DraneVo";
            notifyIcon.Visible = true;
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}
