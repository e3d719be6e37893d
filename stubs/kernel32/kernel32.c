/*
 * Stand-in for the Win32 CreateFile call (kernel32.dll), so the library runs on Linux.
 *
 * CTG_LockTube P/Invokes CreateFile only to hold a tube file open as a lock. Here the file is opened read-only and a non-blocking flock is taken on it:
 * LOCK_SH normally, LOCK_EX when dwShareMode is 0. .NET's FileStream takes the same kind
 * of advisory flock (LOCK_EX for FileShare.None), so while our handle lives such an open
 * fails with IOException. The other arguments are ignored; the file must already exist.
 *
 * The fd is returned as the handle. SafeFileHandle on Unix releases it with close(),
 * which also drops the flock. On failure -1 (INVALID_HANDLE_VALUE) is returned and errno
 * is set (SetLastError = true makes .NET keep it as the last error).
 *
 * Built by kernel32.targets as kernel32.dll.so, the name .NET probes for "kernel32.dll".
 */
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <sys/file.h>
#include <unistd.h>

/* UTF-16 to a malloc'ed UTF-8 string; unpaired surrogates become U+FFFD. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i = 0;
    char *out, *p;

    while (s[n])
    {
        n++;
    }
    out = malloc(n * 3 + 1);    /* at most 3 bytes per UTF-16 unit */
    if (!out)
    {
        return NULL;
    }
    p = out;
    while (i < n)
    {
        uint32_t c = s[i++];
        if (c >= 0xD800 && c <= 0xDBFF && i < n && s[i] >= 0xDC00 && s[i] <= 0xDFFF)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i++] - 0xDC00);
        }
        else if (c >= 0xD800 && c <= 0xDFFF)
        {
            c = 0xFFFD;
        }
        if (c < 0x80)
        {
            *p++ = (char)c;
        }
        else if (c < 0x800)
        {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = '\0';
    return out;
}

intptr_t CreateFile(const uint16_t *lpFileName, uint32_t dwDesiredAccess, uint32_t dwShareMode,
                    void *lpSecurityAttributes, uint32_t dwCreationDisposition,
                    uint32_t dwFlagsAndAttributes, void *hTemplateFile)
{
    char *path;
    int fd, err;

    (void)dwDesiredAccess;
    (void)lpSecurityAttributes;
    (void)dwCreationDisposition;
    (void)dwFlagsAndAttributes;
    (void)hTemplateFile;

    if (!lpFileName)
    {
        errno = EINVAL;
        return -1;
    }
    path = utf16_to_utf8(lpFileName);
    if (!path)
    {
        errno = ENOMEM;
        return -1;
    }
    fd = open(path, O_RDONLY | O_CLOEXEC);
    err = errno;
    free(path);
    if (fd < 0)
    {
        errno = err;
        return -1;
    }
    if (flock(fd, (dwShareMode == 0 ? LOCK_EX : LOCK_SH) | LOCK_NB) < 0)
    {
        err = errno;
        close(fd);
        errno = err;
        return -1;
    }
    return fd;
}
