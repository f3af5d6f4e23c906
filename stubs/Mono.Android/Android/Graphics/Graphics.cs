// Stand-in for Mono.Android's Android.Graphics types, which the scanner interfaces name.
namespace Android.Graphics
{
    public class Bitmap
    {
    }

    public struct Color
    {
    }

    public class Rect
    {
    }
}
