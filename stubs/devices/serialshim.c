/* Stands in for the modem-control lines (DTR, RTS, CTS, DSR, CD) of a real serial port,
 * so that Mono's System.IO.Ports.SerialPort can open a pseudo-terminal.
 *
 * Mono's SerialPort.Open() sets DTR and RTS with ioctl(TIOCMGET) + ioctl(TIOCMSET); a pty
 * answers those with ENOTTY and Open() throws "Inappropriate ioctl for device". This
 * LD_PRELOAD library wraps ioctl(): the modem-line requests TIOCMGET, TIOCMSET, TIOCMBIS
 * and TIOCMBIC go to the real ioctl first, and only when that fails with ENOTTY or EINVAL
 * on a pty are they emulated with one set of modem bits kept per process. Every other
 * call passes through untouched.
 *
 * It also wraps close(): a real serial port drops unread input when it is closed, but the
 * device stand-in keeps the pty open, so a reply left unread would still be waiting at the
 * next open. For a pty whose modem lines were emulated (one opened as a serial port),
 * close() first discards its unread input (tcflush TCIFLUSH). Other fds are untouched.
 *
 * Build: gcc -shared -fPIC -o stubs/devices/libserialshim.so stubs/devices/serialshim.c -ldl
 * Use:   LD_PRELOAD=/path/to/libserialshim.so mono program.exe
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>

/* Lines as a freshly opened Linux serial port has them: DTR and RTS raised. */
static int modem_bits = TIOCM_DTR | TIOCM_RTS;

/* Fds of ptys whose modem lines were emulated, i.e. ptys opened as serial ports. */
#define MAX_FDS 4096
static unsigned char serial_fd[MAX_FDS];

/* Unix98 pty slaves (/dev/pts/N) have majors 136..143. */
static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode)
        && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

static int is_modem_request(unsigned long request)
{
    return request == TIOCMGET || request == TIOCMSET
        || request == TIOCMBIS || request == TIOCMBIC;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    int rc = real_ioctl(fd, request, arg);
    if (rc == 0 || (errno != ENOTTY && errno != EINVAL) || !is_modem_request(request))
        return rc;
    int saved = errno;
    if (!is_pty(fd)) {
        errno = saved;
        return rc;
    }

    int *bits = arg;
    switch (request) {
    case TIOCMGET: *bits = modem_bits; break;
    case TIOCMSET: modem_bits = *bits; break;
    case TIOCMBIS: modem_bits |= *bits; break;
    case TIOCMBIC: modem_bits &= ~*bits; break;
    }
    if (fd >= 0 && fd < MAX_FDS)
        serial_fd[fd] = 1;
    return 0;
}

int close(int fd)
{
    static int (*real_close)(int);
    if (!real_close)
        real_close = (int (*)(int))dlsym(RTLD_NEXT, "close");

    if (fd >= 0 && fd < MAX_FDS && serial_fd[fd]) {
        serial_fd[fd] = 0;
        tcflush(fd, TCIFLUSH);  /* unread input dies with the port, as on a real one */
    }
    return real_close(fd);
}
