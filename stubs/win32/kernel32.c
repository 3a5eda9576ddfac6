/*
 * Stand-in for the Windows DLL kernel32.dll on machines without Windows: Mono loads this
 * libkernel32.so for [DllImport("kernel32")]. It holds only the entry points the programs call:
 * - GetPrivateProfileStringW, read by IniFile for the unattended admin install: the INI file is
 *   read afresh on every call, as Windows does. Section and key names match without regard to
 *   case (ASCII letters), spaces around names and values are dropped, a value in matching quotes
 *   loses them, the first matching section and key win. A missing file, section or key gives
 *   the default (without its trailing spaces). The result is cut to nSize - 1 characters; the return value is the number of
 *   characters copied. Strings are UTF-16 (CharSet.Unicode), the file is read as UTF-8 (the
 *   "ANSI" code page here). A path is taken as given (Windows would look for a bare file name in
 *   its Windows folder, which does not exist here).
 * - GetModuleHandleW, for the keyboard hook: NULL is the program itself, a name a library
 *   already loaded (lib<name>.so, without ".dll").
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t WCHAR;

/* UTF-16 to a new UTF-8 string (NULL stays NULL). */
static char *to_utf8(const WCHAR *s)
{
    if (s == NULL)
        return NULL;
    size_t n = 0;
    while (s[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = c;
        } else if (c < 0x800) {
            *o++ = 0xC0 | c >> 6;
            *o++ = 0x80 | (c & 0x3F);
        } else if (c < 0x10000) {
            *o++ = 0xE0 | c >> 12;
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        } else {
            *o++ = 0xF0 | c >> 18;
            *o++ = 0x80 | (c >> 12 & 0x3F);
            *o++ = 0x80 | (c >> 6 & 0x3F);
            *o++ = 0x80 | (c & 0x3F);
        }
    }
    *o = 0;
    return out;
}

/* UTF-8 into a UTF-16 buffer of size characters; returns the characters copied (without NUL). */
static uint32_t copy_utf16(const char *s, WCHAR *buf, uint32_t size)
{
    const unsigned char *p = (const unsigned char *)s;
    uint32_t n = 0;
    if (size == 0)
        return 0;
    while (*p) {
        uint32_t c = *p++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (more)
            c &= 0x3F >> more;
        for (; more && (*p & 0xC0) == 0x80; more--)
            c = c << 6 | (*p++ & 0x3F);
        int units = c >= 0x10000 ? 2 : 1;
        if (n + units > size - 1)
            break;
        if (units == 2) {
            buf[n++] = 0xD800 + ((c - 0x10000) >> 10);
            buf[n++] = 0xDC00 + ((c - 0x10000) & 0x3FF);
        } else {
            buf[n++] = c;
        }
    }
    buf[n] = 0;
    return n;
}

/* Drops spaces at both ends, in place. */
static char *trim(char *s)
{
    while (isspace((unsigned char)*s))
        s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1]))
        *--e = 0;
    return s;
}

/* Finds the value of key in section; returns a new string or NULL. */
static char *find_value(const char *path, const char *section, const char *key)
{
    FILE *f = fopen(path, "r");
    if (f == NULL)
        return NULL;
    char line[4096], *value = NULL;
    int in_section = 0, first = 1;
    while (value == NULL && fgets(line, sizeof line, f)) {
        char *l = line;
        if (first && strncmp(l, "\xEF\xBB\xBF", 3) == 0)
            l += 3;
        first = 0;
        l = trim(l);
        if (*l == '[') {
            if (in_section)
                break;
            char *end = strchr(l, ']');
            if (end)
                *end = 0;
            in_section = strcasecmp(trim(l + 1), section) == 0;
        } else if (in_section) {
            char *eq = strchr(l, '=');
            if (eq == NULL)
                continue;
            *eq = 0;
            if (strcasecmp(trim(l), key) == 0)
                value = strdup(trim(eq + 1));
        }
    }
    fclose(f);
    return value;
}

int GetPrivateProfileStringW(const WCHAR *lpAppName, const WCHAR *lpKeyName, const WCHAR *lpDefault,
                             WCHAR *lpReturnedString, uint32_t nSize, const WCHAR *lpFileName)
{
    char *section = to_utf8(lpAppName), *key = to_utf8(lpKeyName), *path = to_utf8(lpFileName);
    char *value = find_value(path, section, key);
    size_t len;
    if (value == NULL) {
        /* the default loses its trailing spaces */
        value = lpDefault ? to_utf8(lpDefault) : strdup("");
        for (len = strlen(value); len > 0 && isspace((unsigned char)value[len - 1]); len--)
            value[len - 1] = 0;
    } else if ((len = strlen(value)) >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
        value[len - 1] = 0;
        memmove(value, value + 1, len - 1);
    }
    uint32_t n = copy_utf16(value, lpReturnedString, nSize);
    free(section);
    free(key);
    free(path);
    free(value);
    return n;
}

void *GetModuleHandleW(const WCHAR *lpModuleName)
{
    if (lpModuleName == NULL)
        return dlopen(NULL, RTLD_LAZY);
    char *name = to_utf8(lpModuleName), lib[512];
    size_t len = strlen(name);
    if (len > 4 && strcasecmp(name + len - 4, ".dll") == 0)
        name[len - 4] = 0;
    for (char *c = name; *c; c++)
        *c = tolower((unsigned char)*c);
    snprintf(lib, sizeof lib, "lib%s.so", name);
    free(name);
    return dlopen(lib, RTLD_LAZY | RTLD_NOLOAD);
}
