/* Stand-in for the modem lines (DTR, RTS, CTS, DSR, CD) of a serial port, for a pseudo-terminal.
 * A pty has no modem lines: ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on it fail with ENOTTY, and the
 * serial port of .NET/Mono then throws "Inappropriate ioctl for device" when DtrEnable is set.
 * Preloaded (LD_PRELOAD=libmodemshim.so), it answers those four calls on a terminal where the real call
 * fails, keeping the lines in memory; every other call goes to the real ioctl unchanged.
 * Build: gcc -shared -fPIC -O2 -o libmodemshim.so modemshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;

int ioctl(int fd, unsigned long req, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real(fd, req, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) && arg != NULL && isatty(fd)) {
        switch (req) {
        case TIOCMGET: *(int *)arg = lines; return 0;
        case TIOCMSET: lines = *(int *)arg; return 0;
        case TIOCMBIS: lines |= *(int *)arg; return 0;
        case TIOCMBIC: lines &= ~*(int *)arg; return 0;
        }
        errno = ENOTTY;
    }
    return r;
}
