/*
 * Stand-in for Firebird's own fix of its issue 8416 (in 3.0.13), which no registry here serves for this Debian
 * (bookworm has 3.0.11, trixie's 3.0.12 still has the fault). The embedded engine (libEngine12.so, which imports
 * fstat64) loops for ever in os_utils::openCreateSharedFile:
 *     do { rc = fstat(fd, &st); } while (fd != 0 && SYSCALL_INTERRUPTED(errno));
 * when the calling thread's errno is still EINTR from an earlier interrupted call, as it often is under Mono (a
 * thread-pool thread's wait cut by the runtime's GC suspend signal). This library, preloaded into every process
 * that loads the engine (LD_PRELOAD=<...>/build/bin/libfbfstat64.so), defines fstat64, calls the next one and
 * leaves errno 0 when it succeeded, so that loop ends after a successful call whatever errno held before it.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stddef.h>
#include <sys/stat.h>

int fstat64(int fd, struct stat64 *buf)
{
	static int (*next)(int, struct stat64 *);
	int rc;

	if (next == NULL)
		next = (int (*)(int, struct stat64 *))dlsym(RTLD_NEXT, "fstat64");
	rc = next(fd, buf);
	if (rc == 0)
		errno = 0;
	return rc;
}
