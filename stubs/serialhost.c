/* Stand-in for what a real serial port and Windows give the drivers, loaded into mono with
 * LD_PRELOAD:
 * - GetTickCount, Kernel32.dll's millisecond counter (deviceRS485), found through __Internal;
 * - modem lines on a pseudo-terminal: TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on a descriptor
 *   that answers ENOTTY keep the lines in a table instead of failing.
 * Build: gcc -shared -fPIC -o serialhost.so serialhost.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <time.h>

unsigned int GetTickCount(void)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    return (unsigned int)(now.tv_sec * 1000 + now.tv_nsec / 1000000);
}

#define MAX_FD 1024
static int lines[MAX_FD];

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *) = 0;
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real(fd, request, arg);
    if (result == 0 || errno != ENOTTY || fd < 0 || fd >= MAX_FD)
        return result;
    switch (request)
    {
    case TIOCMGET: *(int *)arg = lines[fd]; return 0;
    case TIOCMSET: lines[fd] = *(int *)arg; return 0;
    case TIOCMBIS: lines[fd] |= *(int *)arg; return 0;
    case TIOCMBIC: lines[fd] &= ~*(int *)arg; return 0;
    }
    return result;
}
