// Plain stand-in for MadWizard.WinUSBNet (not served here), with only what the capture screen
// calls. The real USBNotifier hears of USB devices through a window's device-change messages; no
// such notices reach this one, so Removal is never raised.
using System;

namespace MadWizard.WinUSBNet
{
    public delegate void USBEventHandler(object sender, USBEvent e);

    public class USBEvent : EventArgs
    {
    }

    public class USBNotifier : IDisposable
    {
        public USBNotifier(IntPtr windowHandle, Guid guid)
        {
        }

        public event USBEventHandler Removal
        {
            add { }
            remove { }
        }

        public void Dispose()
        {
        }
    }
}
