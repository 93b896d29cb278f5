/* Stand-in for ExternalTools\EvkMonitor\tl_usb2.11.dll (Telink EVK USB library), built as a shared library
 * by the test build. EVK number N is attached when "EVK<N>.evk" exists in the working directory; that file
 * holds the firmware the EVK was loaded with (EvkMonitor.exe stand-in). tl_start burns it into the
 * target's flash "EVK<N>.flash"; tl_read_buffer reports the result in byte 250 (1 = pass). */
#include <stdio.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>

static int results[256];

uint32_t tl_get_evk_handle(int32_t id)
{
    char path[64];
    snprintf(path, sizeof path, "EVK%d.evk", id);
    return id >= 0 && id < 255 && access(path, R_OK) == 0 ? (uint32_t)id + 1 : 0;
}

uint8_t tl_start(uint32_t handle)
{
    char src[64], dst[64];
    uint8_t buf[4096];
    size_t n, total = 0;
    if (handle == 0 || handle > 255) return 1;
    snprintf(src, sizeof src, "EVK%u.evk", handle - 1);
    snprintf(dst, sizeof dst, "EVK%u.flash", handle - 1);
    FILE *in = fopen(src, "rb"), *out = fopen(dst, "wb");
    if (!in || !out) { if (in) fclose(in); if (out) fclose(out); return 1; }
    while ((n = fread(buf, 1, sizeof buf, in)) > 0) total += fwrite(buf, 1, n, out);
    fclose(in);
    fclose(out);
    results[handle] = total > 0 ? 1 : 2;
    return 0;
}

int tl_read_buffer(uint32_t handle, uint8_t *ptr, uint8_t *busy, uint8_t *evk_id)
{
    if (handle == 0 || handle > 255 || results[handle] == 0) return -1;
    memset(ptr, 0, 256);
    ptr[250] = (uint8_t)results[handle];
    *busy = 0;
    *evk_id = (uint8_t)(handle - 1);
    return 0;
}
