/*
 * Stand-in for the HTML Help viewer (hhctrl.ocx, HtmlHelpW) and the browser (shell32.dll, ShellExecuteW),
 * which this machine lacks. Under Mono, Lannetra.Common.WebHelp.dll.config maps both DLLs to this library.
 * It opens nothing: it shows what would have opened, as one line on stdout and, when HELPVIEWER_LOG names
 * a file, appended to that file.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

static void put_utf16(FILE *f, const uint16_t *s)
{
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c < 0x80) {
            fputc((int)c, f);
        } else if (c < 0x800) {
            fputc(0xC0 | (c >> 6), f);
            fputc(0x80 | (c & 0x3F), f);
        } else {
            fputc(0xE0 | (c >> 12), f);
            fputc(0x80 | ((c >> 6) & 0x3F), f);
            fputc(0x80 | (c & 0x3F), f);
        }
    }
}

static void show(const char *program, const uint16_t *what)
{
    const char *log = getenv("HELPVIEWER_LOG");
    FILE *out[2] = { stdout, log ? fopen(log, "a") : NULL };
    for (int i = 0; i < 2; i++) {
        if (!out[i])
            continue;
        fprintf(out[i], "%s: ", program);
        put_utf16(out[i], what);
        fputc('\n', out[i]);
        fflush(out[i]);
    }
    if (out[1])
        fclose(out[1]);
}

/* HtmlHelpW: returns a window handle, here a non-zero dummy, when the topic is "shown". */
void *HtmlHelpW(void *hwndCaller, const uint16_t *file, unsigned int command, uintptr_t data)
{
    (void)hwndCaller; (void)command; (void)data;
    show("HTML Help", file);
    return (void *)1;
}

/* ShellExecuteW: a value above 32 means success. */
intptr_t ShellExecuteW(void *hwnd, const uint16_t *operation, const uint16_t *file, const uint16_t *parameters,
                       const uint16_t *directory, int showCommand)
{
    (void)hwnd; (void)operation; (void)parameters; (void)directory; (void)showCommand;
    show("Browser", file);
    return 42;
}
