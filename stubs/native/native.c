/* Stand-in for the Windows DLLs that VelveTia calls through P/Invoke where Mono has no managed
 * equivalent. IdleTracker.dll: the tick of the last user input, taken from the X server's idle
 * time (the XScreenSaver extension), in Environment.TickCount's units (Mono's TickCount is the
 * monotonic clock in milliseconds). */
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>
#include <time.h>

static Display *display;
static XScreenSaverInfo *info;

int IdleTrackerInit(void)
{
	if (!display)
		display = XOpenDisplay(NULL);
	if (display && !info)
		info = XScreenSaverAllocInfo();
	return display != NULL && info != NULL;
}

void IdleTrackerTerm(void)
{
	if (info)
		XFree(info);
	if (display)
		XCloseDisplay(display);
	info = NULL;
	display = NULL;
}

int IdleTrackerGetLastTickCount(void)
{
	struct timespec now;
	unsigned long idle = 0;

	clock_gettime(CLOCK_MONOTONIC, &now);
	if ((display || IdleTrackerInit()) && XScreenSaverQueryInfo(display, DefaultRootWindow(display), info))
		idle = info->idle;
	return (int)(unsigned int)(now.tv_sec * 1000ULL + now.tv_nsec / 1000000 - idle);
}
