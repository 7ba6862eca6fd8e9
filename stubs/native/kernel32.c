/* Stand-in for Windows' kernel32.dll, built as libkernel32.so beside OfficeAddin.dll: only
   GetPrivateProfileString, which IniFile calls. It reads the named key of the named section of an
   ini file, matching section and key names without regard to case as Windows does, copies the value
   (or the default) into the caller's buffer within its size and returns the length copied. */
#include <ctype.h>
#include <stdio.h>
#include <string.h>
#include <strings.h>

static char *trim(char *text)
{
    while (isspace((unsigned char)*text))
        text++;
    char *end = text + strlen(text);
    while (end > text && isspace((unsigned char)end[-1]))
        *--end = 0;
    return text;
}

/* Drops the quotes around a value, as Windows does. */
static int copy(char *value, char *buffer, int size)
{
    int length = (int)strlen(value);
    if (length >= 2 && (value[0] == '"' || value[0] == '\'') && value[length - 1] == value[0])
    {
        value++;
        length -= 2;
    }
    if (size <= 0)
        return 0;
    if (length > size - 1)
        length = size - 1;
    memcpy(buffer, value, length);
    buffer[length] = 0;
    return length;
}

int GetPrivateProfileString(const char *section, const char *key, const char *defaultValue, char *buffer, int size, const char *path)
{
    char line[4096];
    char fallback[4096];
    int inSection = 0;
    FILE *file = fopen(path, "r");
    while (file && fgets(line, sizeof line, file))
    {
        char *text = trim(line);
        char *equals = strchr(text, '=');
        if (*text == '[')
        {
            char *end = strchr(text, ']');
            if (end)
                *end = 0;
            inSection = strcasecmp(trim(text + 1), section) == 0;
        }
        else if (inSection && equals)
        {
            *equals = 0;
            if (strcasecmp(trim(text), key) == 0)
            {
                fclose(file);
                return copy(trim(equals + 1), buffer, size);
            }
        }
    }
    if (file)
        fclose(file);
    snprintf(fallback, sizeof fallback, "%s", defaultValue ? defaultValue : "");
    return copy(trim(fallback), buffer, size);
}
