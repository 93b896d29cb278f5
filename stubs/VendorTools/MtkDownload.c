/* Stand-in for ExternalTools\MtkDownload\Calrebex.MtkDownload.dll (MT2625 download library), built as a shared
 * library by the test build. init(da, file) keeps the image to download; connect(process, com) opens the serial
 * port com (a pty link in the working directory) and the chip flash kept in "<com>.flash"; format clears that
 * flash, download writes the image at addr, both reporting their percent through the callback. 0 is success. */
#include <stdio.h>
#include <stdlib.h>
#include <stdint.h>
#include <unistd.h>

typedef int (*progress_cb)(uint8_t percent);
typedef struct { char da[1024], file[1024]; FILE *flash; } session_t;

#define CHUNK 1024

void *init(const char *da, const char *file)
{
    session_t *s = calloc(1, sizeof *s);
    snprintf(s->da, sizeof s->da, "%s", da);
    snprintf(s->file, sizeof s->file, "%s", file);
    return s;
}

int connect(session_t *s, const char *com)
{
    char path[1100];
    if (!s || access(com, F_OK) != 0) return 1;
    snprintf(path, sizeof path, "%s.flash", com);
    s->flash = fopen(path, "r+b");
    if (!s->flash) s->flash = fopen(path, "w+b");
    return s->flash ? 0 : 2;
}

int format(session_t *s, progress_cb progress)
{
    if (!s || !s->flash) return 1;
    if (ftruncate(fileno(s->flash), 0) != 0) return 3;
    if (progress) progress(100);
    return 0;
}

int download(session_t *s, int addr, progress_cb progress)
{
    uint8_t buf[CHUNK];
    size_t n;
    long done = 0, total;
    if (!s || !s->flash || addr < 0) return 1;
    FILE *image = fopen(s->file, "rb");
    if (!image) return 4;
    fseek(image, 0, SEEK_END);
    total = ftell(image);
    fseek(image, 0, SEEK_SET);
    fseek(s->flash, addr, SEEK_SET);
    while ((n = fread(buf, 1, sizeof buf, image)) > 0) {
        if (fwrite(buf, 1, n, s->flash) != n) { fclose(image); return 5; }
        done += n;
        if (progress) progress((uint8_t)(done * 100 / total));
    }
    fclose(image);
    if (fflush(s->flash) != 0) return 5;
    if (total == 0 && progress) progress(100);
    return 0;
}

int dispose(session_t *s)
{
    if (!s) return 1;
    if (s->flash) fclose(s->flash);
    free(s);
    return 0;
}
