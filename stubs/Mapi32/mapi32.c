/*
 * Stand-in for MAPI32.DLL, the Simple MAPI library of the Windows mail client, which does not
 * exist on this machine. Mono maps "MAPI32.DLL" to this library through the <dllmap> in the
 * bridge program's .config (005). MAPISendMail hands the message on the way a mail client would
 * put it into its outbox: as one RFC 822/MIME file (*.eml, attachments base64-encoded) in the
 * folder named by the environment variable MAPI32_STUB_OUTBOX. No window is shown for MAPI_DIALOG.
 * Result codes as in Simple MAPI: 0 success, 2 no outbox folder or write failure, 25 no
 * recipient, 15 bad recipient class, 11 attachment not readable.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct { uint32_t Reserved, RecipClass; char *Name, *Address; uint32_t EIDSize; void *EID; } MapiRecipDesc;
typedef struct { uint32_t Reserved, Flags, Position; char *PathName, *FileName; void *FileType; } MapiFileDesc;
typedef struct {
    uint32_t Reserved; char *Subject, *NoteText, *MessageType, *DateReceived, *ConversationID;
    uint32_t Flags; MapiRecipDesc *Originator; int32_t RecipCount; MapiRecipDesc *Recips;
    int32_t FileCount; MapiFileDesc *Files;
} MapiMessage;

static const char *addr(const char *a)
{
    if (a == NULL) return "";
    return strncmp(a, "SMTP:", 5) == 0 ? a + 5 : a;
}

static void write_recip(FILE *f, const MapiRecipDesc *r)
{
    if (r->Name != NULL && r->Name[0] != '\0') fprintf(f, "\"%s\" <%s>", r->Name, addr(r->Address));
    else fprintf(f, "<%s>", addr(r->Address));
}

static void write_header(FILE *f, const char *name, const MapiMessage *m, uint32_t cls)
{
    int n = 0;
    for (int i = 0; i < m->RecipCount; i++) {
        if (m->Recips[i].RecipClass != cls) continue;
        fputs(n++ == 0 ? name : ",\r\n ", f);
        write_recip(f, &m->Recips[i]);
    }
    if (n > 0) fputs("\r\n", f);
}

static int write_base64(FILE *f, const char *path)
{
    static const char t[] = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
    FILE *in = fopen(path, "rb");
    if (in == NULL) return 0;
    unsigned char b[57];
    size_t len;
    while ((len = fread(b, 1, sizeof b, in)) > 0) {
        for (size_t i = 0; i < len; i += 3) {
            uint32_t v = b[i] << 16 | (i + 1 < len ? b[i + 1] << 8 : 0) | (i + 2 < len ? b[i + 2] : 0);
            fputc(t[v >> 18 & 63], f);
            fputc(t[v >> 12 & 63], f);
            fputc(i + 1 < len ? t[v >> 6 & 63] : '=', f);
            fputc(i + 2 < len ? t[v & 63] : '=', f);
        }
        fputs("\r\n", f);
    }
    fclose(in);
    return 1;
}

uint32_t MAPISendMail(void *session, void *uiParam, MapiMessage *m, uint32_t flags, uint32_t reserved)
{
    static unsigned counter;
    const char *outbox = getenv("MAPI32_STUB_OUTBOX");
    if (outbox == NULL || outbox[0] == '\0') return 2;          /* MAPI_E_FAILURE */
    if (m->RecipCount <= 0) return 25;                           /* MAPI_E_INVALID_RECIPS */
    for (int i = 0; i < m->RecipCount; i++)
        if (m->Recips[i].RecipClass < 1 || m->Recips[i].RecipClass > 3) return 15; /* MAPI_E_BAD_RECIPTYPE */
    for (int i = 0; i < m->FileCount; i++)
        if (access(m->Files[i].PathName, R_OK) != 0) return 11;  /* MAPI_E_ATTACHMENT_NOT_FOUND */

    char path[4096];
    snprintf(path, sizeof path, "%s/%ld-%d-%u.eml", outbox, (long)time(NULL), (int)getpid(), ++counter);
    FILE *f = fopen(path, "wb");
    if (f == NULL) return 2;

    if (m->Originator != NULL) { fputs("From: ", f); write_recip(f, m->Originator); fputs("\r\n", f); }
    write_header(f, "To: ", m, 1);
    write_header(f, "Cc: ", m, 2);
    write_header(f, "Bcc: ", m, 3);
    fprintf(f, "Subject: %s\r\nX-MAPI-Flags: %u\r\nMIME-Version: 1.0\r\n", m->Subject ? m->Subject : "", flags);
    const char *boundary = "=_mapi32-stand-in";
    if (m->FileCount > 0)
        fprintf(f, "Content-Type: multipart/mixed; boundary=\"%s\"\r\n\r\n--%s\r\n", boundary, boundary);
    fprintf(f, "Content-Type: text/plain; charset=utf-8\r\n\r\n%s\r\n", m->NoteText ? m->NoteText : "");
    for (int i = 0; i < m->FileCount; i++) {
        const MapiFileDesc *d = &m->Files[i];
        const char *name = d->FileName ? d->FileName : (strrchr(d->PathName, '/') ? strrchr(d->PathName, '/') + 1 : d->PathName);
        fprintf(f, "--%s\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: base64\r\n"
                   "Content-Disposition: attachment; filename=\"%s\"\r\n\r\n", boundary, name);
        write_base64(f, d->PathName);
    }
    if (m->FileCount > 0) fprintf(f, "--%s--\r\n", boundary);
    return fclose(f) == 0 ? 0 : 2;
}
