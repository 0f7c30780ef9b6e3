using System.Runtime.InteropServices;
using EsirDriver;

namespace FiskalniPrevoditelj.Servisi
{
    public class PrinterService : IPrinterService
    {
        private const int PRINTER_ENUM_LOCAL = 2;
        private const int PRINTER_ENUM_CONNECTIONS = 4;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_4
        {
            public string pPrinterName;
            public string pServerName;
            public uint Attributes;
        }

        [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumPrinters(int flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        public List<string> ListPirnters()
        {
            var printeri = new List<string>();
            EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, IntPtr.Zero, 0, out uint potrebno, out _);
            if (potrebno == 0)
            {
                return printeri;
            }
            IntPtr bafer = Marshal.AllocHGlobal((int)potrebno);
            try
            {
                if (EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, bafer, potrebno, out _, out uint broj))
                {
                    for (int i = 0; i < broj; i++)
                    {
                        printeri.Add(Marshal.PtrToStructure<PRINTER_INFO_4>(bafer + i * Marshal.SizeOf<PRINTER_INFO_4>()).pPrinterName);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(bafer);
            }
            return printeri;
        }
    }
}
