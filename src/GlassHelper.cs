using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Wellalin.PICalc
{
    /// <summary>
    /// Extends the window's glass frame into its client area through the Desktop Window Manager.
    /// </summary>
    internal static class GlassHelper
    {
        /// <summary>
        /// Extends the glass frame by the given margins, with the window's backgrounds made
        /// transparent to show it; where composition is off the window is left as it is.
        /// </summary>
        public static void ExtendGlassFrame(Window window, Thickness margin)
        {
            if (!DwmIsCompositionEnabled())
            {
                return;
            }

            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            window.Background = Brushes.Transparent;
            HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;

            var margins = new MARGINS
            {
                Left = (int) margin.Left,
                Right = (int) margin.Right,
                Top = (int) margin.Top,
                Bottom = (int) margin.Bottom
            };
            DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();
    }
}
