/*
 * Wraps the Pax DAL Printer. InitPrinter opens the printer on first use and initialises it with a
 * font. The Print overloads queue text or a bitmap; the bitmap and receipt overloads then call
 * StartPrinter. Print(string) only queues, so StartPrinter must follow it. ReleasePrinter closes
 * the printer, and the next InitPrinter opens it again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Com.Pax.Dal;
using MelveDex.Domain;

namespace MelveDex.Plugin.Pax.Hardware.COM
{
    /// <summary>
    /// The plug-in's access to the terminal's printer.
    /// </summary>
    internal class NeptuneConnectionDal
    {
        /// <summary>
        /// Blank lines stepped before a line feed starts the printer.
        /// </summary>
        private const int LineFeedSteps = 4;

        /// <summary>
        /// Null until the first InitPrinter and again after ReleasePrinter; the Print methods need
        /// it set.
        /// </summary>
        private Printer printer;

        /// <summary>
        /// Init runs off the calling thread. A nonzero status, say 2, is reported as "Printer
        /// status: 2" and returns false.
        /// </summary>
        public async Task<bool> InitPrinter(string fontPath, PrintingStatus report)
        {
            if (printer == null)
            {
                printer = Printer.Open(Application.Context);
            }

            var status = await Task.Run(() => printer.Init(fontPath));
            if (status != 0)
            {
                report("Printer status: " + status);
            }
            return status == 0;
        }

        /// <summary>
        /// Queues in the small font, left-aligned; nothing reaches paper until StartPrinter.
        /// </summary>
        public void Print(string text)
        {
            printer.PrintStr(text, (int)FontSize.SMALL, false, TextAlign.LEFT.ToString());
        }

        public Task<bool> Print(Bitmap bitmap)
        {
            printer.PrintBitmap(bitmap);
            return StartPrinter(false);
        }

        public Task<bool> Print(List<NeptuneReceipt> receipt)
        {
            foreach (var line in receipt)
            {
                printer.PrintStr(line.Line, (int)line.FontSize, line.Bold, line.Align.ToString());
            }
            return StartPrinter(false);
        }

        /// <summary>
        /// With lineFeed, four blank steps are queued before starting. A Start result of 0 gives
        /// true.
        /// </summary>
        public async Task<bool> StartPrinter(bool lineFeed)
        {
            if (lineFeed)
            {
                printer.Step(LineFeedSteps);
            }
            return await Task.Run(() => printer.Start()) == 0;
        }

        /// <summary>
        /// The null-conditional lets this run before any InitPrinter.
        /// </summary>
        public void ReleasePrinter()
        {
            printer?.Close();
            printer = null;
        }
    }
}
