/*
 * Adds an extension that turns a System.Drawing icon into a WPF ImageSource. The icon goes through
 * a GDI bitmap handle, which is freed once WPF has built its own bitmap from it.
 */
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows.Media;
using System;
using System.ComponentModel;
using System.Windows;

namespace Mellera.OnlineBackup.UI.Converters
{
    public static class IconUtilities
    {
        /// <summary>
        /// GDI call used to release the bitmap handle that GetHbitmap creates, which the caller
        /// must free.
        /// </summary>
        [DllImport("gdi32.dll", SetLastError = true)] 
        [return: MarshalAs(UnmanagedType.Bool)] 
        private static extern bool DeleteObject(IntPtr hObject); 
        


        #region Methods
        public static ImageSource ToImageSource(this Icon icon)
        {
            IntPtr hBitmap;
            // The managed bitmap is disposed at once. Only the GDI handle taken from it is used
            // afterwards.
            using (var bitmap = icon.ToBitmap())
                hBitmap = bitmap.GetHbitmap();

            ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

            // The handle is deleted after the BitmapSource has been created from it. A failed
            // delete throws Win32Exception, built from the last Win32 error that SetLastError
            // captured.
            if (!DeleteObject(hBitmap))
            {
                throw new Win32Exception();
            }

            return wpfBitmap;
        }
        #endregion
    }
}
