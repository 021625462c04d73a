/*
 * Stand-in for the two Windows ini-file calls ConfigManager makes (not Windows' kernel32):
 * WritePrivateProfileString and GetPrivateProfileString on a plain "[section]" / "key=value" file.
 * Built by the build to libkernel32.so beside the player and the tests, where DllImport finds it.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define LINE 1024

static void trim(char *s)
{
    size_t n = strlen(s);
    while (n > 0 && (s[n - 1] == '\n' || s[n - 1] == '\r' || s[n - 1] == ' ')) s[--n] = '\0';
}

/* Is the line "[section]"? */
static int is_section(const char *line, const char *section)
{
    size_t n = strlen(section);
    return line[0] == '[' && strncmp(line + 1, section, n) == 0 && line[n + 1] == ']';
}

/* Is the line "key=..."? Then returns where its value starts. */
static const char *value_of(const char *line, const char *key)
{
    size_t n = strlen(key);
    return strncmp(line, key, n) == 0 && line[n] == '=' ? line + n + 1 : NULL;
}

long WritePrivateProfileString(const char *section, const char *key, const char *value, const char *path)
{
    char **lines = NULL, buffer[LINE];
    size_t count = 0;
    FILE *file = fopen(path, "r");
    if (file) {
        while (fgets(buffer, LINE, file)) {
            trim(buffer);
            lines = realloc(lines, (count + 1) * sizeof *lines);
            lines[count++] = strdup(buffer);
        }
        fclose(file);
    }
    file = fopen(path, "w");
    if (!file) return 0;
    int in_section = 0, written = 0;
    for (size_t i = 0; i < count; i++) {
        if (lines[i][0] == '[') {
            if (in_section && !written) { fprintf(file, "%s=%s\n", key, value); written = 1; }
            in_section = is_section(lines[i], section);
        } else if (in_section && !written && value_of(lines[i], key)) {
            fprintf(file, "%s=%s\n", key, value);
            written = 1;
            free(lines[i]);
            continue;
        }
        fprintf(file, "%s\n", lines[i]);
        free(lines[i]);
    }
    if (!written) {
        if (!in_section) fprintf(file, "[%s]\n", section);
        fprintf(file, "%s=%s\n", key, value);
    }
    free(lines);
    fclose(file);
    return 1;
}

int GetPrivateProfileString(const char *section, const char *key, const char *fallback, char *result, int size, const char *path)
{
    char buffer[LINE];
    const char *found = fallback;
    FILE *file = fopen(path, "r");
    int in_section = 0;
    while (file && fgets(buffer, LINE, file)) {
        trim(buffer);
        if (buffer[0] == '[') in_section = is_section(buffer, section);
        else if (in_section && value_of(buffer, key)) { found = value_of(buffer, key); break; }
    }
    snprintf(result, size, "%s", found);
    if (file) fclose(file);
    return (int)strlen(result);
}
