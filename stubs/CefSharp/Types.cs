// A stand-in for CefSharp 63's event, result and value types (an embedded Chromium, which can't be had here), with only the members this project calls.
using System;

namespace CefSharp
{
    public class FrameLoadEndEventArgs : EventArgs
    {
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }

        public string Message { get; set; }
    }

    public struct Rect
    {
        public Rect(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int X { get; }

        public int Y { get; }

        public int Width { get; }

        public int Height { get; }
    }

    public enum KeyType
    {
        RawKeyDown,
        KeyDown,
        KeyUp,
        Char
    }

    [Flags]
    public enum CefEventFlags : uint
    {
        None = 0,
        ShiftDown = 2,
        ControlDown = 4,
        AltDown = 8
    }

    public enum CefMenuCommand
    {
        NotFound = -1
    }

    [Flags]
    public enum ContextMenuType
    {
        None = 0,
        Page = 1,
        Link = 4,
        Selection = 16,
        Editable = 32
    }

    [Flags]
    public enum ContextMenuEditState
    {
        None = 0
    }
}
