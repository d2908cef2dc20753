/*
 * LD_PRELOAD shim so Mono's System.IO.Ports.SerialPort can open a pseudo-terminal (the serial
 * line of stubs/PinpadTerminal). SerialPort.Open sets DTR / RTS through TIOCMGET / TIOCMSET /
 * TIOCMBIS / TIOCMBIC, which a pty refuses with ENOTTY ("Inappropriate ioctl for device").
 * For those four requests only, a refusal is turned into success (modem lines read as
 * DSR | CTS | CD); every other ioctl goes to libc unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

static int (*real_ioctl)(int, unsigned long, void *);

int ioctl(int fd, unsigned long request, ...)
{
    va_list ap;
    void *arg;
    int rc;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    rc = real_ioctl(fd, request, arg);
    if (rc == -1 && (errno == ENOTTY || errno == EINVAL)) {
        switch (request) {
        case TIOCMGET:
            if (arg)
                *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;
            errno = 0;
            return 0;
        case TIOCMSET:
        case TIOCMBIS:
        case TIOCMBIC:
            errno = 0;
            return 0;
        }
    }
    return rc;
}
