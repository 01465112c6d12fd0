/*
 * Stand-in for the Windows and vendor DLLs that NativeMethods (002) imports, so that the code runs under Mono on
 * Linux: kernel32, user32, shell32, msi, mscms, the FlexNet licence client (lmgr.dll) and the Copyright Management
 * password library (CmsCrypt.dll). It is not part of the product. InstallerSupport.OneDotNet.dll.config maps each
 * DLL name to this library with <dllmap>; the build compiles it with gcc (InstallerSupport.csproj).
 *
 * Strings arrive as UTF-8 (default marshalling); Windows paths are accepted, backslashes are separators.
 * The licence checkout always refuses; MSI knows what the stand-in installers set up. Moves delayed until a restart are
 * written to the stand-in log named by CALVELOR_STUBS_LOG (default $TMPDIR/calvelor-stubs.log), as stubs/bin does.
 * To add a function: export it under its DllImport name (EXPORT, C types matching the marshalling; CharSet.Unicode
 * strings come as UTF-16 and the W name is looked up first) in the section of its DLL, and map a new DLL in the
 * .dll.config.
 */
#include <ctype.h>
#include <errno.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- helpers ---- */

/* A Windows path as a Unix path (malloc'd): backslashes become slashes. */
static char *unix_path(const char *path)
{
    char *p = strdup(path ? path : ""), *c;
    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    return p;
}

static void stub_log(const char *fmt, ...)
{
    char def[1024], stamp[32];
    const char *name = getenv("CALVELOR_STUBS_LOG");
    time_t now = time(NULL);
    FILE *f;
    va_list ap;
    if (!name || !*name) {
        snprintf(def, sizeof def, "%s/calvelor-stubs.log", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
        name = def;
    }
    if (!(f = fopen(name, "a")))
        return;
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S ", localtime(&now));
    fputs(stamp, f);
    va_start(ap, fmt);
    vfprintf(f, fmt, ap);
    va_end(ap);
    fputc('\n', f);
    fclose(f);
}

/* Copies s into buf of size characters; returns the length copied, or the size needed (with the NUL) if too small. */
static unsigned copy_out(const char *s, char *buf, unsigned size)
{
    size_t n = strlen(s);
    if (n + 1 > size)
        return (unsigned)(n + 1);
    memcpy(buf, s, n + 1);
    return (unsigned)n;
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long n;
    if (!f)
        return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    rewind(f);
    text = malloc(n + 1);
    n = (long)fread(text, 1, n, f);
    text[n] = 0;
    fclose(f);
    return text;
}

/* ---- kernel32 ---- */

EXPORT int GetProductInfo(int major, int minor, int spMajor, int spMinor, unsigned *productType)
{
    *productType = 0x6; /* PRODUCT_BUSINESS: the stand-in host is a Windows Vista Business workstation */
    return 1;
}

EXPORT unsigned GetShortPathName(const char *longPath, char *shortPath, int size)
{
    return copy_out(longPath, shortPath, size); /* no 8.3 names here: the path as is */
}

/* One INI line: [start, start+len) without its line end; next is where the following line starts. */
struct line { const char *start; size_t len; const char *next; };

static int next_line(const char *p, struct line *l)
{
    if (!*p)
        return 0;
    l->start = p;
    while (*p && *p != '\n')
        p++;
    l->len = p - l->start;
    if (l->len && l->start[l->len - 1] == '\r')
        l->len--;
    l->next = *p ? p + 1 : p;
    return 1;
}

/* Trims blanks from [*s, *s+*n). */
static void trim(const char **s, size_t *n)
{
    while (*n && isspace((unsigned char)**s))
        (*s)++, (*n)--;
    while (*n && isspace((unsigned char)(*s)[*n - 1]))
        (*n)--;
}

static int same(const char *s, size_t n, const char *name)
{
    return strlen(name) == n && strncasecmp(s, name, n) == 0;
}

/* Section header "[name]": returns 1 and the trimmed name. */
static int is_section(const struct line *l, const char **name, size_t *n)
{
    const char *s = l->start, *e;
    size_t len = l->len;
    trim(&s, &len);
    if (!len || *s != '[' || !(e = memchr(s, ']', len)))
        return 0;
    *name = s + 1;
    *n = e - s - 1;
    trim(name, n);
    return 1;
}

/* "key=value" line: returns 1 if its trimmed key is key (any case), with the trimmed value. */
static int is_key(const struct line *l, const char *key, const char **value, size_t *n)
{
    const char *s = l->start, *eq = memchr(l->start, '=', l->len);
    size_t klen;
    if (!eq || *s == ';')
        return 0;
    klen = eq - s;
    trim(&s, &klen);
    if (!same(s, klen, key))
        return 0;
    *value = eq + 1;
    *n = l->start + l->len - *value;
    trim(value, n);
    return 1;
}

/* Finds in text the first [section] and, in it, key: the lines of the header, the key, the last non-blank line of
   the section, and the end of the section (pointers into text, NULL when not found). */
struct found { const char *header, *key, *last, *end; const char *value; size_t vlen; };

static void find(const char *text, const char *section, const char *key, struct found *f)
{
    struct line l;
    const char *p = text, *name;
    size_t n;
    memset(f, 0, sizeof *f);
    while (next_line(p, &l)) {
        if (is_section(&l, &name, &n)) {
            if (f->header) {
                f->end = l.start;
                return;
            }
            if (same(name, n, section))
                f->header = f->last = l.start;
        } else if (f->header) {
            if (!f->key && key && is_key(&l, key, &f->value, &f->vlen))
                f->key = l.start;
            if (l.len)
                f->last = l.start;
        }
        p = l.next;
    }
    if (f->header)
        f->end = p;
}

EXPORT int GetPrivateProfileString(const char *section, const char *key, const char *def, char *buf, int size,
                                   const char *fileName)
{
    char *path = unix_path(fileName), *text = read_file(path);
    const char *v = def ? def : "";
    size_t n = strlen(v);
    struct found f;
    free(path);
    if (size <= 0)
        return 0;
    while (n && isspace((unsigned char)v[n - 1]))
        n--; /* trailing blanks of the default are dropped */
    if (text && section && key) {
        find(text, section, key, &f);
        if (f.key) {
            v = f.value;
            n = f.vlen;
            if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0])
                v++, n -= 2; /* a quoted value loses its quotes */
        }
    }
    if (n > (size_t)size - 1)
        n = size - 1;
    memcpy(buf, v, n);
    buf[n] = 0;
    free(text);
    return (int)n;
}

/* Writes key=value into [section] (creating either), removes the key when value is NULL, the section when key is
   NULL. Returns nonzero on success. */
EXPORT int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *fileName)
{
    char *path = unix_path(fileName), *text = read_file(path);
    const char *eol, *t;
    struct found f;
    FILE *out;
    int ok;
    if (!section) {
        free(path);
        free(text);
        return 0;
    }
    if (!text)
        text = strdup("");
    eol = (!*text || strstr(text, "\r\n")) ? "\r\n" : "\n";
    find(text, section, key, &f);
    if (!(out = fopen(path, "wb"))) {
        free(path);
        free(text);
        return 0;
    }
    if (!key && f.header) {
        fwrite(text, 1, f.header - text, out);
        fputs(f.end, out);
    } else if (!value && f.key) {
        struct line l;
        next_line(f.key, &l);
        fwrite(text, 1, f.key - text, out);
        fputs(l.next, out);
    } else if (key && value && f.key) {
        struct line l;
        next_line(f.key, &l);
        fwrite(text, 1, f.key - text, out);
        fprintf(out, "%s=%s%s%s", key, value, eol, l.next);
    } else if (key && value && f.header) {
        struct line l;
        next_line(f.last, &l);
        t = l.next;
        fwrite(text, 1, t - text, out);
        if (t > text && t[-1] != '\n')
            fputs(eol, out);
        fprintf(out, "%s=%s%s%s", key, value, eol, t);
    } else {
        fputs(text, out);
        if (key && value) {
            if (*text && text[strlen(text) - 1] != '\n')
                fputs(eol, out);
            fprintf(out, "[%s]%s%s=%s%s", section, eol, key, value, eol);
        }
    }
    ok = fclose(out) == 0;
    free(path);
    free(text);
    return ok;
}

#define MOVEFILE_REPLACE_EXISTING 0x1
#define MOVEFILE_DELAY_UNTIL_REBOOT 0x4

EXPORT unsigned MoveFileEx(const char *existing, const char *newName, unsigned flags)
{
    char *from = unix_path(existing), *to = newName ? unix_path(newName) : NULL;
    struct stat st;
    int ok;
    if (flags & MOVEFILE_DELAY_UNTIL_REBOOT) {
        /* Windows does this at the next restart; there is none here, so it is only recorded. */
        stub_log("MoveFileEx at reboot: %s -> %s", existing, newName ? newName : "(delete)");
        ok = 1;
    } else if (!to) {
        ok = remove(from) == 0;
    } else if (!(flags & MOVEFILE_REPLACE_EXISTING) && stat(to, &st) == 0) {
        errno = EEXIST;
        ok = 0;
    } else {
        ok = rename(from, to) == 0;
    }
    free(from);
    free(to);
    return ok;
}

/* ---- user32 ---- */

EXPORT unsigned RegisterWindowMessage(const char *message)
{
    static char *names[256];
    static unsigned count;
    unsigned i;
    if (!message || !*message)
        return 0;
    for (i = 0; i < count; i++)
        if (strcasecmp(names[i], message) == 0)
            return 0xC000 + i;
    if (count == 256)
        return 0;
    names[count] = strdup(message);
    return 0xC000 + count++;
}

/* ---- shell32 ---- */

#define CSIDL_COMMON_PROGRAMS 0x17
#define E_FAIL ((int)0x80004005)

/* The all-users Start Menu programs folder lives under the working folder, as Mono makes the fixed folders. */
EXPORT int SHGetFolderPath(void *hwnd, int folder, void *token, unsigned flags, char *path)
{
    char cwd[4096];
    path[0] = 0;
    if (folder != CSIDL_COMMON_PROGRAMS || !getcwd(cwd, sizeof cwd) || strlen(cwd) + 20 >= 256)
        return E_FAIL;
    sprintf(path, "%s/Start Menu/Programs", cwd);
    return 0;
}

/* ---- msi ---- */

#define INSTALLSTATE_UNKNOWN (-1)
#define ERROR_INVALID_HANDLE 6
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619

/* A stand-in package (.msi) is a text file whose first line is its ProductCode. An installed product is a file named
   by its code in the folder msi-products beside the stand-in log; the installer stand-ins of stubs/bin (a setup.exe
   beside its .msi, msiexec /i, msiexec /x) add and remove these files. */
#define INSTALLSTATE_DEFAULT 5
#define ERROR_MORE_DATA 234
static char package_code[64];

static char *product_file(const char *productCode)
{
    const char *log = getenv("CALVELOR_STUBS_LOG");
    char *name = malloc(4200), *slash;
    if (log && *log)
        snprintf(name, 4200, "%s", log);
    else
        snprintf(name, 4200, "%s/calvelor-stubs.log", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
    slash = strrchr(name, '/');
    snprintf(slash ? slash + 1 : name, 4200 - (slash ? slash + 1 - name : 0), "msi-products/%s", productCode);
    return name;
}

EXPORT int MsiQueryProductState(const char *productCode)
{
    struct stat st;
    char *name = product_file(productCode);
    int installed = *productCode && stat(name, &st) == 0;
    free(name);
    return installed ? INSTALLSTATE_DEFAULT : INSTALLSTATE_UNKNOWN;
}
EXPORT int MsiSetInternalUI(int uiLevel, void *window) { return 1; /* the previous level: INSTALLUILEVEL_NOCHANGE */ }
EXPORT int MsiConfigureProduct(const char *productCode, int level, int state) { return ERROR_UNKNOWN_PRODUCT; }
EXPORT int MsiOpenPackage(const char *packagePath, int *product)
{
    char *path = unix_path(packagePath);
    FILE *f = fopen(path, "r");
    free(path);
    *product = 0;
    if (!f)
        return ERROR_INSTALL_PACKAGE_OPEN_FAILED;
    if (!fgets(package_code, sizeof package_code, f))
        package_code[0] = 0;
    package_code[strcspn(package_code, "\r\n")] = 0;
    fclose(f);
    *product = 1;
    return 0;
}
EXPORT int MsiGetProductProperty(int product, const char *property, char *value, int *size)
{
    if (product != 1)
        return ERROR_INVALID_HANDLE;
    const char *text = strcmp(property, "ProductCode") == 0 ? package_code : "";
    int n = (int)strlen(text);
    if (n + 1 > *size) {
        *size = n;
        return ERROR_MORE_DATA;
    }
    memcpy(value, text, n + 1);
    *size = n;
    return 0;
}
EXPORT int MsiCloseHandle(int handle) { return 0; }

/* ---- mscms: the colour directory is system32/spool/drivers/color under the working folder ---- */

EXPORT int GetColorDirectory(const char *machine, char *buffer, unsigned *size)
{
    char dir[4096];
    unsigned need;
    if (!getcwd(dir, sizeof dir - 40))
        return 0;
    strcat(dir, "/system32/spool/drivers/color");
    need = copy_out(dir, buffer, *size);
    if (need > strlen(dir)) {
        *size = need;
        return 0;
    }
    return 1;
}

/* Installing a profile copies it into the colour directory, as Windows does. */
EXPORT int InstallColorProfile(const char *machine, const char *profile)
{
    char dir[4096], *from = unix_path(profile), *c;
    unsigned size = sizeof dir - 256;
    FILE *in = fopen(from, "rb"), *out = NULL;
    size_t n;
    int ok = 0;
    if (in && GetColorDirectory(NULL, dir, &size)) {
        for (c = dir + 1; *c; c++)
            if (*c == '/') {
                *c = 0;
                mkdir(dir, 0755);
                *c = '/';
            }
        mkdir(dir, 0755);
        strcat(strcat(dir, "/"), strrchr(from, '/') ? strrchr(from, '/') + 1 : from);
        if ((out = fopen(dir, "wb"))) {
            while ((n = fread(dir, 1, sizeof dir, in)) > 0)
                fwrite(dir, 1, n, out);
            ok = fclose(out) == 0;
        }
    }
    if (in)
        fclose(in);
    free(from);
    return ok;
}

EXPORT int UninstallColorProfile(const char *machine, const char *profile, int deleteFile)
{
    char *path = unix_path(profile);
    int ok = !deleteFile || remove(path) == 0;
    free(path);
    return ok;
}

/* ---- lmgr.dll: FlexNet licence client ---- */

#define LM_NOFEATURE (-5)

/* Always refuses: no licence can be checked out here. */
EXPORT int lt_checkout(int flags, const char *feature, const char *version, const char *licenseFile)
{
    return LM_NOFEATURE;
}

/* ---- CmsCrypt.dll: the stand-in's own reversible encoding (XOR 0x5A, as hex), not the vendor's ---- */

EXPORT char *getEncryptedString(const char *clearText)
{
    size_t i, n;
    char *out;
    if (!clearText)
        return NULL;
    n = strlen(clearText);
    out = malloc(2 * n + 1);
    for (i = 0; i < n; i++)
        sprintf(out + 2 * i, "%02X", (unsigned char)clearText[i] ^ 0x5A);
    out[2 * n] = 0;
    return out;
}

EXPORT char *getDecryptedString(const char *cipherText)
{
    size_t i, n;
    unsigned byte;
    char *out;
    if (!cipherText)
        return NULL;
    n = strlen(cipherText) / 2;
    out = malloc(n + 1);
    for (i = 0; i < n && sscanf(cipherText + 2 * i, "%2x", &byte) == 1; i++)
        out[i] = (char)(byte ^ 0x5A);
    out[i] = 0;
    return out;
}
