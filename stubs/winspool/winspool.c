/*
 * Stand-in for the Windows print spooler (winspool.drv) and its printers, which cannot be had on
 * Linux. .NET loads it for DllImport("winspool.drv") as libwinspool.drv.so.
 * Printers are the sub-folders of the folder named by WINSPOOL_DIR (read when the process starts);
 * each document's bytes land in a new file in its printer's folder.
 * Build: gcc -shared -fPIC -o stubs/winspool/libwinspool.drv.so stubs/winspool/winspool.c
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef uint32_t DWORD;
typedef int BOOL;

typedef struct { WCHAR *pPrinterName; WCHAR *pServerName; DWORD Attributes; } PRINTER_INFO_4W;
typedef struct { WCHAR *pDocName; WCHAR *pOutputFile; WCHAR *pDatatype; } DOC_INFO_1W;
typedef struct { char folder[4096]; FILE *doc; } PRINTER;

#define MAX_PRINTERS 256
#define PRINTER_ATTRIBUTE_LOCAL 0x40

static const char *spooler_dir(void)
{
    const char *dir = getenv("WINSPOOL_DIR");
    return dir ? dir : "";
}

/* UTF-16 (the basic plane) to UTF-8. */
static void to_utf8(const WCHAR *s, char *out, size_t size)
{
    size_t n = 0;
    for (; *s && n + 4 < size; s++) {
        if (*s < 0x80) {
            out[n++] = (char)*s;
        } else if (*s < 0x800) {
            out[n++] = (char)(0xC0 | (*s >> 6));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        } else {
            out[n++] = (char)(0xE0 | (*s >> 12));
            out[n++] = (char)(0x80 | ((*s >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (*s & 0x3F));
        }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16; returns the count of WCHARs with the terminator, writing only when out is set. */
static size_t from_utf8(const unsigned char *s, WCHAR *out)
{
    size_t n = 0;
    while (*s) {
        WCHAR c;
        if (*s < 0x80) {
            c = *s++;
        } else if ((*s & 0xE0) == 0xC0 && s[1]) {
            c = (WCHAR)(((s[0] & 0x1F) << 6) | (s[1] & 0x3F));
            s += 2;
        } else if (s[1] && s[2]) {
            c = (WCHAR)(((s[0] & 0x0F) << 12) | ((s[1] & 0x3F) << 6) | (s[2] & 0x3F));
            s += 3;
        } else {
            break;
        }
        if (out) out[n] = c;
        n++;
    }
    if (out) out[n] = 0;
    return n + 1;
}

static int is_folder(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

BOOL EnumPrintersW(DWORD flags, WCHAR *name, DWORD level, unsigned char *buffer, DWORD size,
                   DWORD *needed, DWORD *returned)
{
    static char names[MAX_PRINTERS][256];
    char path[4096];
    int count = 0;
    size_t total = 0;
    struct dirent *entry;
    DIR *dir;

    (void)flags;
    (void)name;
    *needed = 0;
    *returned = 0;
    if (level != 4) return 0;
    dir = opendir(spooler_dir());
    if (!dir) return 1;
    while ((entry = readdir(dir)) && count < MAX_PRINTERS) {
        snprintf(path, sizeof path, "%s/%s", spooler_dir(), entry->d_name);
        if (entry->d_name[0] == '.' || !is_folder(path)) continue;
        snprintf(names[count], sizeof names[count], "%s", entry->d_name);
        total += sizeof(PRINTER_INFO_4W) + from_utf8((unsigned char *)names[count], NULL) * sizeof(WCHAR);
        count++;
    }
    closedir(dir);
    *needed = (DWORD)total;
    if (!buffer || size < total) return count == 0;

    PRINTER_INFO_4W *info = (PRINTER_INFO_4W *)buffer;
    WCHAR *text = (WCHAR *)(buffer + count * sizeof(PRINTER_INFO_4W));
    for (int i = 0; i < count; i++) {
        info[i].pPrinterName = text;
        info[i].pServerName = NULL;
        info[i].Attributes = PRINTER_ATTRIBUTE_LOCAL;
        text += from_utf8((unsigned char *)names[i], text);
    }
    *returned = (DWORD)count;
    return 1;
}

BOOL OpenPrinterW(WCHAR *name, PRINTER **handle, void *defaults)
{
    char printer[1024];
    PRINTER *p;

    (void)defaults;
    *handle = NULL;
    if (!name || !*spooler_dir()) return 0;
    to_utf8(name, printer, sizeof printer);
    if (!*printer || strchr(printer, '/') || printer[0] == '.') return 0;
    p = calloc(1, sizeof *p);
    snprintf(p->folder, sizeof p->folder, "%s/%s", spooler_dir(), printer);
    if (!is_folder(p->folder)) {
        free(p);
        return 0;
    }
    *handle = p;
    return 1;
}

DWORD StartDocPrinterW(PRINTER *p, DWORD level, DOC_INFO_1W *info)
{
    static DWORD job = 0;
    char path[4200];
    struct timespec now;

    (void)level;
    (void)info;
    if (!p || p->doc) return 0;
    clock_gettime(CLOCK_REALTIME, &now);
    job++;
    snprintf(path, sizeof path, "%s/job-%lld%09ld-%d-%u.prn", p->folder, (long long)now.tv_sec, now.tv_nsec, (int)getpid(), job);
    p->doc = fopen(path, "wb");
    return p->doc ? job : 0;
}

BOOL StartPagePrinter(PRINTER *p)
{
    return p && p->doc;
}

BOOL WritePrinter(PRINTER *p, const void *bytes, DWORD count, DWORD *written)
{
    *written = 0;
    if (!p || !p->doc) return 0;
    *written = (DWORD)fwrite(bytes, 1, count, p->doc);
    return *written == count;
}

BOOL EndPagePrinter(PRINTER *p)
{
    return p && p->doc;
}

BOOL EndDocPrinter(PRINTER *p)
{
    if (!p || !p->doc) return 0;
    fclose(p->doc);
    p->doc = NULL;
    return 1;
}

BOOL ClosePrinter(PRINTER *p)
{
    if (!p) return 0;
    if (p->doc) fclose(p->doc);
    free(p);
    return 1;
}
