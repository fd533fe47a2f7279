/*
 * STAND-IN for the program's native helper dravario_util.dll, which can't be had here.
 * Built by gcc into libdravario_util.so, which Mono loads for DllImport("dravario_util.dll").
 * A junction becomes a directory symlink. There is no USB disk and no Explorer here, so
 * GetUSBPIDVID and GetExplorerID answer that nothing was found (-1).
 * Each call returns 0 on success and nonzero on failure; paths arrive as UTF-16.
 */
#include <stdint.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <unistd.h>

/* UTF-16 to a newly allocated UTF-8 string; the caller frees it. */
static char *to_utf8(const uint16_t *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *p = out;
    if (!out)
        return NULL;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *p++ = (char)c;
        } else if (c < 0x800) {
            *p++ = (char)(0xC0 | (c >> 6));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        } else {
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *p++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *p = 0;
    return out;
}

/* Makes src a directory link to dst. */
int CreateJunction(const uint16_t *src, const uint16_t *dst)
{
    char *link = to_utf8(src), *target = to_utf8(dst);
    int rc = (link && target) ? symlink(target, link) : -1;
    free(link);
    free(target);
    return rc == 0 ? 0 : -1;
}

/* Removes the link tar, never its target; a path that is no link fails. */
int DeleteJunction(const uint16_t *tar)
{
    char *path = to_utf8(tar);
    struct stat st;
    int rc = -1;
    if (path && lstat(path, &st) == 0 && S_ISLNK(st.st_mode))
        rc = unlink(path);
    free(path);
    return rc == 0 ? 0 : -1;
}

int MyDeleteFile(const uint16_t *tar)
{
    char *path = to_utf8(tar);
    int rc = path ? unlink(path) : -1;
    free(path);
    return rc == 0 ? 0 : -1;
}

int GetUSBPIDVID(char *driveLetter, char *PID, char *VID)
{
    (void)driveLetter;
    (void)PID;
    (void)VID;
    return -1;
}

int GetExplorerID(void *hDesktop)
{
    (void)hDesktop;
    return -1;
}
