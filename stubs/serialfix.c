/*
 * Stand-in fix for Mono 6.8's serial ports on Linux, loaded with LD_PRELOAD (see README).
 * Mono opens a port by setting DTR and RTS with ioctl TIOCMGET/TIOCMSET, which a pty refuses
 * with ENOTTY: here those calls succeed (TIOCMGET reads 0). And a read with no timeout, as
 * SerialPort.ReadExisting makes on a silent port, waits in poll() for ever: here poll() with an
 * infinite timeout on such a port that has nothing waiting reports it readable, so that the read
 * returns 0 bytes at once. Only descriptors that saw TIOCMGET are touched.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <poll.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static char serial[4096];

static int is_serial(int fd)
{
    return fd >= 0 && fd < (int)sizeof serial && serial[fd];
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (request == TIOCMGET && fd >= 0 && fd < (int)sizeof serial)
        serial[fd] = 1;
    if (result < 0 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}

int close(int fd)
{
    static int (*real_close)(int);

    if (!real_close)
        real_close = (int (*)(int))dlsym(RTLD_NEXT, "close");
    if (is_serial(fd))
        serial[fd] = 0;
    return real_close(fd);
}

int poll(struct pollfd *fds, nfds_t nfds, int timeout)
{
    static int (*real_poll)(struct pollfd *, nfds_t, int);
    int result;

    if (!real_poll)
        real_poll = (int (*)(struct pollfd *, nfds_t, int))dlsym(RTLD_NEXT, "poll");
    if (timeout >= 0 || nfds != 1 || !is_serial(fds[0].fd) || !(fds[0].events & POLLIN))
        return real_poll(fds, nfds, timeout);
    result = real_poll(fds, nfds, 0);
    if (result == 0) {
        fds[0].revents = POLLIN;
        result = 1;
    }
    return result;
}
