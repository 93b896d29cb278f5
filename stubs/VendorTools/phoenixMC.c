/* Stand-in for ExternalTools\PhoenixMC\phoenixMC.dll (XR809 serial burning library), built as a shared
 * library by the test build. Firmware parser: the image is a chain of 64-byte section headers (the
 * ImageBinHeader layout), each followed by its data; next_section_addr is the file offset of the next
 * header, 0xFFFFFFFF ends the chain. The OTA area follows the image, rounded up to 64 KB, 4 KB long.
 * Device: PMC_InitHandle(com) opens the serial port "COM<com>" (a pty link in the working directory)
 * and reads/erases/writes the chip flash kept in "COM<com>.flash". */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>

#pragma pack(push, 1)
typedef struct { uint32_t magic, version; uint16_t hchsum, dchsum; uint32_t dsize, load_addr, entry_point,
    img_len, img_attr, next_section_addr; uint8_t name[4], priv[24]; } header_t;
#pragma pack(pop)

#define MAX_BINS 32
#define FLASH_SIZE (4 * 1024 * 1024)
static char msg[256] = "";
static char fw_path[1024];
static header_t headers[MAX_BINS];
static header_t *header_ptrs[MAX_BINS];
static int bin_cnt, image_len;
static FILE *flash;

static int fail(const char *text) { snprintf(msg, sizeof msg, "%s", text); return -1; }

const char *PMC_GetVersion(void) { return "stand-in 1.0"; }
const char *PMC_GetMsg(void) { return msg; }
const char *PMC_GetMsgByHandle(int handle) { (void)handle; return msg; }

int PMC_FwParserInitHandle(void) { bin_cnt = 0; fw_path[0] = 0; return 1; }
void PMC_FwParserDeinitByHandle(int handle) { (void)handle; bin_cnt = 0; }
int PMC_FwParserSetFilePathByHandle(int handle, const char *path)
{
    (void)handle;
    if (access(path, R_OK) != 0) return fail("firmware not readable");
    snprintf(fw_path, sizeof fw_path, "%s", path);
    return 0;
}
const char *PMC_FwParserGetFilePathByHandle(int handle) { (void)handle; return fw_path; }
int PMC_FwParserFileParseByHandle(int handle)
{
    (void)handle;
    FILE *f = fopen(fw_path, "rb");
    if (!f) return fail("firmware not readable");
    uint32_t offset = 0;
    bin_cnt = 0;
    while (offset != 0xFFFFFFFFu && bin_cnt < MAX_BINS) {
        if (fseek(f, offset, SEEK_SET) != 0 || fread(&headers[bin_cnt], sizeof(header_t), 1, f) != 1) break;
        header_ptrs[bin_cnt] = &headers[bin_cnt];
        image_len = offset + sizeof(header_t) + headers[bin_cnt].dsize;
        offset = headers[bin_cnt++].next_section_addr;
    }
    fclose(f);
    return bin_cnt >= 2 && offset == 0xFFFFFFFFu ? 0 : fail("image sections broken");
}
int PMC_FwParserGetBinCntByHandle(int handle) { (void)handle; return bin_cnt; }
header_t **PMC_FwParserGetFileInfoByHandle(int handle) { (void)handle; return header_ptrs; }
int PMC_FwParserGetOtaAddrByHandle(int handle) { (void)handle; return bin_cnt ? (image_len + 0xFFFF) & ~0xFFFF : 0x7FFFFFFF; }
int PMC_FwParserGetOtaSizeByHandle(int handle) { (void)handle; return bin_cnt ? 0x1000 : 0x7FFFFFFF; }
int PMC_GerateOTABuf(uint8_t *data, uint32_t len, uint32_t ota_size)
{
    if (len < 8) return -1;
    memset(data, 0xFF, len);
    memcpy(data, "OTA0", 4);
    memcpy(data + 4, &ota_size, 4);
    return 0;
}

int PMC_InitHandle(uint32_t com, uint32_t baudrate)
{
    char port[64], path[80];
    (void)baudrate;
    snprintf(port, sizeof port, "COM%u", com);
    if (access(port, F_OK) != 0) { fail("open serial port failed"); return -1; }
    snprintf(path, sizeof path, "%s.flash", port);
    flash = fopen(path, "r+b");
    if (!flash) flash = fopen(path, "w+b");
    if (!flash) { fail("flash file not writable"); return -1; }
    return 1;
}
void PMC_DeinitByHandle(int handle) { (void)handle; if (flash) fclose(flash); flash = NULL; }
static int range_ok(uint32_t addr, uint32_t length) { return flash && addr + (uint64_t)length <= FLASH_SIZE; }
int PMC_EraseFlashByHandle(int handle, uint32_t addr, uint32_t length)
{
    (void)handle;
    if (!range_ok(addr, length)) return fail("erase out of flash");
    uint8_t *ff = malloc(length);
    memset(ff, 0xFF, length);
    fseek(flash, addr, SEEK_SET);
    fwrite(ff, 1, length, flash);
    free(ff);
    return 0;
}
int PMC_EraseFlashBy4KByHandle(int handle, uint32_t addr, uint32_t length)
{
    return (addr & 0xFFF) ? fail("address not 4K aligned") : PMC_EraseFlashByHandle(handle, addr, (length + 0xFFF) & ~0xFFFu);
}
int PMC_WriteFlashByHandle(int handle, uint32_t addr, const uint8_t *data, uint32_t length)
{
    (void)handle;
    if (!range_ok(addr, length)) return fail("write out of flash");
    fseek(flash, addr, SEEK_SET);
    return fwrite(data, 1, length, flash) == length && fflush(flash) == 0 ? 0 : fail("write failed");
}
int PMC_ReadFlashByHandle(int handle, uint32_t addr, uint8_t *data, uint32_t length)
{
    (void)handle;
    if (!range_ok(addr, length)) return fail("read out of flash");
    memset(data, 0xFF, length);
    fseek(flash, addr, SEEK_SET);
    fread(data, 1, length, flash);
    return 0;
}
