/*
 * Sends one byte array to a Windows printer as a single spooler document. SendBytesToPrinter opens
 * the printer, then starts a RAW document and one page. It writes every byte, then closes the
 * page, the document and the handle in reverse order.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace FiskalniPrevoditelj.Servisi
{
    /// <summary>
    /// Sends bytes to a printer as one raw spooler job, so control codes reach the printer unchanged.
    /// </summary>
    public static class RawPrinterHelper
    {
        /// <summary>
        /// Field order must match the spooler's DOC_INFO_1 for level 1; as a class, it is passed to
        /// the call by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOCINFO
        {
            public string pDocName;
            public string pOutputFile;
            public string pDataType;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool OpenPrinter(string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOCINFO di);

        [DllImport("winspool.drv", EntryPoint = "EndDocPrinter", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartPagePrinter", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "EndPagePrinter", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "WritePrinter", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);

        /// <summary>
        /// Each character becomes one Latin-1 byte, so characters outside Latin-1 do not arrive as
        /// themselves.
        /// </summary>
        public static bool SendStringToPrinter(string printerName, string text) =>
            SendBytesToPrinter(printerName, Encoding.Latin1.GetBytes(text));

        public static bool SendBytesToPrinter(string printerName, byte[] bytes)
        {
            // A printer name the spooler does not know fails here and returns false before any job
            // is created.
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                return false;
            }
            bool uspjeh = false;
            // StartDocPrinter returns 0 on failure, in which case the page and the write are
            // skipped.
            if (StartDocPrinter(hPrinter, 1, new DOCINFO { pDocName = "FiskalniPrevoditelj", pDataType = "RAW" }) != 0)
            {
                if (StartPagePrinter(hPrinter))
                {
                    // Success needs both a true return and every byte written, so a partial write
                    // counts as failure.
                    uspjeh = WritePrinter(hPrinter, bytes, bytes.Length, out int upisano) && upisano == bytes.Length;
                    // The page and the document are ended even after a failed write, and the
                    // handle is closed on every return path after a successful open.
                    EndPagePrinter(hPrinter);
                }
                EndDocPrinter(hPrinter);
            }
            ClosePrinter(hPrinter);
            return uspjeh;
        }
    }
}
