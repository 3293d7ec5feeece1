/* Plain stand-in for the OS file dialog: Windows' comdlg32 GetOpenFileNameW and user32
   GetForegroundWindow, for Mono P/Invoke. Build: gcc -shared -fPIC -o libcomdlg32.so comdlg32.c */
#include <stdint.h>
#include <unistd.h>

/* OPENFILENAMEW as OpenFileName.cs marshals it (strings are UTF-16) */
typedef struct {
    uint32_t structSize;
    void *dlgOwner, *instance;
    uint16_t *filter, *customFilter;
    uint32_t maxCustFilter, filterIndex;
    uint16_t *file;
    uint32_t maxFile;
    uint16_t *fileTitle;
    uint32_t maxFileTitle;
    uint16_t *initialDir, *title;
    uint32_t flags;
    uint16_t fileOffset, fileExtension;
    uint16_t *defExt;
    void *custData, *hook;
    uint16_t *templateName;
    void *reservedPtr;
    uint32_t reservedInt, flagsEx;
} OPENFILENAMEW;

/* one byte of standard input, unbuffered (the player's command reader shares fd 0); -1 at EOF */
static int next(void)
{
    unsigned char c;
    return read(0, &c, 1) == 1 ? c : -1;
}

/* writes the title to stderr as a UTF-8 line, reads the chosen path as one UTF-8 line;
   an empty line or EOF is a cancel; '/' comes back as '\\', as the Windows dialog writes paths */
int GetOpenFileNameW(OPENFILENAMEW *ofn)
{
    for (uint16_t *s = ofn->title; s && *s; s++) {
        uint32_t u = *s;
        unsigned char b[4];
        int n = u < 0x80 ? 1 : u < 0x800 ? 2 : 3;
        if (u >= 0xD800 && u < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            u = 0x10000 + ((u - 0xD800) << 10) + (*++s - 0xDC00);
            n = 4;
        }
        b[0] = n == 1 ? u : (0xFF00 >> n) | u >> 6 * (n - 1);
        for (int i = 1; i < n; i++)
            b[i] = 0x80 | (u >> 6 * (n - 1 - i) & 0x3F);
        write(2, b, n);
    }
    write(2, "\n", 1);

    uint32_t len = 0;
    int c;
    while ((c = next()) >= 0 && c != '\n') {
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        uint32_t u = more ? c & 0x3F >> more : c;
        while (more-- > 0 && (c = next()) >= 0)
            u = u << 6 | (c & 0x3F);
        if (u >= 0x10000 && len + 2 < ofn->maxFile) {
            ofn->file[len++] = 0xD800 + ((u - 0x10000) >> 10);
            ofn->file[len++] = 0xDC00 + (u & 0x3FF);
        } else if (u < 0x10000 && len + 1 < ofn->maxFile)
            ofn->file[len++] = u == '/' ? '\\' : u;
    }
    ofn->file[len] = 0;
    return len > 0;
}

void *GetForegroundWindow(void)
{
    return 0;
}
