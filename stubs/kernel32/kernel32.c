/* Stand-in for the two Windows kernel32 ini functions that the print viewer's IniFile imports
   (DllImport "kernel32", CharSet.Unicode), for Mono on Linux, which loads libkernel32.so from beside
   the program. Strings come and go as UTF-16; the ini file is read and written as UTF-8 text.
   Sections and keys match without regard to case, as on Windows; a backslash in the path is a '/'. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>
#include <stdint.h>

static char *u8(const uint16_t *s)
{
    if (!s) return NULL;
    size_t n = 0; while (s[n]) n++;
    char *r = malloc(n * 3 + 1), *p = r;
    for (size_t i = 0; i < n; i++) {
        unsigned c = s[i];
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return r;
}

static char *percorso(const uint16_t *file)
{
    char *p = u8(file);
    for (char *c = p; *c; c++) if (*c == '\\') *c = '/';
    return p;
}

static char *trim(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *e = s + strlen(s);
    while (e > s && isspace((unsigned char)e[-1])) *--e = 0;
    return s;
}

/* 1 when line (trimmed) is "[section]" */
static int e_sezione(char *riga, const char *sez)
{
    char *t = trim(riga);
    size_t n = strlen(t);
    if (n < 2 || t[0] != '[' || t[n - 1] != ']') return -1;
    return strlen(sez) == n - 2 && strncasecmp(t + 1, sez, n - 2) == 0;
}

int GetPrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *def,
                            uint16_t *ret, int size, const uint16_t *file)
{
    char *sez = u8(section), *chiave = u8(key), *path = percorso(file), riga[4096];
    char *valore = NULL;
    FILE *f = fopen(path, "r");
    int dentro = 0;
    while (f && sez && chiave && !valore && fgets(riga, sizeof riga, f)) {
        char copia[4096]; strcpy(copia, riga);
        int s = e_sezione(copia, sez);
        if (s >= 0) { dentro = s; continue; }
        char *uguale = strchr(riga, '=');
        if (!dentro || !uguale) continue;
        *uguale = 0;
        if (strcasecmp(trim(riga), chiave) == 0) valore = strdup(trim(uguale + 1));
    }
    if (f) fclose(f);
    int n = 0;
    if (valore) {
        /* UTF-8 to UTF-16 */
        for (unsigned char *p = (unsigned char *)valore; *p && n < size - 1; n++) {
            unsigned c = *p++;
            if (c >= 0xE0 && p[0] && p[1]) { c = (c & 0x0F) << 12 | (p[0] & 0x3F) << 6 | (p[1] & 0x3F); p += 2; }
            else if (c >= 0xC0 && p[0]) { c = (c & 0x1F) << 6 | (p[0] & 0x3F); p++; }
            ret[n] = c;
        }
    } else if (def) {
        while (def[n] && n < size - 1) { ret[n] = def[n]; n++; }
    }
    if (size > 0) ret[n] = 0;
    free(sez); free(chiave); free(path); free(valore);
    return n;
}

/* Sets key=value in [section] (adding either when missing); a NULL value removes the key,
   a NULL key removes the whole section. */
long WritePrivateProfileString(const uint16_t *section, const uint16_t *key, const uint16_t *value,
                               const uint16_t *file)
{
    char *sez = u8(section), *chiave = u8(key), *val = u8(value), *path = percorso(file), riga[4096];
    if (!sez) { free(chiave); free(val); free(path); return 0; }
    FILE *f = fopen(path, "r");
    size_t cap = 4096, len = 0;
    char *out = malloc(cap);
    int dentro = 0, scritto = 0, vista = 0;
#define AGGIUNGI(s) do { size_t l_ = strlen(s); while (len + l_ + 2 > cap) out = realloc(out, cap *= 2); \
        memcpy(out + len, s, l_); len += l_; } while (0)
    while (f && fgets(riga, sizeof riga, f)) {
        char copia[4096]; strcpy(copia, riga);
        int s = e_sezione(copia, sez);
        if (s >= 0) {
            if (dentro && !scritto && chiave && val) { AGGIUNGI(chiave); AGGIUNGI("="); AGGIUNGI(val); AGGIUNGI("\n"); scritto = 1; }
            dentro = s; vista |= s;
            if (!(dentro && !chiave)) AGGIUNGI(riga);
            continue;
        }
        if (dentro && !chiave) continue;
        char *uguale = strchr(copia, '=');
        if (dentro && uguale) {
            *uguale = 0;
            if (strcasecmp(trim(copia), chiave) == 0) {
                if (val && !scritto) { AGGIUNGI(chiave); AGGIUNGI("="); AGGIUNGI(val); AGGIUNGI("\n"); }
                scritto = 1;
                continue;
            }
        }
        AGGIUNGI(riga);
    }
    if (f) fclose(f);
    if (!scritto && chiave && val) {
        if (len && out[len - 1] != '\n') AGGIUNGI("\n");
        if (!dentro) { AGGIUNGI("["); AGGIUNGI(sez); AGGIUNGI("]\n"); }
        AGGIUNGI(chiave); AGGIUNGI("="); AGGIUNGI(val); AGGIUNGI("\n");
    }
    long ok = 0;
    FILE *w = fopen(path, "w");
    if (w) { ok = fwrite(out, 1, len, w) == len; fclose(w); }
    free(out); free(sez); free(chiave); free(val); free(path);
    return ok;
}
