/*
 * Stand-in for the Windows and vendor DLLs that NativeMethods (002) imports, so that the code runs under Mono on
 * Linux: kernel32, user32, shell32, advapi32, userenv, netapi32, msi, mscms, the FlexNet licence client (lmgr.dll) and
 * the Copyright Management password library (CmsCrypt.dll). It is not part of the product. InstallerSupport.OneDotNet.dll.config maps each
 * DLL name to this library with <dllmap>; the build compiles it with gcc (InstallerSupport.csproj).
 *
 * Strings arrive as UTF-8 (default marshalling); Windows paths are accepted, backslashes are separators.
 * The licence checkout always refuses; MSI knows what the stand-in installers set up. Moves delayed until a restart are
 * written to the stand-in log named by CALVELOR_STUBS_LOG (default $TMPDIR/calvelor-stubs.log), as stubs/bin does.
 * Accounts are the local users and groups of /etc/passwd and /etc/group, and those the net stand-in of stubs/bin
 * recorded in the folder accounts beside the log (users/<name> holds the password, groups/<name> the members).
 * LogonUser checks a recorded user's password; for a user of /etc/passwd it cannot (that needs PAM) and logs on any.
 * The password policy is a minimum length only.
 * The Win32 "last error" of a SetLastError import is errno: Mono reads errno after the call, so set it last.
 * To add a function: export it under its DllImport name (EXPORT, C types matching the marshalling; CharSet.Unicode
 * strings come as UTF-16 and the W name is looked up first) in the section of its DLL, and map a new DLL in the
 * .dll.config.
 */
#include <ctype.h>
#include <errno.h>
#include <grp.h>
#include <pwd.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_LOGON_FAILURE 1326
#define ERROR_NONE_MAPPED 1332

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

/* Logon tokens: a handle is 4 * (slot + 1); a slot notes whether the token is open and whether the profile of its
   user is loaded (LoadUserProfile hands out the token's own handle as the profile handle). */
static struct { char open, profile; } tokens[64];

static void *new_token(void)
{
    unsigned i;
    for (i = 0; i < sizeof tokens / sizeof *tokens; i++)
        if (!__sync_lock_test_and_set(&tokens[i].open, 1)) {
            tokens[i].profile = 0;
            return (void *)(uintptr_t)(4 * (i + 1));
        }
    return NULL;
}

/* The slot of an open token, or -1. */
static int token_slot(void *handle)
{
    uintptr_t h = (uintptr_t)handle;
    if (!h || h % 4 || h / 4 > sizeof tokens / sizeof *tokens || !tokens[h / 4 - 1].open)
        return -1;
    return (int)(h / 4 - 1);
}

/* The file folder/name beside the stand-in log (malloc'd), where the stand-ins of stubs/bin keep what they install. */
static char *beside_log(const char *folder, const char *name)
{
    const char *log = getenv("CALVELOR_STUBS_LOG");
    char *path = malloc(4200), *slash;
    if (log && *log)
        snprintf(path, 4200, "%s", log);
    else
        snprintf(path, 4200, "%s/calvelor-stubs.log", getenv("TMPDIR") ? getenv("TMPDIR") : "/tmp");
    slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, 4200 - (slash ? slash + 1 - path : 0), "%s/%s", folder, name);
    return path;
}

/* Is there a file folder/name beside the stand-in log? */
static int kept_beside_log(const char *folder, const char *name)
{
    struct stat st;
    char *path = beside_log(folder, name);
    int kept = stat(path, &st) == 0 && S_ISREG(st.st_mode);
    free(path);
    return kept;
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

EXPORT int CloseHandle(void *handle)
{
    int slot = token_slot(handle); /* the only handles handed out here are logon tokens */
    if (slot < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    tokens[slot].profile = 0;
    __sync_lock_release(&tokens[slot].open);
    return 1;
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

/* ---- advapi32: local accounts ---- */

/* Logs on an existing local user of this computer (domain "." or the host name): a user the net stand-in recorded
   with its password, a user of /etc/passwd with any. */
EXPORT int LogonUser(const char *user, const char *domain, const char *password, int logonType, int provider,
                     void **token)
{
    char host[256], *path = beside_log("accounts/users", user ? user : "");
    char *kept = kept_beside_log("accounts/users", user ? user : "") ? read_file(path) : NULL;
    int local = !domain || strcmp(domain, ".") == 0 ||
                (gethostname(host, sizeof host) == 0 && strcasecmp(domain, host) == 0);
    int known = kept ? strcmp(kept, password ? password : "") == 0 : user && getpwnam(user);
    free(path);
    free(kept);
    *token = NULL;
    if (!local || !known) {
        errno = ERROR_LOGON_FAILURE;
        return 0;
    }
    if (!(*token = new_token())) {
        errno = ERROR_NOT_ENOUGH_MEMORY;
        return 0;
    }
    return 1;
}

#define SidTypeUser 1
#define SidTypeAlias 4 /* a local group */
#define SID_SIZE 28    /* revision, count, authority, 5 sub-authorities */

/* The SID of a local account is S-1-5-21-0-0-0-<RID>, the machine domain being S-1-5-21-0-0-0. RIDs follow Samba's
   algorithmic mapping: 1000 + 2 * uid for a user, 1001 + 2 * gid for a group, so that they never meet and stay clear
   of Windows' well-known RIDs (below 1000). An account the net stand-in recorded has a hash of its name (FNV-1a) from
   2^31 up, even for a user, odd for a group. The referenced domain is the host name. */
EXPORT int LookupAccountName(const char *system, const char *account, unsigned char *sid, int *sidSize, char *domain,
                             int *domainSize, int *use)
{
    static const unsigned sub[5] = { 21, 0, 0, 0, 0 };
    char host[256];
    struct passwd *pw = account ? getpwnam(account) : NULL;
    struct group *gr = account && !pw ? getgrnam(account) : NULL;
    int user = account && !pw && !gr && kept_beside_log("accounts/users", account);
    int group = account && !pw && !gr && !user && kept_beside_log("accounts/groups", account);
    unsigned rid, i, need, hash = 2166136261u;
    const char *c;
    if ((!pw && !gr && !user && !group) || gethostname(host, sizeof host) != 0) {
        errno = ERROR_NONE_MAPPED;
        return 0;
    }
    for (c = account; *c; c++)
        hash = (hash ^ (unsigned char)*c) * 16777619u;
    rid = pw ? 1000 + 2 * (unsigned)pw->pw_uid : gr ? 1001 + 2 * (unsigned)gr->gr_gid : 0x80000000u | (hash & ~1u) | group;
    need = strlen(host) + 1;
    if (*sidSize < SID_SIZE || *domainSize < (int)need || !sid || !domain) {
        *sidSize = SID_SIZE;
        *domainSize = need;
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memset(sid, 0, SID_SIZE);
    sid[0] = 1;  /* revision */
    sid[1] = 5;  /* sub-authorities */
    sid[7] = 5;  /* SECURITY_NT_AUTHORITY, big-endian */
    for (i = 0; i < 5; i++) {
        unsigned v = i < 4 ? sub[i] : rid;
        sid[8 + 4 * i] = v & 0xFF; /* little-endian */
        sid[9 + 4 * i] = (v >> 8) & 0xFF;
        sid[10 + 4 * i] = (v >> 16) & 0xFF;
        sid[11 + 4 * i] = v >> 24;
    }
    *sidSize = SID_SIZE;
    *domainSize = copy_out(host, domain, *domainSize);
    *use = rid % 2 ? SidTypeAlias : SidTypeUser;
    return 1;
}

/* ---- userenv: a local user's profile is its home folder, there already; HKEY_USERS\<SID> is Mono's registry ---- */

struct profileinfo {
    int dwSize, dwFlags;
    const char *lpUserName, *lpProfilePath, *lpDefaultPath, *lpServerName, *lpPolicyPath;
    void *hProfile;
};

EXPORT int LoadUserProfile(void *token, struct profileinfo *profile)
{
    int slot = token_slot(token);
    if (slot < 0) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    tokens[slot].profile = 1;
    profile->hProfile = token;
    return 1;
}

EXPORT int UnloadUserProfile(void *token, void *profileHandle)
{
    int slot = token_slot(token);
    if (slot < 0 || profileHandle != token || !tokens[slot].profile) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    tokens[slot].profile = 0;
    return 1;
}

/* ---- netapi32: the local password policy (strings are UTF-16) ---- */

#define NetValidatePasswordReset 3
#define NERR_PasswordTooShort 2245
#define MIN_PASSWORD_LENGTH 6 /* pam_unix's default minlen */

struct filetime { unsigned low, high; };

struct persisted_fields {
    unsigned PresentFields;
    struct filetime PasswordLastSet, BadPasswordTime, LockoutTime;
    unsigned BadPasswordCount, PasswordHistoryLength;
    void *PasswordHistory;
};

struct reset_input {
    struct persisted_fields InputPersistedFields;
    const unsigned short *ClearPassword, *UserAccountName;
    struct { unsigned Length; void *Hash; } HashedPassword;
    unsigned char PasswordMustChangeAtNextLogon, ClearLockout;
};

struct validate_output {
    struct persisted_fields ChangedPersistedFields;
    unsigned ValidationStatus;
};

/* Only a password reset (an administrator setting a password) is known here: the password must have at least
   MIN_PASSWORD_LENGTH characters. The output is freed with NetValidatePasswordPolicyFree. */
EXPORT int NetValidatePasswordPolicy(const unsigned short *server, void *qualifier, int type, struct reset_input *in,
                                     struct validate_output **out)
{
    size_t n = 0;
    *out = NULL;
    if (type != NetValidatePasswordReset || !in)
        return ERROR_INVALID_PARAMETER;
    while (in->ClearPassword && in->ClearPassword[n])
        n++;
    if (!(*out = calloc(1, sizeof **out)))
        return ERROR_NOT_ENOUGH_MEMORY;
    (*out)->ValidationStatus = n < MIN_PASSWORD_LENGTH ? NERR_PasswordTooShort : 0;
    return 0;
}

EXPORT int NetValidatePasswordPolicyFree(void **out)
{
    free(*out);
    *out = NULL;
    return 0;
}

/* ---- msi ---- */

#define INSTALLSTATE_UNKNOWN (-1)
#define ERROR_UNKNOWN_PRODUCT 1605
#define ERROR_INSTALL_PACKAGE_OPEN_FAILED 1619

/* A stand-in package (.msi) is a text file whose first line is its ProductCode. An installed product is a file named
   by its code in the folder msi-products beside the stand-in log; the installer stand-ins of stubs/bin (a setup.exe
   beside its .msi, msiexec /i, msiexec /x) add and remove these files. */
#define INSTALLSTATE_DEFAULT 5
#define ERROR_MORE_DATA 234
static char package_code[64];

EXPORT int MsiQueryProductState(const char *productCode)
{
    return kept_beside_log("msi-products", productCode) ? INSTALLSTATE_DEFAULT : INSTALLSTATE_UNKNOWN;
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
