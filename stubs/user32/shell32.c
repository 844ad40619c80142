/* Stand-in for the Windows DLL Shell32.dll: DragAcceptFiles (the window's WS_EX_ACCEPTFILES style, kept by
   the user32 stand-in), DragQueryFile and DragFinish on the drop handle the user32 stand-in builds. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include "drop.h"

#define EXPORT __attribute__((visibility("default")))

intptr_t GetWindowLong(intptr_t hwnd, int index);
intptr_t SetWindowLong(intptr_t hwnd, int index, intptr_t value);

EXPORT void DragAcceptFiles(intptr_t hwnd, int accept)
{
	intptr_t ex = GetWindowLong(hwnd, GWL_EXSTYLE);
	SetWindowLong(hwnd, GWL_EXSTYLE, accept ? (ex | WS_EX_ACCEPTFILES) : (ex & ~(intptr_t)WS_EX_ACCEPTFILES));
}

EXPORT unsigned int DragQueryFile(intptr_t hDrop, unsigned int index, char *buf, unsigned int cch)
{
	const DropHandle *drop = (const DropHandle *)hDrop;
	if (drop == NULL || drop->magic != DROP_MAGIC) return 0;
	if (index == 0xFFFFFFFFu) return drop->count;
	if (index >= drop->count) return 0;
	const char *path = drop->paths;
	for (unsigned int i = 0; i < index; i++) path += strlen(path) + 1;
	size_t len = strlen(path);
	if (buf == NULL) return (unsigned int)len;
	if (cch == 0) return 0;
	size_t n = len < cch - 1 ? len : cch - 1;
	while (n > 0 && n < len && ((unsigned char)path[n] & 0xC0) == 0x80) n--; /* cut on a UTF-8 character boundary */
	memcpy(buf, path, n);
	buf[n] = '\0';
	return (unsigned int)n;
}

EXPORT void DragFinish(intptr_t hDrop)
{
	DropHandle *drop = (DropHandle *)hDrop;
	if (drop == NULL || drop->magic != DROP_MAGIC) return;
	drop->magic = 0;
	free(drop);
}
