// Stand-in for the terminal's printer, which the plug-in reaches through PAX's Neptune Lite API on
// the device. A plain device stand-in written from the plug-in's calls: it queues lines and, when
// started, puts them on Paper and standard output.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;

namespace Com.Pax.Dal
{
    public class Printer
    {
        /// <summary>
        /// The status Init returns when no font path was given.
        /// </summary>
        public const int FontMissing = -1;

        /// <summary>
        /// Every line printed so far.
        /// </summary>
        public static List<string> Paper { get; } = new List<string>();

        /// <summary>
        /// What Start returns: 0 when the printer is ready, e.g. 2 when it is out of paper.
        /// </summary>
        public static int Status { get; set; }

        public static bool Held { get; private set; }
        public static string FontPath { get; private set; }

        private readonly List<string> page = new List<string>();

        public static Printer Open(Context context)
        {
            Held = true;
            return new Printer();
        }

        public void Close()
        {
            Held = false;
        }

        public int Init(string fontPath)
        {
            page.Clear();
            FontPath = fontPath;
            return string.IsNullOrEmpty(fontPath) ? FontMissing : 0;
        }

        public void PrintStr(string text, int fontSize, bool bold, string align)
        {
            page.Add("[" + fontSize + (bold ? " bold " : " ") + align + "] " + text);
        }

        public void PrintBitmap(Bitmap bitmap)
        {
            page.Add("[bitmap " + bitmap.Width + "x" + bitmap.Height + "]");
        }

        public void Step(int lines)
        {
            for (var i = 0; i < lines; i++)
            {
                page.Add("");
            }
        }

        public int Start()
        {
            if (Status != 0)
            {
                return Status;
            }

            foreach (var line in page)
            {
                Paper.Add(line);
                Console.WriteLine(line);
            }
            page.Clear();
            return 0;
        }
    }
}
