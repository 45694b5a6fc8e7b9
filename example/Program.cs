// Plays the host app's part, which cannot be had here: it creates the plug-in's EAManagement and
// drives every printer job from standard input, one call a line (the commands are in README.md).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Graphics;
using MelveDex.Domain;
using MelveDex.Domain.ExternalAccessoryManagement;
using MelveDex.Plugin.Pax.Hardware.COM;

namespace MelveDex.Plugin.Pax.Example
{
    internal static class Program
    {
        /// <summary>
        /// Each input line is one command: the first word picks the job and the remainder is its
        /// argument. The loop ends at end of input.
        /// </summary>
        private static async Task Main()
        {
            // One service serves every command, so the font path set by "font" and the mode set by
            // "hold" stay in force for all later jobs.
            var printer = new EAManagement().PrinterService;
            printer.PrintingEvent += status => Console.WriteLine("status: " + status);
            Console.WriteLine("font family: " + ((IPrinterFontHandle)printer).GetFontFamily());

            var receipt = new List<ReceiptLine>();
            string input;
            while ((input = Console.ReadLine()) != null)
            {
                // Splitting into at most two parts keeps spaces inside the argument: "text hello
                // world" gives "text" and "hello world". A bare word gets an empty argument.
                var words = input.Split(' ', 2);
                var rest = words.Length > 1 ? words[1] : "";
                try
                {
                    // A first word that matches no case falls through and is ignored.
                    switch (words[0])
                    {
                        case "font":
                            ((IPrinterFontHandle)printer).SetAbsolutePath(rest);
                            break;
                        case "text":
                            Console.WriteLine("returned: " + await ((ITextPrinting)printer).PrintAsync(rest));
                            break;
                        case "bitmap":
                            // "bitmap 384 120" prints a blank 384 by 120 bitmap. Only
                            // PrintServiceException is caught, so a missing or non-numeric size
                            // throws out of Main.
                            var size = rest.Split(' ');
                            Console.WriteLine("returned: " + await ((IBitmapPrinting)printer).PrintAsync(new Bitmap(int.Parse(size[0]), int.Parse(size[1])), BitmapType.GRAPHIC));
                            break;
                        case "line":
                            // "line LARGE BOLD TOTAL" gives size LARGE, weight BOLD and text
                            // "TOTAL". Enum.Parse matches names case-sensitively and throws on an
                            // unknown name.
                            var line = rest.Split(' ', 3);
                            receipt.Add(new ReceiptLine { TextSize = Enum.Parse<TextSize>(line[0]), TextWeight = Enum.Parse<TextWeight>(line[1]), Line = line[2] });
                            break;
                        case "receipt":
                            // The buffer is swapped out before printing, so later "line" commands
                            // start a new receipt even when this print throws.
                            var lines = receipt;
                            receipt = new List<ReceiptLine>();
                            Console.WriteLine("returned: " + await ((IReceiptPrinting)printer).PrintAsync(lines));
                            break;
                        case "feed":
                            Console.WriteLine("returned: " + await ((ILineFeedPrinting)printer).LineFeed());
                            break;
                        case "hold":
                            // Only "on" turns the mode on; any other argument, or none, turns it
                            // off.
                            printer.FinishOnLineFeed(rest == "on");
                            break;
                    }
                }
                catch (PrintServiceException ex)
                {
                    // The error is printed and the loop goes on reading commands.
                    Console.WriteLine("error: " + ex.ErrorCode + ": " + ex.Message);
                }
            }
        }
    }
}
