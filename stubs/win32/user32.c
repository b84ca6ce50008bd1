/* Stand-in for user32.dll's GetDC and ReleaseDC (011 HardwareAnalysis) under Mono, built into
 * libuser32.so beside the program: the screen's device context is a connection to the X display
 * that DISPLAY names (none without a display), closed again by ReleaseDC. */
#include <X11/Xlib.h>

void *GetDC(void *hwnd)
{
    (void)hwnd;
    return XOpenDisplay(NULL);
}

int ReleaseDC(void *hwnd, void *hdc)
{
    (void)hwnd;
    if (!hdc) {
        return 0;
    }
    XCloseDisplay((Display *)hdc);
    return 1;
}
