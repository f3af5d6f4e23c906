// Stand-in for Mono.Android's Android.Views.Window: the activity's window, which keeps the flags set on it.
namespace Android.Views
{
    [System.Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80
    }

    public class Window
    {
        public WindowManagerFlags Flags { get; private set; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }
}

namespace Android.Views
{
    /// <summary>A view that holds others, as a camera preview's host.</summary>
    public class ViewGroup
    {
    }
}
