#!/usr/bin/env python3
# Stand-in for the vendor burning tools under ExternalTools\ (bk_writer.exe, bflb_eflash_loader.exe, esptool.exe, ComDownload.exe, AMT_Basic_DownLoadnWriteId_LA.exe,
# CODA.exe, MtkDownload.exe, EswinFlashToolForCalreBex.exe, FlashToolCLI.exe, DownloadShell.exe, PhyPlusKit.exe,
# offline_bin_add_nocrc_head.exe, encrypt.exe, commander.exe, myrun.bat, Android_Console_Tool.exe, CmdDloader.exe,
# tlsr82xx\*.bat, tcdb.exe, EvkMonitor.exe, RTL8720.bat, mpcli.exe, phoenixMC_cli.exe, DownloadCmd.exe, DK6Programmer.exe,
# 1-10_MP_Image_Tool.exe, OmBleIsp.exe, freqchip_flash_tool.exe). One script; the tool is chosen by the name it is started under
# (the last "\"-part of argv[0]). It does the tool's work on files standing for the hardware, in the working
# directory or its parent:
#   serial port P  -> the path P (a pty link), its chip flash -> P.flash
#   USB device D   -> D.usb (holds "rk3308" or "lz201"), its flash -> D.flash
#   JLink probe SN -> JLink<SN>.probe, the target's flash -> JLink<SN>.flash
#   EVK id N       -> EVK<N>.evk (the firmware the EVK holds), the target's flash -> EVK<N>.flash
# and prints the lines the C# burners parse.
import glob, os, re, sys, time, zlib

NAME = os.path.basename(sys.argv[0]).split('\\')[-1].lower()
ARGS = sys.argv[1:]


def find(name):
    for d in ('.', '..'):
        p = os.path.join(d, name)
        if os.path.exists(p):
            return p
    return None


def port_path(port):
    return find('COM' + port if port.isdigit() else port)


def chip(port, no_chip):
    # The device behind the port; None, after the tool's line for it, when there is no chip.
    dev = port_path(port)
    if dev is None:
        print(no_chip % port)
    return dev


def write_flash(dev, addr, data, erase=False):
    path = dev + '.flash'
    mode = 'r+b' if os.path.exists(path) and not erase else 'w+b'
    with open(path, mode) as f:
        f.seek(addr)
        f.write(data)


def read(path):
    with open(path, 'rb') as f:
        return f.read()


def opt(name, default=None):
    return ARGS[ARGS.index(name) + 1] if name in ARGS else default


def progress(fmt, steps=(25, 50, 75, 100)):
    for p in steps:
        print(fmt % p, flush=True)


def verdict(line, code=0, file=sys.stdout):
    # The last line; the tool then closes the port and resets the chip before it exits with the code (callers that
    # wait for the exit with a time limit read no output after it).
    print(line, file=file, flush=True)
    time.sleep(0.2)
    return code


def bk_writer():
    port, baud = [a[2:] for a in ARGS if a.startswith('-p')][0].split('@')
    fw, addr = [a[2:] for a in ARGS if a.startswith('-f')][0].strip('"').rsplit('@', 1)
    dev = chip(port, 'Open %s Failed, code -13')
    if dev is None:
        return 1
    if not os.path.isfile(fw):
        print('Load %s Failed, code -14' % fw)
        return 1
    progress('Writing Flash ...%d%%')
    write_flash(dev, int(addr, 16), read(fw), '-e2' in ARGS)
    print('Verified Flash OK')
    return 0


def mtk_like(default_addr):
    # MtkDownload.exe: port fw tooldir address [-f];  CODA.exe: port fw tooldir [-f]
    port, fw = ARGS[0], ARGS[1]
    addr = int(ARGS[3]) if default_addr is None else default_addr
    print('Connect the serial port ' + port)
    dev = chip(port, '{"ErrorCode":2,"ErrorMsg":"open %s failed"}')
    if dev is None:
        return 1
    if '-f' in ARGS:
        print('Start erasing')
    print('Start burning firmware')
    progress('{"progress":%d}')
    write_flash(dev, addr, read(fw), '-f' in ARGS)
    print('[All Success]')
    return 0


def bflb_eflash_loader():
    opts = dict(a[2:].split('=', 1) for a in ARGS if a.startswith('--') and '=' in a)
    dev = chip(opts['port'], '[Error] open %s failed')
    if dev is None:
        return 1
    progress('Load %s ... %%d%%%%' % opts['chipname'])
    write_flash(dev, 0, read(opts['firmware'].strip('"')), '--erase' in ARGS)
    print('All Success')
    return 0


def esptool():
    dev = port_path(opt('--port'))
    if dev is None:
        print('A fatal error occurred: could not open port %s' % opt('--port'), file=sys.stderr)
        return 2
    fw = ARGS[-1]
    for p in (33, 66, 100):
        print('Writing at 0x%08x... (%d %%)' % (len(read(fw)) * p // 100, p))
    write_flash(dev, int(ARGS[-2], 16), read(fw), '--erase-all' in ARGS)
    print('Hash of data verified.')
    return 0


def com_download():
    # ComDownload.exe PORT baud "fw"
    dev = chip(ARGS[0], '{"ErrorCode":-6,"ErrorMsg":"serial port %s does not exist"}')
    if dev is None:
        return 1
    print('Start firmware transfer...')
    progress('{"progress":%d}')
    write_flash(dev, 0, read(ARGS[2]))
    print('Wait for Receiver to restart')
    print('[All Success]')
    return 0


def amt():
    dev = chip(opt('-port'), '{"ErrorCode":2,"ErrorMsg":"open port %s failed"}')
    if dev is None:
        return 1
    progress('{"progress":%d}')
    write_flash(dev, 0, read(opt('-bin')))
    print('[All Success]')
    return 0


def eswin():
    dev = chip(opt('-p'), '{"Status": "Fail", "Code": 10002, "Msg": "open port %s failed"}')
    if dev is None:
        return 1
    print('Ready')
    progress('Programming {"Progress": "%d"}')
    write_flash(dev, 0, read(opt('-file')), True)
    print('Finished, Success')
    return 0


def flash_tool_cli():
    port = [a for a in ARGS if a.startswith('--port=')][0][7:].strip('"')
    step = ARGS[-1]
    dev = port_path(port)
    err = sys.stderr
    failed = {'0x400000': 'flasherase failed,', 'burn': 'burn failed,', 'flexfile0': 'burn failed,',
              'flexfile1': 'burn failed,', 'sysreset': 'sysreset failed,'}[step]
    if dev is None:
        print(failed + ' com open fail', file=err)
        return 1
    ini, section = {}, None
    for line in open('config.ini', encoding='latin-1').read().splitlines():
        line = line.strip()
        if line.startswith('['):
            section = line.strip('[]')
        elif '=' in line:
            ini[(section, line.split('=', 1)[0].strip())] = line.split('=', 1)[1].strip()
    if step == '0x400000':
        write_flash(dev, 0, b'', True)
        print('Erase OK,', file=err)
    elif step == 'burn':
        for path, addr in ((ini[('bootloader', 'blpath')], 0), (ini[('system', 'syspath')], 0x10000)):
            print('TryDownload:headpath=' + path, file=err)
            for p in (50, 100):
                print('%s-percent files transferred %d%%' % (os.path.basename(path), p), file=err)
            write_flash(dev, addr, read(path))
        print('Burn OK!', file=err)
    elif step.startswith('flexfile'):
        print('Burn OK!', file=err)
    else:
        print('sysreset finish,', file=err)
    return 0


def download_shell():
    dev = port_path(ARGS[1])
    if dev is None:
        print('Check No Board')
        return 1
    progress('download %d%%')
    write_flash(dev, 0, read(ARGS[2]))
    print('OK')
    return 0


def phy_plus_kit():
    dev = port_path(opt('-P'))
    if dev is None:
        print('{"Status":"Fail","Code":1}')
        return 1
    progress('{"Progress":%d}')
    write_flash(dev, 0, read(opt('-w')), opt('-e') == '0')
    print('[All Success]')
    return 0


def add_head():
    src = ARGS[0]
    data = read(src)
    with open(os.path.splitext(src)[0] + '.tmp', 'wb') as f:
        f.write(len(data).to_bytes(4, 'little') + data)
    print('add head ok')
    return 0


def encrypt():
    src = ARGS[0]
    data = read(src)
    with open(src + '_crc.bin', 'wb') as f:
        f.write(data + zlib.crc32(data).to_bytes(4, 'little'))
    print('crc ok')
    return 0


def probes():
    return sorted(re.sub(r'^JLink(\d+)\.probe$', r'\1', os.path.basename(p)) for p in glob.glob('JLink*.probe'))


def commander():
    if '--version' in ARGS:
        print('Simplicity Commander stand-in')
        for sn in probes():
            print('Emulator found with SN=%s USBAddr=0' % sn)
        print('DONE')
        return 0
    sn = opt('--serialno')
    if sn not in probes():
        print('ERROR: No J-Link with serial number %s found' % sn)
        return 1
    if ARGS[0] == 'device':
        print('Erasing range 0x000fe000 - 0x00100000 (1 sector, 8 KB)')
    else:
        fw = ARGS[1]
        print('Parsing file %s...' % fw)
        print('Writing %d bytes starting at address 0x00000000' % len(read(fw)))
        write_flash('JLink' + sn, 0, read(fw), '--masserase' in ARGS)
    print('DONE')
    return 0


def myrun_bat():
    fw = ARGS[1]
    if not probes():
        print('ERROR: There is no debugger connected to the PC.', file=sys.stderr)
        return 1
    if not os.path.isfile(fw):
        print('ERROR: The file specified could not be found.', file=sys.stderr)
        return 1
    print('Erasing code and UICR flash areas.')
    write_flash('JLink' + probes()[0], 0, read(fw), True)
    print('Erasing page at address 0x29000.')
    print('Run.')
    return 0


def usb_devices(family):
    return sorted(os.path.basename(p)[:-4] for p in glob.glob('*.usb') if read(p).decode().strip() == family)


def list_devices(family):
    # The plugged devices on one line, ';' between them; nothing at all when none is plugged.
    if usb_devices(family):
        print(';'.join(usb_devices(family)))
    return 0


def android_console_tool():
    if ARGS[0] in ('-BT', '-PORT'):
        return list_devices('rk3308')
    port, fw = ARGS[1], ARGS[2]
    if port not in usb_devices('rk3308'):
        print('No found any rockusb device,please plug device in')
        return 1
    print('Loading firmware...')
    size = max(len(read(fw)) // 1024, 1)
    for p in (1, 2, 4):
        print('Download Image Total(%dK),Current(%dK)' % (size, size * p // 4))
    write_flash(port, 0, read(fw), True)
    print('Upgrade firmware ok.')
    if '-write_avb_key' in ARGS:
        print('[Write avb key]')
        print('[All Finished]')
    return 0


def cmd_dloader():
    if ARGS[0] == '-ports':
        return list_devices('lz201')
    port, fw = opt('-port'), opt('-pac')
    if port not in usb_devices('lz201'):
        print('[ERROR] port %s not found' % port)
        return 1
    for part in ('HOST_FDL', 'FDL2', 'BOOTLOADER', 'AP'):
        print('%s Downloading...' % part)
        for p in (50, 100):
            print('%d%%' % p)
    write_flash(port, 0, read(fw), 'upgrade' not in sys.argv[0])
    print('DownLoad Passed, Elapsed Times = 1s')
    return 0


def evks():
    return sorted(int(re.sub(r'\D', '', os.path.basename(p))) for p in glob.glob('EVK*.evk'))


def tlsr_bat():
    fw = ARGS[1]
    if not os.path.isfile(fw):
        print('Can not open file ' + fw, file=sys.stderr)
        return 1
    if not evks():
        print('TC32 EVK: Not Found')
        return 1
    print('TC32 EVK: Swire OK')
    print('Flash Sector (4K) Erase at address 7f000')
    for addr in range(0, max(len(read(fw)), 1), 0x1000):
        print('Flash Sector (4K) Erase & Program at address %x' % addr)
    write_flash('EVK%d' % evks()[0], 0, read(fw), True)
    print('file dowload to 00000000')
    print('Slave MCU Reset')
    return 0


def tcdb():
    print('Total Time: 0 ms')
    return 0


def evk_monitor():
    boot = [p for p in glob.glob('ExternalTools\\EvkMonitor\\platform/default/boot1.bin')]
    if not evks():
        print('NO Usb Device')
        return 1
    if not boot:
        print('boot1.bin Not Found')
        return 1
    for n in evks():
        print('Download EVK %d' % n)
        with open('EVK%d.evk' % n, 'wb') as f:
            f.write(read(boot[0]))
        print('Reboot EVK %d' % n)
    return 0


def rtl8720_bat():
    # RTL8720.bat tooldir "fw" port baud
    print('设置升级参数')
    dev = chip(ARGS[2], 'Err: open %s failed')
    if dev is None:
        return 1
    print('烧录固件中')
    progress('Downloading --- %%%d')
    write_flash(dev, 0, read(ARGS[1]))
    print('End   Download')
    return 0


def mpcli():
    # mpcli.exe -c port -b baud -P "packed image" -r -M 1: numbered commands, each answered -OK- or -ERR:
    port = opt('-c')
    print('CMD[1] open ' + port)
    dev = chip(port, 'Open %s failed')
    if dev is None:
        return verdict('-ERR: open port', 1)
    print('-OK-')
    data, blocks, written = read(opt('-P')), 8, 0
    size = (len(data) + blocks - 1) // blocks
    steps = ['handshake', 'set baudrate ' + opt('-b'), 'read chip id', 'read flash id', 'read efuse', 'check image header',
             'unlock flash', 'erase flash'] + ['write block %d/%d' % (k + 1, blocks) for k in range(blocks)] + \
            ['verify image', 'lock flash', 'reset' if '-r' in ARGS else 'close']
    for n, step in enumerate(steps, 2):
        print('CMD[%d] %s' % (n, step))
        if step == 'erase flash':
            write_flash(dev, 0, b'', True)
        elif step.startswith('write block'):
            write_flash(dev, written, data[written:written + size])
            written += size
        print('-OK-')
    return verdict('mp done')


def phoenix_mc_cli():
    # phoenixMC_cli.exe -i "img" -u -b baud -c N -s 1 (image update) | -c N -b baud -a addr -w 64kb -l length -f "file" (raw write)
    update = '-u' in ARGS
    dev = chip(opt('-c'), 'Open com failed: COM%s')
    if dev is None:
        return 1
    data = read(opt('-i')) if update else read(opt('-f'))[:int(opt('-l'))]
    blocks = max((len(data) + 0xFFF) // 0x1000, 1)
    for n in range(1, blocks + 1):
        print(('handle image block %d, total %d' if update else 'write block %d , total %d') % (n, blocks))
    write_flash(dev, 0 if update else int(opt('-a'), 0), data)
    print('Update OK!' if update else 'Operation OK')
    return 0


def download_cmd():
    # DownloadCmd.exe --p port --file "fw" --size 2M --b baud --addr 0x1000
    port, data = opt('--p'), read(opt('--file'))
    dev = port_path(port)
    if dev is None:
        return verdict('open %s failed' % port, 1, sys.stderr)
    print('Waiting for plug in...')
    packets = max((len(data) + 1023) // 1024, 1)
    for n in range(1, packets + 1):
        print('[Send Packet: %d/%d]' % (n, packets))
    write_flash(dev, int(opt('--addr'), 16), data)
    return verdict('Verify done.')


def dk6_programmer():
    # DK6Programmer.exe -Y -V 2 -P speed -s port -e FLASH: length@addr -f "fw" -v
    dev = chip(opt('-s'), 'Error: could not open %s')
    if dev is None:
        return 1
    length, addr = opt('FLASH:').split('@')
    print('Erasing FLASH: %s bytes at %s' % (length, addr))
    write_flash(dev, int(addr), b'\xff' * int(length), True)
    print('Programming FLASH')
    write_flash(dev, 0, read(opt('-f')))
    if '-v' in ARGS:
        print('Verifying FLASH')
        print('Memory verified successfully')
    return 0


def mp_image_tool():
    # 1-10_MP_Image_Tool.exe -download -p port -chip amebad|amebaz -file "fw" -size 0x200000 -b baud -addr 0x08000000;
    # the flash is mapped at 0x08000000
    dev = chip(opt('-p'), 'Open COM error: %s')
    if dev is None:
        return 1
    print('Ready')
    progress('Programming {"Progress": %d}')
    write_flash(dev, int(opt('-addr'), 16) - 0x08000000, read(opt('-file'))[:int(opt('-size'), 16)])
    print('Finished, Success')
    return 0


def om_ble_isp():
    # OmBleIsp.exe --serial /dev/ttySN (COM<N+1>) --baudrate B ... --app addr --app-file "fw" --verify; on stderr one dot a
    # KB written, a line every 32 KB
    serial = opt('--serial')
    dev = port_path(str(int(serial[len('/dev/ttyS'):]) + 1))
    if dev is None:
        return verdict('OmBleIsp-Error: cannot open ' + serial, 1, sys.stderr)
    data = read(opt('--app-file'))
    kb = (len(data) + 1023) // 1024
    for done in range(0, kb, 32):
        print('.' * min(32, kb - done), file=sys.stderr)
    write_flash(dev, int(opt('--app'), 0), data)
    return verdict('verify success' if '--verify' in ARGS else 'download success', 0, sys.stderr)


def freqchip_flash_tool():
    # freqchip_flash_tool.exe -download -p port -b baud -file "fw" [-mass]
    port = opt('-p')
    dev = chip(port, '{"Device":"%s","Status":"Fail","Code":2,"Message":"open port failed"}')
    if dev is None:
        return 1
    progress('{"Device":"%s","Status":"Progress","Progress":%%d}' % port)
    write_flash(dev, 0, read(opt('-file')), '-mass' in ARGS)
    print('{"Device":"%s","Status":"Finished","Code":0}' % port)
    return 0


TOOLS = {'bk_writer.exe': bk_writer, 'bflb_eflash_loader.exe': bflb_eflash_loader, 'esptool.exe': esptool, 'comdownload.exe': com_download, 'mtkdownload.exe': lambda: mtk_like(None), 'coda.exe': lambda: mtk_like(0),
         'amt_basic_downloadnwriteid_la.exe': amt, 'eswinflashtoolforcalrebex.exe': eswin,
         'flashtoolcli.exe': flash_tool_cli, 'downloadshell.exe': download_shell, 'phypluskit.exe': phy_plus_kit,
         'offline_bin_add_nocrc_head.exe': add_head, 'encrypt.exe': encrypt, 'commander.exe': commander,
         'myrun.bat': myrun_bat, 'android_console_tool.exe': android_console_tool, 'cmddloader.exe': cmd_dloader,
         'tcdb.exe': tcdb, 'evkmonitor.exe': evk_monitor, 'rtl8720.bat': rtl8720_bat, 'mpcli.exe': mpcli,
         'phoenixmc_cli.exe': phoenix_mc_cli, 'downloadcmd.exe': download_cmd, 'dk6programmer.exe': dk6_programmer,
         '1-10_mp_image_tool.exe': mp_image_tool, 'ombleisp.exe': om_ble_isp,
         'freqchip_flash_tool.exe': freqchip_flash_tool}

if __name__ == '__main__':
    tool = TOOLS.get(NAME, tlsr_bat if NAME.startswith('tlsr') and NAME.endswith('.bat') else None)
    if tool is None:
        print('unknown tool ' + NAME, file=sys.stderr)
        sys.exit(2)
    sys.exit(tool())
