/*
 * Stand-in for a serial line's modem-control lines (DTR, RTS, CTS, ...), for LD_PRELOAD.
 * A pseudo-terminal has no modem lines, so the kernel answers TIOCMGET, TIOCMSET, TIOCMBIS
 * and TIOCMBIC on it with ENOTTY, and Mono's SerialPort.Open(), DtrEnable and RtsEnable throw.
 * This ioctl() calls the real one and, only where that fails with ENOTTY for one of those four
 * requests, succeeds instead; TIOCMGET then reports no lines set. Nothing else changes.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int rc;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);

	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	rc = real_ioctl(fd, request, arg);
	if (rc == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET && arg)
			*(int *)arg = 0;
		errno = 0;
		return 0;
	}
	return rc;
}
