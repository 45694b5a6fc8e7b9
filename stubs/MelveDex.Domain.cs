// Stand-in for the host app's contracts (MelveDex.Domain), which the host hands to its plug-ins
// and which cannot be had here. Only what the plug-in calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MelveDex.Domain
{
    public enum LoggingLevel
    {
        Debug,
        Variables,
        Info
    }

    public static class PluginLogger
    {
        /// <summary>
        /// Writes the level and the message to standard error.
        /// </summary>
        public static void Log(LoggingLevel level, string message)
        {
            Console.Error.WriteLine(level + ": " + message);
        }
    }

    public delegate void PrintingStatus(string status);

    public enum PrintingProcess
    {
        FontLoaded,
        Initializing,
        PreparingBitmap,
        PreparingPrinter,
        PreparingReceiptLines,
        PrintingPapper
    }

    public enum BitmapType
    {
        GRAPHIC
    }

    public enum TextSize
    {
        NORMAL,
        LARGE,
        EXTRA_LARGE
    }

    public enum TextWeight
    {
        NORMAL,
        BOLD
    }

    public class ReceiptLine
    {
        public string Line { get; set; }
        public TextSize TextSize { get; set; }
        public TextWeight TextWeight { get; set; }
    }
}

namespace MelveDex.Domain.EFT
{
    public class EngineException : Exception
    {
    }
}

namespace MelveDex.Domain.ExternalAccessoryManagement
{
    /// <summary>
    /// How the host reaches a plug-in's printer.
    /// </summary>
    public interface IEAManagement
    {
        IPrinterService PrinterService { get; }
    }

    public interface IPrinterService
    {
        event PrintingStatus PrintingEvent;
        void FinishOnLineFeed(bool activate = true);
    }

    public interface ITextPrinting
    {
        Task<bool> PrintAsync(string text);
    }

    public interface IBitmapPrinting
    {
        Task<bool> PrintAsync(object bitmap, BitmapType bitmapType);
    }

    public interface IReceiptPrinting
    {
        Task<bool> PrintAsync(List<ReceiptLine> printBuffer);
    }

    public interface ILineFeedPrinting
    {
        Task<bool> LineFeed();
    }

    public interface IPrinterFontHandle
    {
        string GetFontFamily();
        void SetAbsolutePath(string absoluteFilePath);
    }

    public class PrintServiceException : Exception
    {
        public enum PrintErrorCode
        {
            General,
            UnhandledError,
            ConnectionFailedToStart,
            CouldNotPrepareReceiptBuffer
        }

        public PrintErrorCode ErrorCode { get; }

        public PrintServiceException(PrintErrorCode errorCode, string message, Exception innerException = null) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }
    }
}
