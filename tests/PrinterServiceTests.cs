/*
 * xUnit tests that drive EAManagement's printer service through the capability interfaces. They
 * check the Printer class's static Paper, Status, FontPath and Held after each job. Every test
 * gets a new instance, so the constructor's reset and the status list start fresh. PrintingEvent
 * messages are collected in order, so the sequence of job stages can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using Com.Pax.Dal;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Pax.Hardware.COM;
using Xunit;
using static MelveDex.Domain.ExternalAccessoryManagement.PrintServiceException;

namespace MelveDex.Plugin.Pax.Tests
{
    /// <summary>
    /// Drives the printer service as a host does, through EAManagement and the capability
    /// interfaces, and reads the printer stand-in. One class, since the stand-in's state is static.
    /// </summary>
    public class PrinterServiceTests
    {
        private const string Font = "/fonts/RobotoMono-Medium.ttf";
        /// <summary>
        /// A new service per test, so a font path or FinishOnLineFeed setting never carries into
        /// the next test.
        /// </summary>
        private readonly IPrinterService printer = new EAManagement().PrinterService;
        private readonly List<string> statuses = new List<string>();

        /// <summary>
        /// Status 0 lets jobs succeed; tests that need a failure set it afterwards.
        /// </summary>
        public PrinterServiceTests()
        {
            Printer.Paper.Clear();
            Printer.Status = 0;
            printer.PrintingEvent += statuses.Add;
        }

        private void SetFont()
        {
            ((IPrinterFontHandle)printer).SetAbsolutePath(Font);
        }

        /// <summary>
        /// Returns the error code of the PrintServiceException. No exception, or one of another
        /// type, fails the test.
        /// </summary>
        private static async Task<PrintErrorCode> Fails(Func<Task> job)
        {
            return (await Assert.ThrowsAsync<PrintServiceException>(job)).ErrorCode;
        }

        /// <summary>
        /// Plain text comes out at size 13, left-aligned. The statuses go font, initialise, print.
        /// By default the printer stays held after a print, waiting for a line feed.
        /// </summary>
        [Fact]
        public async Task TextPrintsWithTheFontAndKeepsThePrinterHeld()
        {
            SetFont();
            Assert.True(await ((ITextPrinting)printer).PrintAsync("hello"));
            Assert.Equal(new[] { "[13 LEFT] hello" }, Printer.Paper);
            Assert.Equal(new[] { "FontLoaded: " + Font, "Initializing", "PrintingPapper" }, statuses);
            Assert.Equal(Font, Printer.FontPath);
            Assert.True(Printer.Held);
        }

        /// <summary>
        /// A line feed puts only empty lines on paper and then releases the printer.
        /// </summary>
        [Fact]
        public async Task LineFeedFeedsBlankLinesAndReleasesThePrinter()
        {
            SetFont();
            Assert.True(await ((ILineFeedPrinting)printer).LineFeed());
            Assert.NotEmpty(Printer.Paper);
            Assert.All(Printer.Paper, line => Assert.Equal("", line));
            Assert.False(Printer.Held);
        }

        /// <summary>
        /// With FinishOnLineFeed(false), each print releases the printer itself.
        /// </summary>
        [Fact]
        public async Task WithoutFinishOnLineFeedAPrintReleasesThePrinter()
        {
            SetFont();
            printer.FinishOnLineFeed(false);
            Assert.True(await ((ITextPrinting)printer).PrintAsync("hello"));
            Assert.False(Printer.Held);
        }

        /// <summary>
        /// Only BitmapType.GRAPHIC is accepted. Value 1 fails with CouldNotPrepareReceiptBuffer
        /// after the PreparingBitmap status alone. A null or a non-Bitmap object fails as
        /// UnhandledError.
        /// </summary>
        [Fact]
        public async Task BitmapPrintsAndOnlyAGraphicBitmapIsTaken()
        {
            SetFont();
            var bitmaps = (IBitmapPrinting)printer;
            Assert.True(await bitmaps.PrintAsync(new Bitmap(384, 120), BitmapType.GRAPHIC));
            Assert.Equal(new[] { "[bitmap 384x120]" }, Printer.Paper);

            // Cleared so that only the failing job's statuses are compared.
            statuses.Clear();
            Assert.Equal(PrintErrorCode.CouldNotPrepareReceiptBuffer, await Fails(() => bitmaps.PrintAsync(new Bitmap(1, 1), (BitmapType)1)));
            Assert.Equal(new[] { "PreparingBitmap" }, statuses);
            Assert.Equal(PrintErrorCode.UnhandledError, await Fails(() => bitmaps.PrintAsync(null, BitmapType.GRAPHIC)));
            Assert.Equal(PrintErrorCode.UnhandledError, await Fails(() => bitmaps.PrintAsync("not a bitmap", BitmapType.GRAPHIC)));
        }

        /// <summary>
        /// Sizes map NORMAL to 13, LARGE to 15 and EXTRA_LARGE to 36, and an undefined size such as
        /// 9 to 26. EXTRA_LARGE with BOLD is also bold and centred; the others stay left. Leading
        /// spaces and blank lines are kept.
        /// </summary>
        [Fact]
        public async Task ReceiptMapsEachLineAndAMissingLineIsUnhandled()
        {
            SetFont();
            var receipts = (IReceiptPrinting)printer;
            Assert.True(await receipts.PrintAsync(new List<ReceiptLine>
            {
                new ReceiptLine { Line = "  SHOP", TextSize = TextSize.EXTRA_LARGE, TextWeight = TextWeight.BOLD },
                new ReceiptLine { Line = "TOTAL", TextSize = TextSize.LARGE },
                new ReceiptLine { Line = "  ", TextSize = TextSize.NORMAL },
                new ReceiptLine { Line = "", TextSize = (TextSize)9 },
            }));
            Assert.Equal(new[] { "[36 bold CENTER]   SHOP", "[15 LEFT] TOTAL", "[13 LEFT]   ", "[26 LEFT] " }, Printer.Paper);

            // A line with no text fails as UnhandledError wrapping a NullReferenceException.
            var ex = await Assert.ThrowsAsync<PrintServiceException>(() => receipts.PrintAsync(new List<ReceiptLine> { new ReceiptLine() }));
            Assert.Equal(PrintErrorCode.UnhandledError, ex.ErrorCode);
            Assert.IsType<NullReferenceException>(ex.InnerException);
        }

        /// <summary>
        /// Status 2 makes text and line feed throw General. A receipt returns false instead, and
        /// nothing reaches paper.
        /// </summary>
        [Fact]
        public async Task OutOfPaperFailsTextAndLineFeedAndAReceiptReturnsFalse()
        {
            SetFont();
            Printer.Status = 2;
            Assert.Equal(PrintErrorCode.General, await Fails(() => ((ITextPrinting)printer).PrintAsync("hello")));
            Assert.Equal(PrintErrorCode.General, await Fails(() => ((ILineFeedPrinting)printer).LineFeed()));
            Assert.False(await ((IReceiptPrinting)printer).PrintAsync(new List<ReceiptLine> { new ReceiptLine { Line = "TOTAL" } }));
            Assert.Empty(Printer.Paper);
        }

        /// <summary>
        /// Without SetFont the printer cannot start: both jobs fail with ConnectionFailedToStart,
        /// and the printer ends released with empty paper.
        /// </summary>
        [Fact]
        public async Task WithoutAFontPathTheInitFailsAndLineFeedStillReleases()
        {
            Assert.Equal(PrintErrorCode.ConnectionFailedToStart, await Fails(() => ((ITextPrinting)printer).PrintAsync("hello")));
            Assert.Equal(PrintErrorCode.ConnectionFailedToStart, await Fails(() => ((ILineFeedPrinting)printer).LineFeed()));
            Assert.False(Printer.Held);
            Assert.Empty(Printer.Paper);
        }
    }
}
