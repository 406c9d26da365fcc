using System;
using System.Runtime.InteropServices;

namespace CYVEFEN.Common.Utils
{
    /// <summary>
    /// The system clipboard through SDL2, which the game's window already runs on. Until SDL's
    /// video is up (no window yet, tests, no SDL library) the text is kept in this process.
    /// </summary>
    public class ClipboardHandler
    {
        private const string Sdl = "libSDL2-2.0.so.0";

        private const uint SDL_INIT_VIDEO = 0x20;

        [DllImport(Sdl)] private static extern uint SDL_WasInit(uint flags);
        [DllImport(Sdl)] private static extern IntPtr SDL_GetClipboardText();
        [DllImport(Sdl)] private static extern int SDL_SetClipboardText([MarshalAs(UnmanagedType.LPUTF8Str)] string text);
        [DllImport(Sdl)] private static extern void SDL_free(IntPtr memory);

        public static ClipboardHandler Default { get; } = new ClipboardHandler();

        private string Memory = "";

        private bool NoSdl;

        private bool SdlReady()
        {
            if (NoSdl) { return false; }
            try { return SDL_WasInit(SDL_INIT_VIDEO) != 0; }
            catch (Exception)
            {
                // The library is missing on this platform: stay in memory from now on.
                NoSdl = true;
                return false;
            }
        }

        public string Get()
        {
            if (SdlReady())
            {
                var text = SDL_GetClipboardText();
                if (text != IntPtr.Zero)
                {
                    try { return Marshal.PtrToStringUTF8(text) ?? ""; }
                    finally { SDL_free(text); }
                }
            }
            return Memory;
        }

        public void Set(string text)
        {
            Memory = text ?? "";
            if (SdlReady()) { SDL_SetClipboardText(Memory); }
        }
    }
}
