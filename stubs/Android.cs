// Stand-in for the parts of Android (Mono.Android) that the plug-in uses; Android cannot be had here.
namespace Android.Content
{
    public class Context
    {
    }
}

namespace Android.App
{
    public static class Application
    {
        /// <summary>
        /// The app's context.
        /// </summary>
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }
}

namespace Android.Graphics
{
    public class Bitmap
    {
        public int Width { get; }
        public int Height { get; }

        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
