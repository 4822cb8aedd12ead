/*
 * Stand-in for Windows' kernel32.dll, built as libkernel32.so and mapped for Mono by
 * FensaRix.exe.config. It does the real work of the calls the program makes: ini sections and
 * keys read and written (Get/WritePrivateProfileString, A = UTF-8, W = UTF-16), files opened,
 * read, written, positioned and closed (CreateFile, ReadFile, WriteFile, SetFilePointer,
 * CloseHandle) and shared libraries loaded (LoadLibrary("NAME.dll") loads libNAME.so or
 * NAME.so from the library path). A backslash in a path is a separator, as in Windows: loaded
 * with LD_PRELOAD, it also gives the C library's file calls that the Mono runtime makes (stat,
 * open, unlink, ...) that rule, so the program's File.Exists / File.Delete on its backslash paths
 * work as on Windows.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/stat.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef uint16_t wchar16;

static char *unix_path(const char *p)
{
    char *s = strdup(p ? p : "");
    for (char *c = s; *c; c++)
        if (*c == '\\')
            *c = '/';
    return s;
}

/* ---------- ini files ---------- */

static char *read_file(const char *path, long *len)
{
    FILE *f = fopen(path, "rb");
    char *buf;
    *len = 0;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    *len = ftell(f);
    fseek(f, 0, SEEK_SET);
    buf = malloc(*len + 1);
    *len = (long)fread(buf, 1, *len, f);
    buf[*len] = 0;
    fclose(f);
    return buf;
}

static void trim(char **s, char **e)
{
    while (*s < *e && isspace((unsigned char)**s))
        (*s)++;
    while (*e > *s && isspace((unsigned char)(*e)[-1]))
        (*e)--;
}

static int same(const char *s, const char *e, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(e - s) == n && strncasecmp(s, name, n) == 0;
}

/* Finds section/key; returns 1 and the value's bounds when found. */
static int ini_find(const char *text, const char *section, const char *key, const char **vs, const char **ve)
{
    int in = 0;
    const char *p = text;
    while (p && *p) {
        const char *eol = strchr(p, '\n');
        char *s = (char *)p, *e = (char *)(eol ? eol : p + strlen(p));
        trim(&s, &e);
        if (s < e && *s == '[') {
            char *ss = s + 1, *se = memchr(s, ']', e - s);
            if (se) {
                trim(&ss, &se);
                in = same(ss, se, section);
            }
        } else if (in && s < e && *s != ';') {
            char *eq = memchr(s, '=', e - s);
            if (eq) {
                char *ks = s, *ke = eq, *v = eq + 1, *ve2 = e;
                trim(&ks, &ke);
                trim(&v, &ve2);
                if (same(ks, ke, key)) {
                    *vs = v;
                    *ve = ve2;
                    return 1;
                }
            }
        }
        p = eol ? eol + 1 : NULL;
    }
    return 0;
}

unsigned int GetPrivateProfileStringA(const char *section, const char *key, const char *def, char *out, unsigned int size, const char *file)
{
    char *path = unix_path(file);
    long len;
    char *text = read_file(path, &len);
    const char *vs = def ? def : "", *ve = vs + strlen(vs);
    unsigned int n;
    free(path);
    if (text && section && key)
        ini_find(text, section, key, &vs, &ve);
    if (!out || size == 0) {
        free(text);
        return 0;
    }
    n = (unsigned int)(ve - vs);
    if (n > size - 1)
        n = size - 1;
    memcpy(out, vs, n);
    out[n] = 0;
    free(text);
    return n;
}

long WritePrivateProfileStringA(const char *section, const char *key, const char *value, const char *file)
{
    char *path = unix_path(file);
    long len;
    char *text = read_file(path, &len);
    FILE *f;
    int in = 0, done = 0, seen = 0;
    const char *p;
    if (!section) {
        free(path);
        free(text);
        return 0;
    }
    f = fopen(path, "wb");
    free(path);
    if (!f) {
        free(text);
        return 0;
    }
    for (p = text; p && *p;) {
        const char *eol = strchr(p, '\n');
        const char *next = eol ? eol + 1 : p + strlen(p);
        char *s = (char *)p, *e = (char *)(eol ? eol : p + strlen(p));
        int drop = 0;
        trim(&s, &e);
        if (s < e && *s == '[') {
            char *ss = s + 1, *se = memchr(s, ']', e - s);
            if (in && !done && key && value) {
                fprintf(f, "%s=%s\r\n", key, value);
                done = 1;
            }
            in = 0;
            if (se) {
                trim(&ss, &se);
                in = same(ss, se, section);
                seen |= in;
            }
            drop = in && !key;
        } else if (in) {
            char *eq = memchr(s, '=', e - s);
            drop = !key;
            if (eq && key) {
                char *ks = s, *ke = eq;
                trim(&ks, &ke);
                if (same(ks, ke, key)) {
                    drop = 1;
                    if (value && !done) {
                        fprintf(f, "%s=%s\r\n", key, value);
                        done = 1;
                    }
                }
            }
        }
        if (!drop) {
            fwrite(p, 1, next - p, f);
            if (!eol)
                fputs("\r\n", f);
        }
        p = next;
    }
    if (key && value && !done) {
        if (!seen)
            fprintf(f, "[%s]\r\n", section);
        fprintf(f, "%s=%s\r\n", key, value);
    }
    fclose(f);
    free(text);
    return 1;
}

/* UTF-16 <-> UTF-8 for the W forms. */
static char *to_utf8(const wchar16 *w)
{
    size_t n = 0, i = 0;
    char *s;
    if (!w)
        return NULL;
    while (w[n])
        n++;
    s = malloc(n * 3 + 1);
    for (size_t k = 0; k < n; k++) {
        unsigned c = w[k];
        if (c < 0x80)
            s[i++] = (char)c;
        else if (c < 0x800) {
            s[i++] = (char)(0xC0 | (c >> 6));
            s[i++] = (char)(0x80 | (c & 0x3F));
        } else {
            s[i++] = (char)(0xE0 | (c >> 12));
            s[i++] = (char)(0x80 | ((c >> 6) & 0x3F));
            s[i++] = (char)(0x80 | (c & 0x3F));
        }
    }
    s[i] = 0;
    return s;
}

unsigned int GetPrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *def, wchar16 *out, unsigned int size, const wchar16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *d = to_utf8(def), *f = to_utf8(file);
    char *buf = malloc(size ? size * 3 + 1 : 1);
    unsigned int n = 0;
    GetPrivateProfileStringA(s, k, d, buf, size ? size * 3 + 1 : 1, f);
    if (out && size) {
        const unsigned char *c = (const unsigned char *)buf;
        while (*c && n < size - 1) {
            unsigned v = *c++;
            if (v >= 0xE0) {
                v = ((v & 0x0F) << 12) | ((c[0] & 0x3F) << 6) | (c[1] & 0x3F);
                c += 2;
            } else if (v >= 0xC0) {
                v = ((v & 0x1F) << 6) | (c[0] & 0x3F);
                c += 1;
            }
            out[n++] = (wchar16)v;
        }
        out[n] = 0;
    }
    free(s);
    free(k);
    free(d);
    free(f);
    free(buf);
    return n;
}

long WritePrivateProfileStringW(const wchar16 *section, const wchar16 *key, const wchar16 *value, const wchar16 *file)
{
    char *s = to_utf8(section), *k = to_utf8(key), *v = to_utf8(value), *f = to_utf8(file);
    long r = WritePrivateProfileStringA(s, k, v, f);
    free(s);
    free(k);
    free(v);
    free(f);
    return r;
}

/* ---------- files ---------- */

#define GENERIC_WRITE 0x40000000u

intptr_t CreateFileA(const char *name, unsigned int access, unsigned int share, unsigned int attributes,
                     unsigned int disposition, unsigned int flags, unsigned int templ)
{
    char *path = unix_path(name);
    int mode = (access & GENERIC_WRITE) ? O_RDWR : O_RDONLY;
    int fd;
    switch (disposition) {
    case 1: mode |= O_CREAT | O_EXCL; break;   /* CREATE_NEW */
    case 2: mode |= O_CREAT | O_TRUNC; break;  /* CREATE_ALWAYS */
    case 4: mode |= O_CREAT; break;            /* OPEN_ALWAYS */
    case 5: mode |= O_TRUNC; break;            /* TRUNCATE_EXISTING */
    default: break;                            /* OPEN_EXISTING */
    }
    fd = open(path, mode, 0644);
    free(path);
    return fd < 0 ? (intptr_t)-1 : (intptr_t)fd;
}

intptr_t CreateFileW(const wchar16 *name, unsigned int access, unsigned int share, unsigned int attributes,
                     unsigned int disposition, unsigned int flags, unsigned int templ)
{
    char *s = to_utf8(name);
    intptr_t h = CreateFileA(s, access, share, attributes, disposition, flags, templ);
    free(s);
    return h;
}

int ReadFile(intptr_t h, void *buf, int n, int *done, int overlapped)
{
    ssize_t r = read((int)h, buf, n);
    if (done)
        *done = r < 0 ? 0 : (int)r;
    return r >= 0;
}

int WriteFile(intptr_t h, const void *buf, int n, int *done, int overlapped)
{
    ssize_t r = write((int)h, buf, n);
    if (done)
        *done = r < 0 ? 0 : (int)r;
    return r >= 0;
}

unsigned int SetFilePointer(intptr_t h, int distance, int *high, unsigned int method)
{
    off_t off = distance;
    off_t r;
    if (high)
        off = (off_t)(((uint64_t)(uint32_t)*high << 32) | (uint32_t)distance);
    r = lseek((int)h, off, method == 1 ? SEEK_CUR : method == 2 ? SEEK_END : SEEK_SET);
    if (r < 0)
        return 0xFFFFFFFFu;
    if (high)
        *high = (int)((uint64_t)r >> 32);
    return (unsigned int)r;
}

int CloseHandle(intptr_t h)
{
    return close((int)h) == 0;
}

/* ---------- libraries ---------- */

void *LoadLibraryA(const char *name)
{
    char *path = unix_path(name), *base, *dot, buf[1024];
    void *h = NULL;
    if (strchr(path, '/'))
        h = dlopen(path, RTLD_NOW);
    base = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    dot = strrchr(base, '.');
    if (dot && strcasecmp(dot, ".dll") == 0)
        *dot = 0;
    if (!h) {
        snprintf(buf, sizeof buf, "lib%s.so", base);
        h = dlopen(buf, RTLD_NOW);
    }
    if (!h) {
        snprintf(buf, sizeof buf, "%s.so", base);
        h = dlopen(buf, RTLD_NOW);
    }
    free(path);
    return h;
}

void *LoadLibraryW(const wchar16 *name)
{
    char *s = to_utf8(name);
    void *h = LoadLibraryA(s);
    free(s);
    return h;
}

void *GetProcAddress(void *module, const char *name)
{
    return module ? dlsym(module, name) : NULL;
}

int FreeLibrary(void *module)
{
    return module ? dlclose(module) == 0 : 0;
}

/* ---------- Windows path separators for the C library's file calls ---------- */

#pragma GCC diagnostic ignored "-Wnonnull-compare"

#define SLASHED(path, call)                                   \
    do {                                                      \
        if (path && strchr(path, '\\')) {                   \
            char *fixed = unix_path(path);                     \
            __typeof__(call) r;                                \
            path = fixed;                                      \
            r = call;                                          \
            free(fixed);                                       \
            return r;                                          \
        }                                                     \
        return call;                                          \
    } while (0)

#define NEXT(name) static __typeof__(name) *real; if (!real) real = (__typeof__(name) *)dlsym(RTLD_NEXT, #name)

int stat(const char *path, struct stat *st) { NEXT(stat); SLASHED(path, real(path, st)); }
int lstat(const char *path, struct stat *st) { NEXT(lstat); SLASHED(path, real(path, st)); }
int access(const char *path, int mode) { NEXT(access); SLASHED(path, real(path, mode)); }
int unlink(const char *path) { NEXT(unlink); SLASHED(path, real(path)); }
int rmdir(const char *path) { NEXT(rmdir); SLASHED(path, real(path)); }
int mkdir(const char *path, mode_t mode) { NEXT(mkdir); SLASHED(path, real(path, mode)); }
int chdir(const char *path) { NEXT(chdir); SLASHED(path, real(path)); }
DIR *opendir(const char *path) { NEXT(opendir); SLASHED(path, real(path)); }
FILE *fopen(const char *path, const char *mode) { NEXT(fopen); SLASHED(path, real(path, mode)); }

int rename(const char *from, const char *to)
{
    char *f = unix_path(from), *t = unix_path(to);
    int r;
    NEXT(rename);
    r = real(f, t);
    free(f);
    free(t);
    return r;
}

int open(const char *path, int flags, ...)
{
    mode_t mode = 0;
    va_list ap;
    NEXT(open);
    va_start(ap, flags);
    if (flags & (O_CREAT | O_TMPFILE))
        mode = va_arg(ap, mode_t);
    va_end(ap);
    SLASHED(path, real(path, flags, mode));
}
