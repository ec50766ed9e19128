/* Stand-in for Windows Media Foundation (mfplat.dll): MFStartup and MFShutdown answer S_OK, so that Setup's
   media check passes under Mono on Linux and the install runs on. Built by stubs/build into libmfplat.so. */
#include <stdint.h>

int32_t MFStartup(int32_t version, int32_t flags) { (void)version; (void)flags; return 0; }
int32_t MFShutdown(void) { return 0; }
