/* Stand-in for the Windows DLLs user32.dll / Shell32.dll: the drop handle (HDROP) that both share. */
#ifndef STANDIN_DROP_H
#define STANDIN_DROP_H
#define DROP_MAGIC 0x44524f50u
#define GWL_EXSTYLE (-20)
#define WS_EX_ACCEPTFILES 0x10
typedef struct {
	unsigned int magic;
	unsigned int count;   /* paths stored one after another, each NUL-terminated */
	char paths[];
} DropHandle;
#endif
