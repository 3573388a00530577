// Stand-in for System.Windows.Forms.IWin32Window (a native window handle; WinForms is absent on this platform).
using System;

namespace System.Windows.Forms
{
    public interface IWin32Window
    {
        IntPtr Handle { get; }
    }
}
