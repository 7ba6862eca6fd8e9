/* Stand-in for Windows' Shell32.dll, built as libShell32.so beside OfficeAddin.dll: only
   ShellExecute, which OnPremiseAppModule calls to launch the HowNow client. It starts the named
   program (quotes around its path allowed) with the parameters split as a Windows command line is
   split, and returns a value over 32 when the program started, else 2 (file not found), as Windows
   does. The operation, directory and show command are not used here. */
#include <spawn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

extern char **environ;

/* White space separates arguments and double quotes group them; backslashes are literal except
   before a double quote: 2n of them and a quote give n backslashes and the quote groups, 2n+1 give n
   backslashes and a literal quote. Inside quotes, two double quotes give one. */
static int split(const char *line, char **argv, int max, char *out)
{
    int argc = 0;
    while (argc < max)
    {
        while (*line == ' ' || *line == '\t')
            line++;
        if (!*line)
            break;
        argv[argc++] = out;
        int quoted = 0;
        while (*line && (quoted || (*line != ' ' && *line != '\t')))
        {
            if (*line == '\\')
            {
                int slashes = 0;
                while (*line == '\\')
                {
                    slashes++;
                    line++;
                }
                for (int i = 0; i < (*line == '"' ? slashes / 2 : slashes); i++)
                    *out++ = '\\';
                if (*line == '"' && slashes % 2)
                    *out++ = *line++;
            }
            else if (*line == '"')
            {
                if (quoted && line[1] == '"')
                    *out++ = *line++;
                else
                    quoted = !quoted;
                line++;
            }
            else
                *out++ = *line++;
        }
        *out++ = 0;
    }
    return argc;
}

void *ShellExecute(void *hwnd, const char *operation, const char *file, const char *parameters, const char *directory, int show)
{
    if (!file)
        return (void *)2;
    parameters = parameters ? parameters : "";
    char *program = malloc(strlen(file) + 1);
    char *arguments = malloc(strlen(parameters) + 1);
    char *argv[66];
    char *to = program;
    for (const char *from = file; *from; from++)
        if (*from != '"')
            *to++ = *from;
    *to = 0;
    argv[0] = program;
    argv[1 + split(parameters, argv + 1, 64, arguments)] = NULL;
    pid_t pid;
    int failed = posix_spawn(&pid, program, NULL, NULL, argv, environ);
    free(program);
    free(arguments);
    return (void *)(intptr_t)(failed ? 2 : 42);
}
