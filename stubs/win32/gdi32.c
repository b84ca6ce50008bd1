/* Stand-in for gdi32.dll's GetDeviceCaps (011 HardwareAnalysis) under Mono, built into
 * libgdi32.so beside the program; Mono's own config maps gdi32.dll to libgdiplus, so 011's
 * SOLLEVO.InfoCollection.dll.config maps it here. Whatever the device context, it answers for the
 * X display that DISPLAY names: its size in millimetres and its pixels per inch, as that display
 * reports them; 0 without a display. */
#include <X11/Xlib.h>

#define HORZSIZE 4
#define VERTSIZE 6
#define LOGPIXELSX 88
#define LOGPIXELSY 90

int GetDeviceCaps(void *hdc, int index)
{
    Display *display = XOpenDisplay(NULL);
    int screen, value = 0;
    (void)hdc;
    if (!display) {
        return 0;
    }
    screen = DefaultScreen(display);
    switch (index) {
    case HORZSIZE:
        value = DisplayWidthMM(display, screen);
        break;
    case VERTSIZE:
        value = DisplayHeightMM(display, screen);
        break;
    case LOGPIXELSX:
        value = (int)(DisplayWidth(display, screen) * 25.4 / DisplayWidthMM(display, screen) + 0.5);
        break;
    case LOGPIXELSY:
        value = (int)(DisplayHeight(display, screen) * 25.4 / DisplayHeightMM(display, screen) + 0.5);
        break;
    }
    XCloseDisplay(display);
    return value;
}
