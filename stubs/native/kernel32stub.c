/*
 * Stand-in for kernel32.dll's GetLongPathName and GetShortPathName on Linux,
 * as declared in ZalriNix/src/FileIO.cs (CharSet.Auto: Mono passes UTF-8).
 * Linux has no 8.3 short names, so both give back the input path, with Win32's
 * return conventions. Mapped by ZalriNix/ZalriNix.dll.config.
 */
#include <string.h>

/* Copies path into buffer (size in chars, NUL included) when it fits and returns its
 * length without the NUL; when it does not fit returns the size needed with the NUL. */
static int copy_path(const char *path, char *buffer, int size)
{
	int length;

	if (path == NULL)
		return 0;
	length = (int)strlen(path);
	if (buffer == NULL || size <= length)
		return length + 1;
	memcpy(buffer, path, length + 1);
	return length;
}

int GetLongPathName(const char *shortPath, char *longPath, int longPathLength)
{
	return copy_path(shortPath, longPath, longPathLength);
}

int GetShortPathName(const char *longPath, char *shortPath, int shortPathLength)
{
	return copy_path(longPath, shortPath, shortPathLength);
}
