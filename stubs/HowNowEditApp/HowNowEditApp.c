/* Stand-in for the HowNow Edit App, which the add-in looks for as a running process named
   HowNowEditApp (Mono names a process after its executable, so this is a native program, built
   beside the host stand-in). It creates its install folder and its pick-up folder under the local
   application data folder (by default HowNow/EditApp and HowNow/Pickup, as the add-in's settings name
   them; other relative folders may be given as its two arguments), then reports each file that
   arrives in the pick-up folder, until it is stopped. */
#include <dirent.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

static void makeFolders(char *path)
{
    for (char *p = path + 1; *p; p++)
        if (*p == '/')
        {
            *p = 0;
            mkdir(path, 0755);
            *p = '/';
        }
    mkdir(path, 0755);
}

int main(int argc, char **argv)
{
    char data[PATH_MAX], install[PATH_MAX * 2], pickup[PATH_MAX * 2], file[PATH_MAX * 3];
    const char *xdg = getenv("XDG_DATA_HOME");
    snprintf(data, sizeof data, xdg && *xdg ? "%s" : "%s/.local/share", xdg && *xdg ? xdg : getenv("HOME"));
    snprintf(install, sizeof install, "%s/%s", data, argc > 1 ? argv[1] : "HowNow/EditApp");
    snprintf(pickup, sizeof pickup, "%s/%s", data, argc > 2 ? argv[2] : "HowNow/Pickup");
    makeFolders(install);
    makeFolders(pickup);
    printf("HowNow edit app: installed in %s, picking up files from %s\n", install, pickup);
    fflush(stdout);

    /* A file arrives when its entry is made: it is reported by the first scan that starts after that. */
    time_t previousScan = time(NULL);
    for (;;)
    {
        sleep(1);
        time_t scan = time(NULL);
        DIR *folder = opendir(pickup);
        struct dirent *entry;
        struct stat status;
        while (folder && (entry = readdir(folder)))
        {
            snprintf(file, sizeof file, "%s/%s", pickup, entry->d_name);
            if (stat(file, &status) == 0 && S_ISREG(status.st_mode) && status.st_ctime >= previousScan && status.st_ctime < scan)
                printf("HowNow edit app: received %s\n", entry->d_name);
        }
        if (folder)
            closedir(folder);
        fflush(stdout);
        previousScan = scan;
    }
}
