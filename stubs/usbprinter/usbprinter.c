/*
 * Stand-in for kernel32.dll's file calls on a USB printer (CreateFileA, CloseHandle, ReadFile,
 * WriteFile, SetNamedPipeHandleState, RtlZeroMemory), mapped by the dllmap in DravoTia.exe.config.
 * Each stand-in printer answers from $USBPRINTER_STUB_DIR/<serial>.txt (default /var/lib/usbprinter-stub),
 * <serial> being the text between the last two '#' of the device path. Format of that file:
 *   # comment (outside an entry)
 *   > REQUEST      (glob: '*' matches any run, everything else literal)
 *   answer line    ('*' is replaced by what the REQUEST's first '*' matched)
 *   <blank line ends the entry>
 * Escapes \xHH and \\ in requests and answers. The file is read again on every WriteFile.
 * All handles on one device path share one answer queue; each ReadFile returns one answer, or 0 bytes at once.
 */
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_HANDLES 256

struct answer { struct answer *next; size_t len, pos; char data[]; };
struct device { struct device *next; char *path; char *file; int refs; struct answer *head, *tail; };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct device *devices;
static struct device *handles[MAX_HANDLES + 1];   /* handle n -> handles[n], n >= 1 */

static struct device *get_device(void *h)
{
    intptr_t n = (intptr_t)h;
    return (n >= 1 && n <= MAX_HANDLES) ? handles[n] : NULL;
}

static int hexval(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* Reads one (possibly escaped) character of p into *c; returns the number of pattern chars used. */
static int unescape(const char *p, unsigned char *c)
{
    if (p[0] == '\\' && p[1] == '\\') { *c = '\\'; return 2; }
    if (p[0] == '\\' && p[1] == 'x' && hexval(p[2]) >= 0 && hexval(p[3]) >= 0) {
        *c = (unsigned char)(hexval(p[2]) * 16 + hexval(p[3]));
        return 4;
    }
    *c = (unsigned char)p[0];
    return 1;
}

/* Glob match of pattern p against s[0..n); the first '*' records what it matched in cap and caplen. */
static int glob(const char *p, const char *s, size_t n, const char **cap, size_t *caplen)
{
    unsigned char c;
    while (*p) {
        if (*p == '*') {
            int first = (*cap == NULL);
            for (size_t k = 0; k <= n; k++) {
                if (first) { *cap = s; *caplen = k; }
                if (glob(p + 1, s + k, n - k, cap, caplen)) return 1;
            }
            if (first) *cap = NULL;
            return 0;
        }
        p += unescape(p, &c);
        if (n == 0 || (unsigned char)*s != c) return 0;
        s++; n--;
    }
    return n == 0;
}

static void enqueue(struct device *d, const char *data, size_t len)
{
    struct answer *a = malloc(sizeof *a + len);
    memcpy(a->data, data, len);
    a->len = len; a->pos = 0; a->next = NULL;
    if (d->tail) d->tail->next = a; else d->head = a;
    d->tail = a;
}

/* Looks up one request line in the answer file text and queues the first matching entry's answer. */
static void answer_line(struct device *d, const char *text, const char *line, size_t n)
{
    char *out = NULL;
    size_t outlen = 0, outcap = 0;
    const char *cap = NULL;
    size_t caplen = 0;
    int state = 0;   /* 0: outside an entry, 1: skipping a non-matching entry, 2: collecting the answer */
    char *copy = strdup(text);

    for (char *l = copy, *next; l && *l; l = next) {
        next = strchr(l, '\n');
        if (next) *next++ = 0;
        size_t len = strlen(l);
        if (len && l[len - 1] == '\r') l[--len] = 0;
        if (len == 0) { if (state == 2) break; state = 0; continue; }   /* blank line ends the entry */
        if (state == 0) {
            if (l[0] != '>') continue;   /* comment or stray line */
            const char *req = l + 1;
            if (*req == ' ') req++;
            cap = NULL; caplen = 0;
            state = glob(req, line, n, &cap, &caplen) ? 2 : 1;
            continue;
        }
        if (state == 1) continue;
        for (const char *p = l; *p; ) {
            unsigned char c;
            const char *src = (const char *)&c;
            size_t m = 1;
            if (*p == '*') { src = cap ? cap : ""; m = cap ? caplen : 0; p++; }
            else p += unescape(p, &c);
            if (outlen + m + 3 > outcap) { outcap = (outlen + m + 3) * 2; out = realloc(out, outcap); }
            memcpy(out + outlen, src, m); outlen += m;
        }
        if (outlen + 3 > outcap) { outcap = (outlen + 3) * 2; out = realloc(out, outcap); }
        out[outlen++] = '\r'; out[outlen++] = '\n';
    }
    if (state == 2) {
        if (outlen + 1 > outcap) { outcap = outlen + 1; out = realloc(out, outcap); }
        out[outlen++] = '\f';
        enqueue(d, out, outlen);
    }
    free(out);
    free(copy);
}

static char *read_file(const char *name)
{
    FILE *f = fopen(name, "rb");
    if (!f) return NULL;
    size_t len = 0, cap = 4096;
    char *buf = malloc(cap);
    size_t r;
    while ((r = fread(buf + len, 1, cap - len - 1, f)) > 0) {
        len += r;
        if (cap - len - 1 == 0) buf = realloc(buf, cap *= 2);
    }
    fclose(f);
    buf[len] = 0;
    return buf;
}

void *CreateFileA(const char *name, int access, int share, void *sec, int disposition, unsigned flags, void *tmpl)
{
    const char *dir = getenv("USBPRINTER_STUB_DIR");
    const char *last = name ? strrchr(name, '#') : NULL, *before = last;
    if (!dir || !*dir) dir = "/var/lib/usbprinter-stub";
    while (before && before > name && *--before != '#') ;
    if (!last || before == last || *before != '#') { errno = 2; return (void *)(intptr_t)-1; }

    char file[4096];
    snprintf(file, sizeof file, "%s/%.*s.txt", dir, (int)(last - before - 1), before + 1);
    FILE *f = fopen(file, "rb");
    if (!f) { errno = 2; return (void *)(intptr_t)-1; }
    fclose(f);

    pthread_mutex_lock(&lock);
    int n = 1;
    while (n <= MAX_HANDLES && handles[n]) n++;
    if (n > MAX_HANDLES) { pthread_mutex_unlock(&lock); errno = 4; return (void *)(intptr_t)-1; }  /* ERROR_TOO_MANY_OPEN_FILES */
    struct device *d = devices;
    while (d && strcasecmp(d->path, name) != 0) d = d->next;
    if (!d) {
        d = calloc(1, sizeof *d);
        d->path = strdup(name);
        d->file = strdup(file);
        d->next = devices;
        devices = d;
    }
    d->refs++;
    handles[n] = d;
    pthread_mutex_unlock(&lock);
    errno = 0;
    return (void *)(intptr_t)n;
}

int CloseHandle(void *h)
{
    pthread_mutex_lock(&lock);
    struct device *d = get_device(h);
    if (!d) { pthread_mutex_unlock(&lock); errno = 6; return 0; }   /* ERROR_INVALID_HANDLE */
    handles[(intptr_t)h] = NULL;
    if (--d->refs == 0) {   /* last handle on the device: forget it and its unread answers */
        struct device **pp = &devices;
        while (*pp != d) pp = &(*pp)->next;
        *pp = d->next;
        while (d->head) { struct answer *a = d->head; d->head = a->next; free(a); }
        free(d->path); free(d->file); free(d);
    }
    pthread_mutex_unlock(&lock);
    errno = 0;
    return 1;
}

int WriteFile(void *h, const void *buffer, int n, unsigned *written, void *overlapped)
{
    static const char uel[] = "\x1b%-12345X";
    pthread_mutex_lock(&lock);
    struct device *d = get_device(h);
    if (written) *written = 0;
    if (!d) { pthread_mutex_unlock(&lock); errno = 6; return 0; }
    char *text = read_file(d->file);
    if (!text) { pthread_mutex_unlock(&lock); errno = 2; return 0; }   /* printer unplugged */

    /* drop every UEL, then split into lines at CR/LF */
    char *data = malloc(n > 0 ? n : 1);
    size_t len = 0;
    const char *src = buffer;
    for (int i = 0; i < n; ) {
        if (n - i >= (int)sizeof uel - 1 && memcmp(src + i, uel, sizeof uel - 1) == 0) { i += sizeof uel - 1; continue; }
        data[len++] = src[i++];
    }
    for (size_t start = 0, i = 0; i <= len; i++) {
        if (i == len || data[i] == '\r' || data[i] == '\n') {
            if (i > start) answer_line(d, text, data + start, i - start);
            start = i + 1;
        }
    }
    free(data);
    free(text);
    if (written) *written = (unsigned)(n > 0 ? n : 0);
    pthread_mutex_unlock(&lock);
    errno = 0;
    return 1;
}

int ReadFile(void *h, void *buffer, unsigned n, unsigned *read, void *overlapped)
{
    pthread_mutex_lock(&lock);
    struct device *d = get_device(h);
    if (read) *read = 0;
    if (!d) { pthread_mutex_unlock(&lock); errno = 6; return 0; }
    struct answer *a = d->head;
    if (a) {
        size_t m = a->len - a->pos < n ? a->len - a->pos : n;
        memcpy(buffer, a->data + a->pos, m);
        a->pos += m;
        if (read) *read = (unsigned)m;
        if (a->pos == a->len) {   /* answer fully read; a longer one goes on at the next ReadFile */
            d->head = a->next;
            if (!d->head) d->tail = NULL;
            free(a);
        }
    }
    pthread_mutex_unlock(&lock);
    errno = 0;
    return 1;
}

int SetNamedPipeHandleState(void *h, unsigned mode, void *maxCollectionCount, void *collectDataTimeout)
{
    errno = 0;
    return 1;
}

void RtlZeroMemory(void *dest, int length)
{
    memset(dest, 0, length > 0 ? (size_t)length : 0);
    errno = 0;
}
