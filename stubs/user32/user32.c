/* Stand-in for the one user32.dll call the program makes (GetLastInputInfo), for Mono on Linux/X11.
   dwTime = now - the X server's idle time (MIT-SCREEN-SAVER), in the tick base of Mono's Environment.TickCount. */
#include <time.h>
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>

typedef struct { unsigned int cbSize; unsigned int dwTime; } LASTINPUTINFO;

int GetLastInputInfo(LASTINPUTINFO *plii)
{
    struct timespec ts;
    XScreenSaverInfo *info;
    Display *d;
    int ev, er, ok = 0;
    if (!plii || plii->cbSize != sizeof(LASTINPUTINFO) || !(d = XOpenDisplay(NULL)))
        return 0;
    if (XScreenSaverQueryExtension(d, &ev, &er) && (info = XScreenSaverAllocInfo()))
    {
        if (XScreenSaverQueryInfo(d, DefaultRootWindow(d), info) && clock_gettime(CLOCK_MONOTONIC, &ts) == 0)
        {
            plii->dwTime = (unsigned int)((unsigned long long)ts.tv_sec * 1000 + ts.tv_nsec / 1000000 - info->idle);
            ok = 1;
        }
        XFree(info);
    }
    XCloseDisplay(d);
    return ok;
}
