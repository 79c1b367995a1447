/* Stand-in for the modem lines (DTR, RTS, CTS, DSR, CD) of a serial port, for a pseudo-terminal.
 * A pty has no modem lines: ioctl TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on it fail with ENOTTY, and the
 * serial port of .NET/Mono then throws "Inappropriate ioctl for device" when DtrEnable is set.
 * Preloaded (LD_PRELOAD=libmodemshim.so), it answers those four calls on a terminal where the real call
 * fails, keeping the lines in memory; every other call goes to the real ioctl unchanged.
 * On such a port it also lets Mono's SerialPort.ReadExisting return "" when nothing has arrived, as on
 * Windows: Mono waits for input with poll(..., -1) even for a read of 0 bytes; an endless wait for input on
 * a port with nothing to read returns at once as "readable" (the read that follows then reads 0 bytes).
 * Build: gcc -shared -fPIC -O2 -o libmodemshim.so modemshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
static unsigned char porta[1024]; /* fds whose modem lines were answered here */

static int (*real_ioctl)(int, unsigned long, ...);

int ioctl(int fd, unsigned long req, ...)
{
    va_list ap;
    va_start(ap, req);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int r = real_ioctl(fd, req, arg);
    if (r == -1 && (errno == ENOTTY || errno == EINVAL) && arg != NULL && isatty(fd)) {
        if (fd >= 0 && fd < (int)sizeof porta)
            porta[fd] = 1;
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

int poll(struct pollfd *fds, nfds_t n, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    int fd = n == 1 ? fds[0].fd : -1, disponibili = 0;
    if (timeout < 0 && fd >= 0 && fd < (int)sizeof porta && porta[fd] && (fds[0].events & POLLIN) && isatty(fd)
        && ioctl(fd, FIONREAD, &disponibili) == 0 && disponibili == 0) {
        fds[0].revents = POLLIN;
        return 1;
    }
    return real_poll(fds, n, timeout);
}
