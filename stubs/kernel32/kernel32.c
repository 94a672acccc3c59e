/* Stand-in for Windows' kernel32 under Mono: only GetPrivateProfileString, which ReadIni imports
   to read the back end's INI file. Section and key match without case; a missing file, section or
   key gives the default; at most size-1 bytes are copied; the count copied is returned. */
#include <stdio.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *trim(char *s)
{
    char *e;
    while (isspace((unsigned char)*s)) s++;
    e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

static int copy(const char *src, char *dst, int size)
{
    int n = (int)strlen(src);
    if (size <= 0) return 0;
    if (n > size - 1) n = size - 1;
    memcpy(dst, src, n);
    dst[n] = 0;
    return n;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    char line[4096], *s, *eq;
    int in = 0;
    FILE *f = path ? fopen(path, "r") : NULL;
    if (f) {
        while (fgets(line, sizeof line, f)) {
            s = trim(line);
            if (*s == '[') {
                s = trim(s + 1);
                if ((eq = strchr(s, ']'))) *eq = 0;
                in = strcasecmp(trim(s), section) == 0;
            } else if (in && (eq = strchr(s, '='))) {
                *eq = 0;
                if (strcasecmp(trim(s), key) == 0) {
                    fclose(f);
                    return copy(trim(eq + 1), ret, size);
                }
            }
        }
        fclose(f);
    }
    return copy(def ? def : "", ret, size);
}
