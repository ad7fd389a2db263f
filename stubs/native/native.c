/* Stand-in for the Windows DLLs that VelveTia calls through P/Invoke where Mono has no managed
 * equivalent. IdleTracker.dll: the tick of the last user input, taken from the X server's idle
 * time (the XScreenSaver extension), in Environment.TickCount's units (Mono's TickCount is the
 * monotonic clock in milliseconds). The other Windows entry points follow below. */
#include <X11/Xlib.h>
#include <X11/extensions/scrnsaver.h>
#include <stdio.h>
#include <stdlib.h>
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

/* user32.dll: MessageBeep rings the X bell; SystemParametersInfo(SPI_SETDESKWALLPAPER) records
 * the wallpaper's path in ${TMPDIR:-/tmp}/velvetia-wallpaper, as the desktop's setting. */
int MessageBeep(unsigned int type)
{
	if (!display && !IdleTrackerInit())
		return 0;
	XBell(display, 0);
	XFlush(display);
	return 1;
}

int SystemParametersInfo(unsigned int action, unsigned int param, const char *value, unsigned int winIni)
{
	char path[4096];
	const char *tmp = getenv("TMPDIR");
	FILE *f;

	if (action != 20 || value == NULL)
		return 0;
	snprintf(path, sizeof path, "%s/velvetia-wallpaper", tmp ? tmp : "/tmp");
	f = fopen(path, "w");
	if (!f)
		return 0;
	fprintf(f, "%s\n", value);
	fclose(f);
	return 1;
}

/* gdi32.dll: GetDeviceCaps answers for a printer that prints to the paper's edge (as the PDF
 * printer does): no physical offset, at 600 dots per inch. */
int GetDeviceCaps(int hdc, int index)
{
	return (index == 88 || index == 90) ? 600 : 0;
}
