/*
 * Stands in for the user32.dll and gdi32.dll entries that the launcher calls (src/User32.cs,
 * src/Gdi32.cs), which have no library under Mono. src/App.config maps them here.
 *   EnumDisplaySettingsA: the display modes listed in env STUB_DISPLAY_MODES
 *     ("WIDTHxHEIGHTxBITS,..."; the first is the desktop's and the answer for mode -1), or a plain
 *     monitor's list when unset. Like Windows, it fails when dmSize is below the structure's size.
 *   GetKeyboardLayoutNameA: env STUB_KEYBOARD_LAYOUT, 00000409 (US) when unset.
 *   AddFontMemResourceEx: accepts the font, returning a handle and a count of 1.
 * The variables are read at each call, so a run can change them as it goes.
 */
#include <stdlib.h>
#include <stdio.h>
#include <string.h>

/* The caller's DEVMODE1 (src/Native.cs) as marshalled: only the fields written here are named. */
typedef struct
{
	char dmDeviceName[32];
	short dmSpecVersion, dmDriverVersion, dmSize, dmDriverExtra;
	int dmFields;
	short dmPrinterFields[13];
	char dmFormName[32];
	short dmLogPixels;
	short dmBitsPerPel;
	int dmPelsWidth;
	int dmPelsHeight;
} DEVMODE1;

static const char *plainMonitorModes =
	"1920x1080x32,800x600x32,1024x768x32,1280x720x32,1280x1024x32,1600x900x32";

/* Mode -1 (the current settings) is the first listed; returns 0 past the last mode or for an unsized devMode. */
int EnumDisplaySettingsA(const char *deviceName, int modeNum, DEVMODE1 *devMode)
{
	const char *modes = getenv("STUB_DISPLAY_MODES");
	int width, height, bits;

	if (devMode->dmSize < (short)sizeof(DEVMODE1))
		return 0;
	if (modes == NULL)
		modes = plainMonitorModes;
	if (modeNum < 0)
		modeNum = 0;
	for (; modeNum > 0 && modes != NULL; modeNum--)
	{
		modes = strchr(modes, ',');
		if (modes != NULL)
			modes++;
	}
	if (modes == NULL || sscanf(modes, "%dx%dx%d", &width, &height, &bits) != 3)
		return 0;

	devMode->dmPelsWidth = width;
	devMode->dmPelsHeight = height;
	devMode->dmBitsPerPel = (short)bits;
	return 1;
}

/* Writes the eight-digit layout id and its terminator, as the caller's 9-char buffer expects. */
int GetKeyboardLayoutNameA(char *layoutName)
{
	const char *layout = getenv("STUB_KEYBOARD_LAYOUT");

	if (layout == NULL)
		layout = "00000409";
	strncpy(layoutName, layout, 8);
	layoutName[8] = '\0';
	return 1;
}

void *AddFontMemResourceEx(void *font, unsigned int fontSize, void *reserved, unsigned int *numFonts)
{
	static long handles;

	*numFonts = 1;
	return (void *)++handles;
}
