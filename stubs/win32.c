/*
 * Plain stand-in for the Windows calls that Zentrale.exe declares (user32, kernel32, ntdll); it is
 * not Windows. Built as libwin32.so: Mono finds it as libuser32.so and libntdll.so (links beside
 * it), and the kernel32 calls through LD_PRELOAD (see stubs/starten).
 * - Windows: a table that the user writes, the text file named by STUB_FENSTER, read afresh on
 *   every call. One window a line, fields separated by tabs:
 *   handle  process-id  class  title  visible(0/1)  minimised(0/1)  dpi
 *   ShowWindow, SetForegroundWindow and PostMessage(WM_SETICON) print one line each on stderr
 *   and change what this process is answered: a restored window is no longer minimised, and
 *   WM_GETICON returns the icon last set. The table has no events.
 * - Command lines: the real /proc/PID/cmdline, its arguments joined by spaces.
 * - Pipes: \\.\pipe\* lists the names in the folder named by STUB_PIPES.
 * - Icons: one handle per size for an existing file.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t wchar;
typedef int (*EnumProc)(intptr_t h, intptr_t l);
typedef void (*WinEventProc)(intptr_t haken, uint32_t ereignis, intptr_t h, int32_t objekt, int32_t kind,
    uint32_t thread, uint32_t zeit);

#define MAX_FENSTER 64
#define SW_RESTORE 9
#define WM_SETICON 0x0080
#define WM_GETICON 0x007f
#define SYMBOL 0x100000
#define PROZESS 0x10000000
#define STATUS_INFO_LENGTH_MISMATCH ((int32_t)0xC0000004)

typedef struct
{
    intptr_t h;
    uint32_t pid;
    char klasse[64];
    char titel[256];
    int sichtbar, minimiert;
    uint32_t dpi;
} Fenster;

/* What calls in this process changed, by window handle. */
static struct { intptr_t h; int wiederhergestellt; intptr_t symbol[2]; } aenderung[MAX_FENSTER];
static WinEventProc haken[8];

typedef struct { uint32_t attribute; uint32_t zeiten[6]; uint32_t groesse[2]; uint32_t reserviert[2];
    wchar name[260]; wchar kurz[14]; } FindDaten;

/* Copies UTF-8 into at most n-1 UTF-16 units plus a terminating zero; returns the units written. */
static int utf16(const char *s, wchar *ziel, int n)
{
    int i = 0;
    while (*s && i < n - 1)
    {
        unsigned char c = *s;
        int mehr = c >= 0xf0 ? 3 : c >= 0xe0 ? 2 : c >= 0xc0 ? 1 : 0;
        uint32_t z = mehr ? c & (0x3f >> mehr) : c;
        for (s++; mehr-- > 0 && (*s & 0xc0) == 0x80; s++) z = z << 6 | (*s & 0x3f);
        if (z >= 0x10000)
        {
            if (i + 2 > n - 1) break;
            ziel[i++] = 0xd800 + ((z - 0x10000) >> 10);
            z = 0xdc00 + (z & 0x3ff);
        }
        ziel[i++] = z;
    }
    ziel[i] = 0;
    return i;
}

/* Copies a zero-terminated UTF-16 string into UTF-8 (BMP only, which paths here are). */
static void utf8(const wchar *s, char *ziel, int n)
{
    int i = 0;
    for (; *s && i < n - 4; s++)
    {
        if (*s < 0x80) ziel[i++] = *s;
        else if (*s < 0x800) { ziel[i++] = 0xc0 | *s >> 6; ziel[i++] = 0x80 | (*s & 0x3f); }
        else { ziel[i++] = 0xe0 | *s >> 12; ziel[i++] = 0x80 | (*s >> 6 & 0x3f); ziel[i++] = 0x80 | (*s & 0x3f); }
    }
    ziel[i] = 0;
}

/* Reads the table into liste; returns the number of windows. */
static int lesen(Fenster *liste)
{
    const char *name = getenv("STUB_FENSTER");
    FILE *f = name ? fopen(name, "r") : NULL;
    char zeile[512];
    int n = 0;
    while (f && n < MAX_FENSTER && fgets(zeile, sizeof zeile, f))
    {
        zeile[strcspn(zeile, "\r\n")] = 0;
        char *feld[7], *rest = zeile;
        int i = 0;
        for (; i < 7 && rest; i++) feld[i] = strsep(&rest, "\t");
        if (i < 7 || zeile[0] == '#') continue;
        Fenster *w = &liste[n++];
        w->h = strtoll(feld[0], NULL, 0);
        w->pid = strtoul(feld[1], NULL, 0);
        snprintf(w->klasse, sizeof w->klasse, "%s", feld[2]);
        snprintf(w->titel, sizeof w->titel, "%s", feld[3]);
        w->sichtbar = atoi(feld[4]);
        w->minimiert = atoi(feld[5]);
        w->dpi = strtoul(feld[6], NULL, 0);
    }
    if (f) fclose(f);
    return n;
}

/* The window with this handle, as the table has it now, or NULL. */
static Fenster *finden(intptr_t h)
{
    static Fenster liste[MAX_FENSTER];
    int n = lesen(liste);
    for (int i = 0; i < n; i++) if (liste[i].h == h) return &liste[i];
    return NULL;
}

/* This process's changes to the window, made on first use. */
static typeof(aenderung[0]) *geaendert(intptr_t h)
{
    for (int i = 0; i < MAX_FENSTER; i++)
    {
        if (aenderung[i].h == h) return &aenderung[i];
        if (aenderung[i].h == 0) { aenderung[i].h = h; return &aenderung[i]; }
    }
    return &aenderung[MAX_FENSTER - 1];
}

/* user32 */

int EnumWindows(EnumProc proc, intptr_t l)
{
    Fenster liste[MAX_FENSTER];
    int n = lesen(liste);
    for (int i = 0; i < n; i++) if (!proc(liste[i].h, l)) break;
    return 1;
}

int GetClassNameW(intptr_t h, wchar *s, int n)
{
    Fenster *w = finden(h);
    return w ? utf16(w->klasse, s, n) : 0;
}

int GetWindowTextW(intptr_t h, wchar *s, int n)
{
    Fenster *w = finden(h);
    return w ? utf16(w->titel, s, n) : 0;
}

int IsWindow(intptr_t h) { return finden(h) != NULL; }

int IsWindowVisible(intptr_t h)
{
    Fenster *w = finden(h);
    return w && w->sichtbar;
}

int IsIconic(intptr_t h)
{
    Fenster *w = finden(h);
    return w && w->minimiert && !geaendert(h)->wiederhergestellt;
}

/* Every window in the table is a top-level window without owner or extended style. */
intptr_t GetAncestor(intptr_t h, uint32_t art) { return h; }
intptr_t GetWindow(intptr_t h, uint32_t art) { return 0; }
int32_t GetWindowLong(intptr_t h, int32_t index) { return 0; }

uint32_t GetWindowThreadProcessId(intptr_t h, uint32_t *pid)
{
    Fenster *w = finden(h);
    *pid = w ? w->pid : 0;
    return w ? w->pid : 0;
}

uint32_t GetDpiForWindow(intptr_t h)
{
    Fenster *w = finden(h);
    return w ? w->dpi : 0;
}

int ShowWindow(intptr_t h, int befehl)
{
    fprintf(stderr, "ShowWindow(0x%lx, %d)\n", (long)h, befehl);
    Fenster *w = finden(h);
    if (w && befehl == SW_RESTORE) geaendert(h)->wiederhergestellt = 1;
    return w && w->sichtbar;
}

int SetForegroundWindow(intptr_t h)
{
    fprintf(stderr, "SetForegroundWindow(0x%lx)\n", (long)h);
    return finden(h) != NULL;
}

int PostMessage(intptr_t h, int msg, intptr_t w, intptr_t l)
{
    if (!finden(h)) return 0;
    if (msg == WM_SETICON && (w == 0 || w == 1))
    {
        fprintf(stderr, "PostMessage(0x%lx, WM_SETICON, %s, %ld px)\n", (long)h, w ? "ICON_BIG" : "ICON_SMALL",
            (long)(l - SYMBOL));
        geaendert(h)->symbol[w] = l;
    }
    return 1;
}

intptr_t SendMessageTimeout(intptr_t h, int msg, intptr_t w, intptr_t l, uint32_t flags, uint32_t zeit,
    intptr_t *ergebnis)
{
    if (!finden(h)) return 0;
    *ergebnis = msg == WM_GETICON && (w == 0 || w == 1) ? geaendert(h)->symbol[w] : 0;
    return 1;
}

uint32_t PrivateExtractIconsW(const wchar *datei, int index, int breite, int hoch, intptr_t *icons,
    uint32_t *ids, uint32_t n, uint32_t flags)
{
    char pfad[4096];
    utf8(datei, pfad, sizeof pfad);
    if (n < 1 || access(pfad, R_OK) != 0) return 0;
    icons[0] = SYMBOL + breite;
    if (ids) ids[0] = 1;
    return 1;
}

intptr_t SetWinEventHook(uint32_t von, uint32_t bis, intptr_t modul, WinEventProc proc, uint32_t pid,
    uint32_t thread, uint32_t flags)
{
    for (int i = 0; i < 8; i++) if (!haken[i]) { haken[i] = proc; return i + 1; }
    return 0;
}

int UnhookWinEvent(intptr_t h)
{
    if (h < 1 || h > 8 || !haken[h - 1]) return 0;
    haken[h - 1] = NULL;
    return 1;
}

/* kernel32 and ntdll */

intptr_t OpenProcess(uint32_t zugriff, int erben, uint32_t pid)
{
    char pfad[64];
    snprintf(pfad, sizeof pfad, "/proc/%u/cmdline", pid);
    return access(pfad, R_OK) == 0 ? PROZESS + pid : 0;
}

int CloseHandle(intptr_t h) { return h > PROZESS; }

/* ProcessCommandLineInformation: a counted UTF-16 string (16-bit byte length, text pointer at
   pointer-size offset), the text following it in the same buffer. */
int32_t NtQueryInformationProcess(intptr_t prozess, int klasse, void *puffer, int laenge, int32_t *gebraucht)
{
    struct { uint16_t laenge, max; wchar *text; } *kopf = puffer;
    wchar text[16384];
    char pfad[64], zeile[16384];
    snprintf(pfad, sizeof pfad, "/proc/%ld/cmdline", (long)(prozess - PROZESS));
    FILE *f = fopen(pfad, "r");
    if (!f) return -1;
    size_t n = fread(zeile, 1, sizeof zeile - 1, f);
    fclose(f);
    while (n > 0 && zeile[n - 1] == 0) n--;
    for (size_t i = 0; i < n; i++) if (zeile[i] == 0) zeile[i] = ' ';
    zeile[n] = 0;
    int zeichen = utf16(zeile, text, 16384);
    *gebraucht = sizeof *kopf + (zeichen + 1) * 2;
    if (laenge < *gebraucht) return STATUS_INFO_LENGTH_MISMATCH;
    kopf->laenge = zeichen * 2;
    kopf->max = zeichen * 2 + 2;
    kopf->text = (wchar *)(kopf + 1);
    memcpy(kopf->text, text, (zeichen + 1) * 2);
    return 0;
}

/* Fills d with the next pipe name of the folder; returns 0 at its end. */
static int naechste(DIR *ordner, FindDaten *d)
{
    struct dirent *e;
    while ((e = readdir(ordner)) && e->d_name[0] == '.');
    if (!e) return 0;
    memset(d, 0, sizeof *d);
    utf16(e->d_name, d->name, 260);
    return 1;
}

intptr_t FindFirstFileW(const wchar *muster, FindDaten *d)
{
    char text[4096];
    utf8(muster, text, sizeof text);
    const char *name = getenv("STUB_PIPES");
    DIR *ordner = name && strcmp(text, "\\\\.\\pipe\\*") == 0 ? opendir(name) : NULL;
    if (ordner && naechste(ordner, d)) return (intptr_t)ordner;
    if (ordner) closedir(ordner);
    return -1;
}

int FindNextFileW(intptr_t h, FindDaten *d) { return naechste((DIR *)h, d); }

int FindClose(intptr_t h) { return closedir((DIR *)h) == 0; }
