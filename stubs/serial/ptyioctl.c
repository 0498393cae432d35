/*
 * Serial line stand-in: a tiny LD_PRELOAD library that lets Mono's SerialPort open a pty.
 *
 * Mono's SerialPort sets and reads the modem lines (DTR, RTS, CTS, ...) when it opens a port,
 * and the kernel refuses those ioctls (TIOCMBIS, TIOCMBIC, TIOCMGET, and TIOCMSET, which Mono 6.8 uses to
 * set DTR/RTS) on a pty. For an fd whose device is a pty, this library answers them itself from a remembered set of lines; every
 * other call goes to the real ioctl. With `socat pty,raw,echo=0 pty,raw,echo=0` this gives a
 * virtual line pair on which the library's own SerialPort code runs unchanged.
 *
 * Build: gcc -shared -fPIC -o libptyioctl.so ptyioctl.c -ldl
 * Use:   LD_PRELOAD=/path/libptyioctl.so mono ...
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines = TIOCM_DTR | TIOCM_RTS;

/* Unix98 pty devices: slaves /dev/pts/N (majors 136-143), master /dev/ptmx (5, 2). */
static int is_pty(int fd)
{
    struct stat st;
    if (fstat(fd, &st) != 0 || !S_ISCHR(st.st_mode))
        return 0;
    unsigned int maj = major(st.st_rdev);
    return (maj >= 136 && maj <= 143) || (maj == 5 && minor(st.st_rdev) == 2);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if ((request == TIOCMBIS || request == TIOCMBIC || request == TIOCMGET || request == TIOCMSET)
        && is_pty(fd)) {
        int *bits = (int *)arg;
        if (request == TIOCMSET)
            lines = *bits;
        else if (request == TIOCMBIS)
            lines |= *bits;
        else if (request == TIOCMBIC)
            lines &= ~*bits;
        else /* the other end is always there: CTS, DSR and carrier on */
            *bits = lines | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
