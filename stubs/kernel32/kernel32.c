/*
 * Replacement for the two INI functions of Windows' kernel32 that Config calls
 * (GetPrivateProfileString, WritePrivateProfileString), for Mono off Windows, which has no
 * kernel32. Built as libkernel32.so beside the app; Windows uses its own kernel32.
 * Strings come as UTF-8 char*, the StringBuilder as a buffer of the given size.
 * A file is "[Section]" lines and "key=value" lines; names are matched without case.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

static char *read_all(const char *path, size_t *len)
{
    FILE *f = fopen(path, "rb");
    char *data;
    long size;
    *len = 0;
    if (!f) return NULL;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(size + 1);
    if (data && size > 0) *len = fread(data, 1, size, f);
    if (data) data[*len] = '\0';
    fclose(f);
    return data;
}

/* [begin, end) without the spaces around it */
static void trim(const char **begin, const char **end)
{
    while (*begin < *end && isspace((unsigned char)**begin)) (*begin)++;
    while (*end > *begin && isspace((unsigned char)(*end)[-1])) (*end)--;
}

static int same(const char *begin, const char *end, const char *name)
{
    size_t n = strlen(name);
    return (size_t)(end - begin) == n && strncasecmp(begin, name, n) == 0;
}

/* The line [begin, end) as a section header: 1 and its name, or 0. */
static int section_of(const char *begin, const char *end, const char **name, const char **name_end)
{
    trim(&begin, &end);
    if (end - begin < 2 || *begin != '[' || end[-1] != ']') return 0;
    *name = begin + 1;
    *name_end = end - 1;
    trim(name, name_end);
    return 1;
}

/* The line [begin, end) as "key=value": 1, its key and its value, or 0. */
static int entry_of(const char *begin, const char *end, const char **key, const char **key_end,
                    const char **value, const char **value_end)
{
    const char *eq = memchr(begin, '=', end - begin);
    if (!eq) return 0;
    *key = begin;
    *key_end = eq;
    *value = eq + 1;
    *value_end = end;
    trim(key, key_end);
    trim(value, value_end);
    return 1;
}

static const char *line_end(const char *p)
{
    while (*p && *p != '\n') p++;
    return p;
}

static const char *text_end(const char *begin, const char *end)
{
    return (end > begin && end[-1] == '\r') ? end - 1 : end;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def,
                            char *ret, int size, const char *path)
{
    size_t len, n;
    char *data = read_all(path, &len);
    const char *value = def ? def : "", *value_end = value + strlen(value);
    const char *p, *e, *name, *name_end, *k, *k_end, *v, *v_end;
    int inside = 0;

    if (data)
    {
        for (p = data; *p; p = *e ? e + 1 : e)
        {
            e = line_end(p);
            if (section_of(p, text_end(p, e), &name, &name_end))
                inside = same(name, name_end, section);
            else if (inside && entry_of(p, text_end(p, e), &k, &k_end, &v, &v_end) && same(k, k_end, key))
            {
                value = v;
                value_end = v_end;
                break;
            }
        }
    }

    if (size < 1)
    {
        free(data);
        return 0;
    }
    n = value_end - value;
    if (n > (size_t)size - 1) n = size - 1;
    memcpy(ret, value, n);
    ret[n] = '\0';
    free(data);
    return (int)n;
}

int64_t WritePrivateProfileString(const char *section, const char *key, const char *val, const char *path)
{
    size_t len;
    char *data = read_all(path, &len);
    const char *p, *e, *name, *name_end, *k, *k_end, *v, *v_end;
    const char *insert = NULL;   /* after the last line of the section */
    const char *replace = NULL, *replace_end = NULL;
    int inside = 0;
    FILE *f;

    if (!data)
    {
        data = calloc(1, 1);
        len = 0;
    }
    for (p = data; *p; p = *e ? e + 1 : e)
    {
        e = line_end(p);
        if (section_of(p, text_end(p, e), &name, &name_end))
        {
            inside = same(name, name_end, section);
            if (inside) insert = *e ? e + 1 : e;
        }
        else if (inside)
        {
            if (entry_of(p, text_end(p, e), &k, &k_end, &v, &v_end) && same(k, k_end, key))
            {
                replace = p;
                replace_end = text_end(p, e);
                break;
            }
            if (text_end(p, e) > p) insert = *e ? e + 1 : e;
        }
    }

    f = fopen(path, "wb");
    if (!f)
    {
        free(data);
        return 0;
    }
    if (replace)
    {
        fwrite(data, 1, replace - data, f);
        fprintf(f, "%s=%s", key, val ? val : "");
        fputs(replace_end, f);
    }
    else if (insert)
    {
        fwrite(data, 1, insert - data, f);
        if (insert > data && insert[-1] != '\n') fputs("\r\n", f);
        fprintf(f, "%s=%s\r\n", key, val ? val : "");
        fputs(insert, f);
    }
    else
    {
        fputs(data, f);
        if (len > 0 && data[len - 1] != '\n') fputs("\r\n", f);
        fprintf(f, "[%s]\r\n%s=%s\r\n", section, key, val ? val : "");
    }
    fclose(f);
    free(data);
    return 1;
}
