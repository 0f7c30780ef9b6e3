/*
 * Lists this machine's printers through the Windows spooler and prints a receipt image as raw
 * ESC/POS. PrintajSliku decodes the base64 and either renders a PDF at 72 × scale DPI or rescales
 * a PNG. EscPosRaster then turns the bitmap into a 1-bit raster, and RawPrinterHelper sends the
 * bytes. Any failure is written to the console and returned as false.
 */
using System.Runtime.InteropServices;
using EsirDriver;
using SkiaSharp;

namespace FiskalniPrevoditelj.Servisi
{
    public class PrinterService : IPrinterService
    {
        /// <summary>
        /// ORed together, the two flags request both local printers and connected network printers.
        /// </summary>
        private const int PRINTER_ENUM_LOCAL = 2;
        private const int PRINTER_ENUM_CONNECTIONS = 4;

        /// <summary>
        /// Field order and types must match the Win32 PRINTER_INFO_4 layout for level 4, because
        /// each entry is read directly from the spooler's buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_4
        {
            public string pPrinterName;
            public string pServerName;
            public uint Attributes;
        }

        [DllImport("winspool.drv", EntryPoint = "EnumPrintersW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumPrinters(int flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        public List<string> ListPrinters()
        {
            var printeri = new List<string>();
            // The first call passes no buffer and only asks for the size needed; a size of zero
            // returns an empty list.
            EnumPrinters(PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS, null, 4, IntPtr.Zero, 0, out uint potrebno, out _);
            if (potrebno == 0)
            {
                return printeri;
            }
            IntPtr bafer = Marshal.AllocHGlobal((int)potrebno);
            try
            {
                // Entries sit back to back from the buffer's start, each the struct's marshalled
                // size. PtrToStructure copies each name into a managed string before the buffer is
                // freed.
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

        public bool PrintajSliku(string base64, string printerName, float scale)
        {
            try
            {
                // A PDF is recognised by its "%PDF" header. At scale 1 it renders at 72 DPI, one
                // pixel per point; at scale 2 it renders at 144 DPI.
                byte[] dokument = Convert.FromBase64String(base64);
                using SKBitmap slika = dokument.AsSpan().StartsWith("%PDF"u8)
                    ? PDFtoImage.Conversion.ToImage(dokument, options: new PDFtoImage.RenderOptions(Dpi: (int)Math.Round(72 * scale)))
                    : Skaliraj(dokument, scale);
                return RawPrinterHelper.SendBytesToPrinter(printerName, EscPosRaster(slika));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Slika nije isprintana: {ex.Message}");
                return false;
            }
        }

        private static SKBitmap Skaliraj(byte[] png, float scale)
        {
            using SKBitmap slika = SKBitmap.Decode(png) ?? throw new FormatException("Nije PDF ni PNG");
            // Width and height are multiplied and truncated: a 400 × 900 PNG at 1.5 becomes 600 ×
            // 1350, and a 401-pixel width at 0.5 becomes 200.
            return slika.Resize(new SKImageInfo((int)(slika.Width * scale), (int)(slika.Height * scale)), SKSamplingOptions.Default);
        }

        /// <summary>
        /// ESC/POS: init, GS v 0 raster of the image (1 bit, dark below 128), feed and cut.
        /// </summary>
        private static byte[] EscPosRaster(SKBitmap slika)
        {
            // Each row is padded to whole bytes: a 576-pixel width needs 72 bytes, 577 needs 73,
            // and the padding bits stay 0, so they do not print.
            int bajtovaURedu = (slika.Width + 7) / 8;
            // After the fixed command bytes, the header carries bytes per row and then height,
            // each as low byte followed by high byte; a height of 300 is written as 44, 1.
            var izlaz = new List<byte> { 0x1B, 0x40, 0x1D, 0x76, 0x30, 0x00,
                (byte)bajtovaURedu, (byte)(bajtovaURedu >> 8), (byte)slika.Height, (byte)(slika.Height >> 8) };
            for (int y = 0; y < slika.Height; y++)
            {
                for (int x = 0; x < bajtovaURedu * 8; x += 8)
                {
                    byte tacke = 0;
                    // Pixels are packed left to right into the byte, starting at bit 0x80.
                    for (int bit = 0; bit < 8 && x + bit < slika.Width; bit++)
                    {
                        SKColor boja = slika.GetPixel(x + bit, y);
                        // Weighted brightness from 0 to 255, taken from the three colour channels.
                        int svjetlina = (boja.Red * 299 + boja.Green * 587 + boja.Blue * 114) / 1000;
                        // The pixel is blended onto white by its alpha before the threshold.
                        // Opaque black gives 0 (dark), fully transparent gives 255 (blank), and
                        // black at alpha 128 gives 127, which still prints.
                        if (255 - boja.Alpha * (255 - svjetlina) / 255 < 128)
                        {
                            tacke |= (byte)(0x80 >> bit);
                        }
                    }
                    izlaz.Add(tacke);
                }
            }
            izlaz.AddRange(new byte[] { 0x0A, 0x0A, 0x0A, 0x1D, 0x56, 0x00 });
            return izlaz.ToArray();
        }
    }
}
