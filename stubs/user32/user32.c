/* Stand-in for the Windows DLL user32.dll: one window (title, window procedure, extended style),
   MessageBox printed to stdout with answers queued by the host, and host exports to drop a file and reset the window. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include "drop.h"

#define EXPORT __attribute__((visibility("default")))
#define WINDOW ((intptr_t)0x10001)
#define GWL_WNDPROC (-4)
#define WM_DROPFILES 563

typedef intptr_t (*WndProc)(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam);

static intptr_t default_proc(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam) { return 0; }

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static WndProc wndproc = default_proc;
static intptr_t exstyle;
static char title[1024];
static int answers[64];
static int answer_head, answer_count;

EXPORT intptr_t GetForegroundWindow(void) { return WINDOW; }

EXPORT intptr_t FindWindow(const char *cls, const char *name)
{
	pthread_mutex_lock(&lock);
	int match = name != NULL && strcmp(name, title) == 0;
	pthread_mutex_unlock(&lock);
	return match ? WINDOW : 0;
}

/* A 64-bit process sets and reads the window procedure (a pointer) only through the Ptr forms: there the
   32-bit SetWindowLong/GetWindowLong refuse GWL_WNDPROC and return 0, as Windows does. */
EXPORT intptr_t SetWindowLongPtr(intptr_t hwnd, int index, intptr_t value)
{
	intptr_t old = 0;
	if (hwnd != WINDOW) return 0;
	pthread_mutex_lock(&lock);
	if (index == GWL_WNDPROC) { old = (intptr_t)wndproc; wndproc = value ? (WndProc)value : default_proc; }
	else if (index == GWL_EXSTYLE) { old = exstyle; exstyle = value; }
	pthread_mutex_unlock(&lock);
	return old;
}

EXPORT intptr_t GetWindowLongPtr(intptr_t hwnd, int index)
{
	if (hwnd != WINDOW) return 0;
	if (index == GWL_WNDPROC) return (intptr_t)wndproc;
	if (index == GWL_EXSTYLE) return exstyle;
	return 0;
}

EXPORT intptr_t SetWindowLong(intptr_t hwnd, int index, intptr_t value)
{
	if (index == GWL_WNDPROC && sizeof(void *) == 8) return 0;
	return SetWindowLongPtr(hwnd, index, value);
}

EXPORT intptr_t GetWindowLong(intptr_t hwnd, int index)
{
	if (index == GWL_WNDPROC && sizeof(void *) == 8) return 0;
	return GetWindowLongPtr(hwnd, index);
}

EXPORT intptr_t CallWindowProc(intptr_t proc, intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam)
{
	return proc ? ((WndProc)proc)(hwnd, msg, wParam, lParam) : 0;
}

EXPORT intptr_t DefWindowProc(intptr_t hwnd, int msg, intptr_t wParam, intptr_t lParam) { return 0; }

EXPORT int SetWindowText(intptr_t hwnd, const char *text)
{
	if (hwnd != WINDOW) return 0;
	pthread_mutex_lock(&lock);
	snprintf(title, sizeof title, "%s", text ? text : "");
	pthread_mutex_unlock(&lock);
	printf("[Window] title: %s\n", text ? text : "");
	fflush(stdout);
	return 1;
}

EXPORT int SetLayeredWindowAttributes(intptr_t hwnd, unsigned int key, unsigned char alpha, int flags) { return 1; }

static const char *answer_name(int id)
{
	static const char *names[] = { "0", "IDOK", "IDCANCEL", "IDABORT", "IDRETRY", "IDIGNORE", "IDYES", "IDNO" };
	return id >= 0 && id <= 7 ? names[id] : "?";
}

EXPORT int MessageBox(intptr_t hwnd, const char *text, const char *caption, unsigned int type)
{
	static const int first_button[] = { 1, 1, 3, 6, 6, 4 }; /* OK, OKCANCEL, ABORTRETRYIGNORE, YESNOCANCEL, YESNO, RETRYCANCEL */
	unsigned int buttons = type & 0xF;
	int answer = buttons < 6 ? first_button[buttons] : 1;
	pthread_mutex_lock(&lock);
	if (answer_count > 0) {
		answer = answers[answer_head];
		answer_head = (answer_head + 1) % 64;
		answer_count--;
	}
	pthread_mutex_unlock(&lock);
	printf("[MessageBox] %s: %s -> %s\n", caption ? caption : "", text ? text : "", answer_name(answer));
	fflush(stdout);
	return answer;
}

EXPORT void HostQueueMessageBoxAnswer(int id)
{
	pthread_mutex_lock(&lock);
	if (answer_count < 64) {
		answers[(answer_head + answer_count) % 64] = id;
		answer_count++;
	}
	pthread_mutex_unlock(&lock);
}

/* a fresh window, as a new start of the program has: default window procedure, no drop style, no title */
EXPORT void HostResetWindow(void)
{
	pthread_mutex_lock(&lock);
	wndproc = default_proc;
	exstyle = 0;
	title[0] = '\0';
	pthread_mutex_unlock(&lock);
}

EXPORT int HostDropFile(const char *path)
{
	if (path == NULL || !(exstyle & WS_EX_ACCEPTFILES)) return -1;
	size_t len = strlen(path);
	DropHandle *drop = malloc(sizeof(DropHandle) + len + 1);
	if (drop == NULL) return -1;
	drop->magic = DROP_MAGIC;
	drop->count = 1;
	memcpy(drop->paths, path, len + 1);
	return (int)wndproc(WINDOW, WM_DROPFILES, (intptr_t)drop, 0); /* the program releases it with DragFinish */
}
