/*
 * Stand-in, not part of the product: shell32.dll's ExtractIcon, which GalvonixConsole calls
 * through DllImport, for Mono on this system, built as libshell32.so beside GalvonixConsole.exe.
 * It hands back a blank 32x32 icon: under Mono's System.Drawing an HICON is a libgdiplus image,
 * so the handle is a transparent ARGB bitmap that libgdiplus makes.
 */
#include <stddef.h>
#include <stdint.h>

typedef struct
{
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int SuppressBackgroundThread;
    int SuppressExternalCodecs;
} GdiplusStartupInput;

extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);

#define PIXEL_FORMAT_32BPP_ARGB 0x26200A

void *ExtractIcon(void *hInst, const uint16_t *lpszExeFileName, uint32_t nIconIndex)
{
    uintptr_t token;
    GdiplusStartupInput input = { 1, NULL, 0, 0 };
    void *bitmap = NULL;

    if (GdiplusStartup(&token, &input, NULL) != 0)
        return NULL;
    if (GdipCreateBitmapFromScan0(32, 32, 0, PIXEL_FORMAT_32BPP_ARGB, NULL, &bitmap) != 0)
        return NULL;
    return bitmap;
}
