/* Stand-in for the Windows Kernel32 function SetConsoleCtrlHandler, for Mono on Linux: it records the handlers it is given and returns TRUE; nothing raises console control events here. */

#define MAX_HANDLERS 64

typedef int (*PHANDLER_ROUTINE)(unsigned int ctrlType);

static PHANDLER_ROUTINE handlers[MAX_HANDLERS];
static int handlerCount = 0;

int SetConsoleCtrlHandler(PHANDLER_ROUTINE handler, int add)
{
    if (add && handlerCount < MAX_HANDLERS)
        handlers[handlerCount++] = handler;
    return 1;
}
