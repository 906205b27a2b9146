/* Stand-in for kernel32's SetHandleInformation (Windows), NOT the real kernel32: it is reached
 * through the Mono dllmap in Utils.Common.dll.config when SocketServer starts
 * (NetworkExtensions.MakeNotInheritable). On Linux a handle is a file descriptor and
 * "inheritable" means "kept across exec", so HANDLE_FLAG_INHERIT maps to clearing FD_CLOEXEC. */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>

#define HANDLE_FLAG_INHERIT 0x00000001

int SetHandleInformation(intptr_t hObject, uint32_t dwMask, uint32_t dwFlags)
{
	int fd = (int)hObject, flags;
	if (!(dwMask & HANDLE_FLAG_INHERIT))
		return 1;
	if ((flags = fcntl(fd, F_GETFD)) < 0)
		return 0;
	flags = (dwFlags & HANDLE_FLAG_INHERIT) ? flags & ~FD_CLOEXEC : flags | FD_CLOEXEC;
	return fcntl(fd, F_SETFD, flags) < 0 ? 0 : 1;
}
