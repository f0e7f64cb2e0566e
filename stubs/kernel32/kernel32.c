/* Stand-in for the Windows kernel32 library: GetPrivateProfileString only, which reads a value of
 * an INI file ([section] lines, then key=value lines; names compared without case; UTF-8 or, with its
 * byte order mark, UTF-16LE; a value in matching quotes is given without them). Mono passes
 * the strings as UTF-16 (CharSet.Unicode); the file name's backslashes are taken as slashes.
 * Built by gcc into libkernel32.so beside the programs (see build.sh). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

typedef uint16_t wchar16;

/* UTF-16 to UTF-8, at most size-1 bytes. */
static void narrow(const wchar16 *in, char *out, size_t size)
{
    size_t n = 0;
    for (; in && *in && n + 4 < size; in++) {
        unsigned c = *in;
        if (c < 0x80) out[n++] = (char)c;
        else if (c < 0x800) { out[n++] = (char)(0xC0 | c >> 6); out[n++] = (char)(0x80 | (c & 0x3F)); }
        else { out[n++] = (char)(0xE0 | c >> 12); out[n++] = (char)(0x80 | (c >> 6 & 0x3F)); out[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    out[n] = 0;
}

/* UTF-8 to UTF-16 into a buffer of size characters; returns the characters written, less the NUL. */
static int widen(const char *in, wchar16 *out, int size)
{
    int n = 0;
    const unsigned char *s = (const unsigned char *)in;
    if (size <= 0) return 0;
    while (*s && n < size - 1) {
        unsigned c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) { c = (c & 0x0F) << 12 | (s[0] & 0x3F) << 6 | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = (c & 0x1F) << 6 | (s[0] & 0x3F); s += 1; }
        out[n++] = (wchar16)c;
    }
    out[n] = 0;
    return n;
}

static char *trim(char *s)
{
    char *end;
    while (isspace((unsigned char)*s)) s++;
    end = s + strlen(s);
    while (end > s && isspace((unsigned char)end[-1])) *--end = 0;
    return s;
}

/* The whole file as UTF-8 text: a file that starts with the UTF-16LE byte order mark (as the
 * programs' own win.ini is written) is converted, any other is taken as it is. NULL when unreadable. */
static char *readText(const char *path)
{
    FILE *file = fopen(path, "rb");
    char *text = NULL;
    long length;
    if (!file) return NULL;
    if (fseek(file, 0, SEEK_END) == 0 && (length = ftell(file)) >= 0 && fseek(file, 0, SEEK_SET) == 0
        && (text = malloc((size_t)length * 2 + 2)) != NULL) {
        size_t got = fread(text, 1, (size_t)length, file);
        text[got] = text[got + 1] = 0;
        if (got >= 2 && (unsigned char)text[0] == 0xFF && (unsigned char)text[1] == 0xFE) {
            size_t i, n = (got - 2) / 2;
            wchar16 *wide = malloc((n + 1) * sizeof(wchar16));
            for (i = 0; wide && i < n; i++)
                wide[i] = (wchar16)((unsigned char)text[2 + 2 * i] | (unsigned char)text[3 + 2 * i] << 8);
            if (wide) { wide[n] = 0; narrow(wide, text, (size_t)length * 2 + 2); }
            free(wide);
        }
    }
    fclose(file);
    return text;
}

int GetPrivateProfileString(const wchar16 *section, const wchar16 *key, const wchar16 *def,
                            wchar16 *value, int size, const wchar16 *fileName)
{
    char wantSection[1024], wantKey[1024], path[4096], found[4096];
    int inSection = 0, hit = 0;
    char *text, *line, *next, *p;

    narrow(section, wantSection, sizeof wantSection);
    narrow(key, wantKey, sizeof wantKey);
    narrow(fileName, path, sizeof path);
    for (p = path; *p; p++) if (*p == '\\') *p = '/';

    text = readText(path);
    for (line = text; line && !hit; line = next) {
        next = strchr(line, '\n');
        if (next) *next++ = 0;
        line = trim(line);
        if (*line == '[') {
            char *close = strchr(line, ']');
            if (close) *close = 0;
            inSection = strcasecmp(trim(line + 1), wantSection) == 0;
        } else if (inSection && (p = strchr(line, '=')) != NULL) {
            *p = 0;
            if (strcasecmp(trim(line), wantKey) == 0) {
                char *v = trim(p + 1);
                size_t n = strlen(v);
                /* A value in matching single or double quotes is given without them. */
                if (n >= 2 && (v[0] == '"' || v[0] == '\'') && v[n - 1] == v[0]) { v[n - 1] = 0; v++; }
                snprintf(found, sizeof found, "%s", v);
                hit = 1;
            }
        }
    }
    free(text);
    if (hit) return widen(found, value, size);
    narrow(def, found, sizeof found);
    return widen(found, value, size);
}
