/*
 * Stand-in for user32.dll's AnimateWindow, DestroyIcon, RegisterWindowMessageA and
 * BroadcastSystemMessageA on Linux, as declared in CalveRen/src/WinAPI.cs.
 * Nothing is animated or broadcast; each call reports success.
 * Mapped by CalveRen/app.mono.config (CalveRen.exe.config).
 */
#include <ctype.h>
#include <stddef.h>

int AnimateWindow(void *hwnd, int dwTime, int dwFlags)
{
	return 1;
}

int DestroyIcon(void *handle)
{
	return 1;
}

/* The same name (any case) gives the same id in every process, in Win32's range
 * 0xC000-0xFFFF; no name gives 0. */
int RegisterWindowMessageA(const char *name)
{
	unsigned int hash = 5381;

	if (name == NULL || *name == '\0')
		return 0;
	for (; *name != '\0'; name++)
		hash = hash * 33 + (unsigned char)tolower((unsigned char)*name);
	return 0xC000 + (int)(hash % 0x4000);
}

int BroadcastSystemMessageA(int dwFlags, int *pdwRecipients, int uiMessage, int wParam, int lParam)
{
	return 1;
}
