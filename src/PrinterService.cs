/*
 * Sends text, bitmaps or formatted receipt lines to a Pax terminal printer through the connection
 * held by the accessory-management object, and reports each stage as a status string through
 * PrintingEvent. Every print call first makes sure a connection exists and opens the printer
 * through InitializePrinter. The shared PrinterOpen flag lets the printer stay open between calls
 * while FinishPrintingOnLineFeed is true, and LineFeed then feeds paper and closes the session.
 * Calling FinishOnLineFeed(false) makes each print call release the printer in its finally block
 * instead. Failures surface as PrintServiceException, or as a rethrown EngineException.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using MelveDex.Domain;
using MelveDex.Domain.EFT;
using MelveDex.Domain.ExternalAccessoryManagement;
using System.Threading.Tasks;
using static MelveDex.Domain.ExternalAccessoryManagement.PrintServiceException;

namespace MelveDex.Plugin.Pax.Hardware.COM
{
    /// <summary>
    /// FontPath is passed unchanged to InitPrinter on every open, so it stays null until
    /// SetAbsolutePath has run.
    /// </summary>
    internal class PrinterService : IPrinterService, IBitmapPrinting, IReceiptPrinting, ITextPrinting, ILineFeedPrinting, IPrinterFontHandle
    {
        /// <summary>
        /// With the default of true, print calls leave the printer open and only LineFeed releases
        /// it; with false, each print call releases it itself.
        /// </summary>
        private bool FinishPrintingOnLineFeed { get; set; } = true;
        private const string FontFamily = "RobotoMono-Medium.ttf";
        private readonly EAManagement eAManagement = null;

        private string FontPath { get; set; }
        /// <summary>
        /// True only after InitPrinter succeeded and no ReleasePrinter has run since;
        /// InitializePrinter checks it to skip reopening.
        /// </summary>
        private bool PrinterOpen { get; set; }

        public event PrintingStatus PrintingEvent;

        public PrinterService(IEAManagement management)
        {
            // The as cast gives null for any management object that is not an EAManagement, and
            // every print path dereferences eAManagement.
            eAManagement = management as EAManagement;
        }

        public string GetFontFamily()
        {
            return FontFamily;
        }

        public void SetAbsolutePath(string absoluteFilePath)
        {
            PluginLogger.Log(LoggingLevel.Debug, nameof(SetAbsolutePath) + "()");
            PluginLogger.Log(LoggingLevel.Variables, "path to font: " + absoluteFilePath);
            FontPath = absoluteFilePath;
            OnPrintingStatusReported(PrintingProcess.FontLoaded.ToString() + ": " + absoluteFilePath);
        }

        public void FinishOnLineFeed(bool activate = true)
        {
            FinishPrintingOnLineFeed = activate;
        }

        public async Task<bool> PrintAsync(string text)
        {
            PluginLogger.Log(LoggingLevel.Debug, "Print");
            CheckConnection();
            try
            {
                OnPrintingStatusReported(PrintingProcess.Initializing.ToString());
                await InitializePrinter();

                // The text is handed to the connection first, and is only printed once
                // StartPrinter is awaited; LineFeed passes true to StartPrinter where this passes
                // false.
                eAManagement.npConnection.Print(text);

                OnPrintingStatusReported(PrintingProcess.PrintingPapper.ToString());
                if (await eAManagement.npConnection.StartPrinter(false))
                {
                    await Task.Delay(200);
                    return true;
                }
                else
                {
                    throw new PrintServiceException(PrintErrorCode.General, "Error when printing");
                }
            }
            catch (Exception ex)
            {
                // EngineException and PrintServiceException pass through unchanged; any other
                // exception is wrapped as UnhandledError, keeping the original as the inner
                // exception.
                if (ex is EngineException) throw;
                if (ex is PrintServiceException) throw;
                throw new PrintServiceException(PrintErrorCode.UnhandledError, ex.Message, ex);
            }
            finally
            {
                // Under the default setting the printer stays open here, so the next print call
                // skips InitPrinter.
                if (!FinishPrintingOnLineFeed) ReleasePrinter();
            }
        }

        public async Task<bool> PrintAsync(object bitmap, BitmapType bitmapType)
        {
            PluginLogger.Log(LoggingLevel.Debug, "Print");
            OnPrintingStatusReported(PrintingProcess.PreparingBitmap.ToString());
            // The type check runs before the cast and before the connection is touched, so a wrong
            // type fails without opening the printer.
            if (!bitmapType.Equals(BitmapType.GRAPHIC))
            {
                throw new PrintServiceException(PrintErrorCode.CouldNotPrepareReceiptBuffer, "Wrong type of bitmap, expecting Android.Graphics, received " + bitmapType.ToString());
            }

            Bitmap graphicBitmap;
            try
            {
                graphicBitmap = bitmap as Bitmap;
            }
            catch (Exception ex)
            {
                throw new PrintServiceException(PrintErrorCode.CouldNotPrepareReceiptBuffer, "Could not read bitmap: Message=" + ex.Message);
            }

            // Both a null argument and an object that is not a Bitmap end up here, because the as
            // cast yields null rather than throwing.
            if (graphicBitmap == null)
            {
                throw new PrintServiceException(PrintErrorCode.UnhandledError, "Bitmap is missing or is null");
            }

            CheckConnection();
            try
            {
                OnPrintingStatusReported(PrintingProcess.PreparingPrinter.ToString());
                await InitializePrinter();

                OnPrintingStatusReported(PrintingProcess.PrintingPapper.ToString());
                if (await eAManagement.npConnection.Print(graphicBitmap))
                {
                    await Task.Delay(200);
                    return true;
                }
                else
                {
                    throw new PrintServiceException(PrintErrorCode.General, "Error when printing");
                }
            }
            catch (Exception ex)
            {
                if (ex is EngineException) throw;
                if (ex is PrintServiceException) throw;
                throw new PrintServiceException(PrintErrorCode.UnhandledError, ex.Message, ex);
            }
            finally
            {
                if (!FinishPrintingOnLineFeed) ReleasePrinter();
            }
        }

        public async Task<bool> PrintAsync(List<ReceiptLine> printBuffer)
        {
            PluginLogger.Log(LoggingLevel.Debug, "PrintReceipt");
            CheckConnection();
            try
            {
                OnPrintingStatusReported(PrintingProcess.PreparingReceiptLines.ToString());
                await InitializePrinter();

                OnPrintingStatusReported(PrintingProcess.PrintingPapper.ToString());
                // The receipt lines are mapped to NeptuneReceipt objects first; unlike the text
                // and bitmap overloads, a false result returns false instead of throwing.
                if (await eAManagement.npConnection.Print(ParseReceiptToObject(printBuffer)))
                {
                    // Waits 2000 ms after a successful receipt print, compared with 200 ms in the
                    // text and bitmap overloads.
                    await Task.Delay(2000);
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                if (ex is EngineException) throw;
                if (ex is PrintServiceException) throw;
                throw new PrintServiceException(PrintErrorCode.UnhandledError, ex.Message, ex);
            }
            finally
            {
                if (!FinishPrintingOnLineFeed) ReleasePrinter();
            }
        }

        /// <summary>
        /// Calls InitPrinter directly whatever PrinterOpen says, then runs StartPrinter(true); its
        /// finally releases the printer on every outcome, which ends the session left open by
        /// earlier print calls.
        /// </summary>
        public async Task<bool> LineFeed()
        {
            PluginLogger.Log(LoggingLevel.Debug, nameof(LineFeed));
            CheckConnection();
            try
            {
                OnPrintingStatusReported(PrintingProcess.Initializing.ToString());
                if (await eAManagement.npConnection.InitPrinter(FontPath, OnPrintingStatusReported))
                {
                    OnPrintingStatusReported(PrintingProcess.PrintingPapper.ToString());
                    if (await eAManagement.npConnection.StartPrinter(true))
                    {
                        return true;
                    }
                    else
                    {
                        throw new PrintServiceException(PrintErrorCode.General, "Error when printing");
                    }
                }
                else
                {
                    throw new PrintServiceException(PrintErrorCode.ConnectionFailedToStart, "Initiation failed for print access");
                }
            }
            catch (Exception ex)
            {
                if (ex is EngineException) throw;
                if (ex is PrintServiceException) throw;
                throw new PrintServiceException(PrintErrorCode.UnhandledError, ex.Message, ex);
            }
            finally
            {
                ReleasePrinter();
            }
        }

        /// <summary>
        /// Opens the printer only when PrinterOpen is false, so consecutive prints under the
        /// default setting share one open session.
        /// </summary>
        private async Task InitializePrinter()
        {
            if (!PrinterOpen)
            {
                if (!await eAManagement.npConnection.InitPrinter(FontPath, OnPrintingStatusReported))
                {
                    throw new PrintServiceException(PrintErrorCode.ConnectionFailedToStart, "Initiation failed for print access");
                }
                // Set only after InitPrinter succeeds, so a failed open is attempted again on the
                // next call.
                PrinterOpen = true;
            }
        }

        private void ReleasePrinter()
        {
            // The flag is cleared before the release call, so the next print reopens the printer
            // even if releasing throws.
            PrinterOpen = false;
            eAManagement.npConnection.ReleasePrinter();
        }

        private void CheckConnection()
        {
            // Creates the connection lazily and stores it on eAManagement, so later calls and
            // other holders of the same management object reuse it.
            if (eAManagement.npConnection == null)
            {
                eAManagement.npConnection = new NeptuneConnectionDal();
            }
        }

        private void OnPrintingStatusReported(string status)
        {
            // Empty status strings are neither logged nor raised as events.
            if (status.Length > 0)
            {
                PluginLogger.Log(LoggingLevel.Info, "Printing status report: " + status);
                PrintingEvent?.Invoke(status);
            }
        }

        /// <summary>
        /// Builds one NeptuneReceipt per ReceiptLine, in order, copying the line text unchanged,
        /// including any leading spaces.
        /// </summary>
        private List<NeptuneReceipt> ParseReceiptToObject(List<ReceiptLine> receiptLines)
        {
            var printbuffer = new List<NeptuneReceipt>();
            foreach (var receiptLine in receiptLines)
            {
                // LARGE is the fallback for any TextSize other than the three checked below.
                var font = FontSize.LARGE;
                var textAlign = TextAlign.LEFT;
                var bold = receiptLine.TextWeight.Equals(TextWeight.BOLD);

                // Each size maps one step down: EXTRA_LARGE becomes BIG (36), LARGE becomes MEDIUM
                // (15), and NORMAL becomes SMALL (13).
                if (receiptLine.TextSize.Equals(TextSize.EXTRA_LARGE))
                    font = FontSize.BIG;
                else if (receiptLine.TextSize.Equals(TextSize.LARGE))
                    font = FontSize.MEDIUM;
                else if (receiptLine.TextSize.Equals(TextSize.NORMAL))
                    font = FontSize.SMALL;

                // A leading space on a non-blank line marks it as centered. For example, "  TOTAL"
                // becomes CENTER, while "TOTAL" and an all-space line stay LEFT.
                if (receiptLine.Line.Trim().Length > 0 && receiptLine.Line[0] == ' ')
                    textAlign = TextAlign.CENTER;

                printbuffer.Add(new NeptuneReceipt
                {
                    Line = receiptLine.Line,
                    FontSize = font,
                    Bold = bold,
                    Align = textAlign
                });
            }
            return printbuffer;
        }
    }

    internal enum FontSize
    {
        SMALL = 13,
        MEDIUM = 15,
        LARGE = 26,
        BIG = 36,
    }

    /// <summary>
    /// ParseReceiptToObject only ever chooses LEFT or CENTER; nothing here selects RIGHT.
    /// </summary>
    internal enum TextAlign
    {
        LEFT,
        RIGHT,
        CENTER
    }
}
