/* Stands in for the force plates' serial line (device): an LD_PRELOAD shim that lets the
 * modem-control ioctls (TIOCMBIS, TIOCMBIC, TIOCMGET, TIOCMSET) succeed on the simulator's
 * pseudo-terminals, where the kernel refuses them; SerialPort sets DTR/RTS with them.
 * It also keeps SerialPort's exclusive open (TIOCEXCL) exclusive for root, as a serial port
 * is for anyone else. Other ioctls go to the C library unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/file.h>
#include <sys/ioctl.h>

static int lines = TIOCM_DSR | TIOCM_CTS | TIOCM_CD;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, void *);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    int rc = real(fd, request, arg);
    if (rc == 0 && request == TIOCEXCL && flock(fd, LOCK_EX | LOCK_NB) != 0)
    {
        errno = EBUSY;
        return -1;
    }
    if (rc == 0 || (request != TIOCMBIS && request != TIOCMBIC && request != TIOCMGET && request != TIOCMSET))
        return rc;
    int *bits = arg;
    if (request == TIOCMGET) *bits = lines;
    else if (request == TIOCMSET) lines = *bits;
    else if (request == TIOCMBIS) lines |= *bits;
    else lines &= ~*bits;
    return 0;
}
