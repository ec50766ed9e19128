/* Stand-in for Windows' kernel32.dll: the two calls that Core makes through DllImport (CreateDirectoryW, GetDiskFreeSpaceW),
   done with mkdir and statvfs so that Setup runs under Mono on Linux. Built by stubs/build into libkernel32.so. */
#include <stdint.h>
#include <stddef.h>
#include <sys/stat.h>
#include <sys/statvfs.h>

/* UTF-16 (as Mono hands a CharSet.Unicode string) to UTF-8 */
static void utf8(const uint16_t *s, char *out, size_t size) {
  size_t o = 0;
  for (; *s && o + 5 < size; s++) {
    uint32_t c = *s;
    if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
    if (c < 0x80) out[o++] = c;
    else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 63); }
    else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
    else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 63); out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
  }
  out[o] = 0;
}

int CreateDirectoryW(const uint16_t *path, void *security) {
  char p[4096]; utf8(path, p, sizeof p); (void)security;
  return mkdir(p, 0777) == 0;
}

int GetDiskFreeSpaceW(const uint16_t *root, uint32_t *sectorsPerCluster, uint32_t *bytesPerSector, uint32_t *freeClusters, uint32_t *totalClusters) {
  char p[4096]; struct statvfs v; utf8(root, p, sizeof p);
  if (statvfs(p, &v) != 0) return 0;
  *sectorsPerCluster = 1; *bytesPerSector = v.f_frsize;
  *freeClusters = v.f_bavail > 0xFFFFFFFFu ? 0xFFFFFFFFu : v.f_bavail;
  *totalClusters = v.f_blocks > 0xFFFFFFFFu ? 0xFFFFFFFFu : v.f_blocks;
  return 1;
}
