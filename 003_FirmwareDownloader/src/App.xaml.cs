/*
 * Starts the program either as the WPF application or as a command-line tool that configures and
 * drives firmware operations on a COM port. With no arguments it detaches from the console and
 * runs the normal windowed app. With arguments it creates a MainWindow without showing it, marks
 * it as command mode, and dispatches on the first argument. Settings are kept per port in a text
 * file named from the port in the current directory. Each value sits at a fixed even index that
 * the `CMD_textfile_update` and `CMD_textfile_read` calls here share, and `-add device` must
 * create that file before `-set`, `-erase` or `-download` will act.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Threading;

namespace FirmwareDownloader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
		/// <summary>
		/// Win32 call that detaches the process from its console; used only on the GUI path.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll")]
		static extern bool FreeConsole();

		/// <summary>
		/// WPF requires the UI thread to be single-threaded apartment, and it is this entry thread
		/// that owns the windows.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length == 0)
			{
				// Detaching first means the windowed app runs without a console attached.
				FreeConsole();
				App app = new App();
				app.InitializeComponent();
				app.Run();
			}
			else
			{
				// In command mode the window is never shown; it is used only for its settings,
				// scan, erase and download methods.
				MainWindow CMD_mainwindow = new MainWindow();
				CMD_mainwindow.is_CMD = true;//CMD mode

				
				// Default path; every branch that touches a device replaces it with a per-port
				// file such as `COM1_CMD_download_setting.txt`.
				string CMD_setting_path = Environment.CurrentDirectory + @"\CMD_download_setting.txt";

				// All arguments are lowercased so keywords match in any case. As a result, port
				// names are uppercased again wherever a path is built, and `.bin` matches `.BIN`
				// too.
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = args[i].ToLower();
				}
				// Any exception in the branches below, such as an index past the end of `args` or
				// `Substring` on a port name shorter than three characters, ends in the message
				// printed by the catch block.
				try
				{
					if (args[0] == "-help")
					{
						if (args.Length == 1)
						{
							Console.WriteLine("usage:");
							Console.WriteLine("    -show COM1 <setting>");
							Console.WriteLine("        E.g. -show COM1 setting");
							Console.WriteLine("    -set COM1 image <path>");
							Console.WriteLine("        E.g. -set COM1 image D:\\test\\flash_is.bin");
							Console.WriteLine("    -set COM1 mode <mode number>");
							Console.WriteLine("            <mode number> 0 : Program flash memory");
							Console.WriteLine("        E.g. -set COM1 mode 0");
							Console.WriteLine("    -set COM1 flash_io <flash_io options>");
							Console.WriteLine("            <flash_io options> 0 : One IO");
							Console.WriteLine("        E.g. -set COM1 flash_io 0");
							Console.WriteLine("    -set COM1 flash_offset <offset address>");
							Console.WriteLine("        E.g. -set COM1 flash_offset 0x00000000");
							Console.WriteLine("    -set COM1 baudrate <baudrate>");
							Console.WriteLine("        E.g. -set COM1 baudrate 1000000");
							Console.WriteLine("    -set COM1 hash_verify <hash_verify options>");
							Console.WriteLine("        E.g. -set COM1 hash_verify 1");
							Console.WriteLine("    -set COM1 chip_erase <chip_erase options>");
							Console.WriteLine("        E.g. -set COM1 chip_erase 1");
							Console.WriteLine("    -set COM1 keep_sys_data <keep_sys_data options>");
							Console.WriteLine("        E.g. -set COM1 keep_sys_data 1");
							Console.WriteLine("    -scan device");
							Console.WriteLine("    -add device <device>");
							Console.WriteLine("        E.g. -add device COM1");
							Console.WriteLine("    -erase COM1 [sector <offect> <length(byte)> | chip]");
							Console.WriteLine("        E.g. -erase COM1 sector 0x00000000 0x00000000");
							Console.WriteLine("        E.g. -erase COM1 chip");
							Console.WriteLine("    -download COM1");
						}
						else
						{
							Console.WriteLine("usage: -help");
						}
					}


					else if (args[0] == "-set")
					{
						// Rejects anything not starting with `COM`; a value like `co` makes
						// `Substring(0, 3)` throw, which is reported by the catch block.
						if (args[1].ToUpper().Substring(0, 3) != "COM")
						{
							Console.WriteLine("    Please check the arguments.");
							return;
						}
						CMD_setting_path = Environment.CurrentDirectory + @"\" + args[1].ToUpper() + @"_CMD_download_setting.txt";
						if (File.Exists(CMD_setting_path) == false)
						{
							Console.WriteLine("    Please add device first.");
							return;
						}
						// Each option writes its value at its own index of the port's settings
						// file, and those same indexes are read back by `-show`.
						if (args[2] == "image")
						{
							// The image must exist and end in `.bin`. Its path goes to index 2 and
							// its byte length to index 10; for a 4096-byte file the stored length
							// is "4096".
							if (File.Exists(args[3]) && args[3].EndsWith(".bin"))
							{
								CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 2);
								Console.WriteLine("    File path: " + args[3]);
								FileInfo f_info = new FileInfo(args[3]);
								long CMD_file_leng = f_info.Length;
								string CMD_file_leng_data = CMD_file_leng.ToString();
								CMD_mainwindow.CMD_textfile_update(CMD_file_leng_data, CMD_setting_path, 10);
								Console.WriteLine("    File length: " + CMD_file_leng_data);
							}
							else
							{
								Console.WriteLine("    Err: Image bin File doesn't exist");
							}
						}
						else if (args[2] == "mode")
						{
							// Only mode "0" (program flash memory) is accepted; any other value
							// leaves index 4 unchanged.
							if (args[3] == "0")
							{
								CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 4);
								Console.WriteLine("    Mode selection: Program flash memory");
							}
							else
							{
								Console.WriteLine("    Err: Mode selection");
							}
						}
						else if (args[2] == "flash_io")
						{
							if (args[3] == "0")
							{
								CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 6);
								Console.WriteLine("    Flash IO selection: One IO");
							}
							else
							{
								Console.WriteLine("    Err: Flash IO selection");
							}
						}
						else if (args[2] == "flash_offset")
						{
							// An offset is stored only when index 4 already holds mode "0", so
							// `-set … mode 0` has to come first.
							if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 4) == "0")
							{
								Console.WriteLine("    Mode: Program flash memory");
								Console.WriteLine("    Flash offset: " + args[3]);
								CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 8);
							}
							else
							{
								Console.WriteLine("    Err: Please set Mode Program flash memory");
							}
						}
						else if (args[2] == "baudrate")
						{
							// Baudrate and the three flags below are stored as given, with no
							// range check.
							CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 18);
							Console.WriteLine("    Baudrate: " + args[3]);
						}
						else if (args[2] == "hash_verify")
						{
							CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 20);
							Console.WriteLine("    Hash Verify: " + args[3]);
						}
						else if (args[2] == "chip_erase")
						{
							CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 22);
							Console.WriteLine("    Chip Erase: " + args[3]);
						}
						else if (args[2] == "keep_sys_data")
						{
							CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 24);
							Console.WriteLine("    Keep System Data: " + args[3]);
						}
						else
						{
							Console.WriteLine("    Err: Using -set incorrect, please refer to -help.");
						}
					}

					else if (args[0] == "-scan")
					{
						// Exactly `-scan device` is accepted.
						if (args.Length != 2)
						{
							Console.WriteLine("    Arguments Err: please refer to -help");
							return;
						}
						if (args[1] == "device")
						{
							// `CMD_scandevice` fills `CMD_device`; the loop prints the non-null
							// entries among its first 15 slots.
							CMD_mainwindow.CMD_scandevice();
							Console.WriteLine("    Device scan done");
							for (int i = 0; i < 15; i++)
							{
								if (CMD_mainwindow.CMD_device[i] != null)
								{
									Console.WriteLine("    Available device port:    {0}", CMD_mainwindow.CMD_device[i]);

								}
							}
						}
						else
						{
							Console.WriteLine("    Err: Using -scan incorrect, please refer to -help.");
						}
					}

					else if (args[0] == "-add")
					{
						if (args.Length != 3)
						{
							Console.WriteLine("    Arguments Err: please refer to -help");
							return;
						}
						if (args[1] == "device")
						{
							// The port name is uppercased so the created file matches the name the
							// other commands build.
							args[2] = args[2].ToUpper();
							if (args[2].Substring(0, 3) != "COM")
							{
								Console.WriteLine("    Please add correct COM port");
								return;
							}
							CMD_setting_path = Environment.CurrentDirectory + @"\" + args[2] + @"_CMD_download_setting.txt";
							// An existing settings file is left untouched, so repeating `-add`
							// keeps earlier settings.
							if (File.Exists(CMD_setting_path) == false)
							{
								if (CMD_mainwindow.Create_setting_txtfile(CMD_setting_path))
								{
									Console.WriteLine("    " + args[2].ToUpper() + " setting file " + CMD_setting_path + " created.");
								}
								else
								{
									Console.WriteLine("    Failed to create setting file for " + args[2].ToUpper());
								}
							}
							else
							{
								Console.WriteLine("    " + args[2].ToUpper() + " setting file " + CMD_setting_path + " is already existing.");
							}
						}
						else
						{
							Console.WriteLine("    Err: Using -add incorrect, please refer to -help.");
						}
					}

					else if (args[0] == "-show")
					{
						if (args.Length != 3)
						{
							Console.WriteLine("    Arguments Err: please refer to -help");
							return;
						}
						// Unlike the other branches, the port name here is used in its lowercased
						// form and the file's existence is not checked before reading.
						CMD_setting_path = Environment.CurrentDirectory + @"\" + args[1] + @"_CMD_download_setting.txt";
						if (args[2] == "setting")
						{
							Console.WriteLine("    CMD_download_setting");
							Console.WriteLine("     Image file path:  {0}", CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 2));
							// Index 4 and index 6 are each reported as the known value "0", the
							// value "None", or an error for anything else.
							if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 4) == "0")
							{
								Console.WriteLine("     Mode:             Program flash memory");
							}
							else if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 4) == "None")
							{
								Console.WriteLine("     Mode:             None");
							}
							else
							{
								Console.WriteLine("     Mode:             Error selection. Please refer to -help");
							}
							if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 6) == "0")
							{
								Console.WriteLine("     Flash IO:         One IO");
							}
							else if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 6) == "None")
							{
								Console.WriteLine("     Flash IO:         None");
							}
							else
							{
								Console.WriteLine("     Flash IO:         Error selection. Please refer to -help");
							}
							// The flash offset is printed only when the mode is "0", matching the
							// rule enforced by `-set … flash_offset`.
							if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 4) == "0")
							{
								if (CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 8) == "None")
								{
									Console.WriteLine("     Flash offset:     None");
								}
								else
								{
									Console.WriteLine("     Flash offset:     " + CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 8));
								}
							}

							Console.WriteLine("     Baudrate:         " + CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 18));
							Console.WriteLine("     Hash Verify:      " + CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 20));
							Console.WriteLine("     Chip Erase:       " + CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 22));
							Console.WriteLine("     Keep System Data: " + CMD_mainwindow.CMD_textfile_read(CMD_setting_path, 24));
						}
						else
						{
							Console.WriteLine("    Err: Using -show incorrect, please refer to -help.");
						}
					}

					else if (args[0] == "-erase")
					{
						CMD_setting_path = Environment.CurrentDirectory + @"\" + args[1].ToUpper() + @"_CMD_download_setting.txt";
						if (File.Exists(CMD_setting_path) == false)
						{
							Console.WriteLine("    Please add device first.");
							return;
						}
						// Index 12 tells the erase routine which kind to run: "1" for whole chip,
						// "0" for a sector range.
						if (args[2] == "chip")
						{
							CMD_mainwindow.CMD_textfile_update("1", CMD_setting_path, 12);
							Console.WriteLine("    Start   Flash Chip Erase");
							// The window has to be given the settings path before `CMD_erase` so
							// it reads this port's file.
							CMD_mainwindow.set_setting_path(CMD_setting_path);
							CMD_mainwindow.CMD_erase(args[1].ToUpper());
							// The fixed one-second pause runs before the end message is printed.
							System.Threading.Thread.Sleep(1000);
							Console.WriteLine("    End   Flash Chip Erase");

						}
						else if (args[2] == "sector")
						{
							// For a sector erase the offset goes to index 14 and the length to
							// index 16. The erase starts only when both are present, which is when
							// `args_ok` becomes 1.
							CMD_setting_path = Environment.CurrentDirectory + @"\" + args[1].ToUpper() + @"_CMD_download_setting.txt";
							CMD_mainwindow.CMD_textfile_update("0", CMD_setting_path, 12);
							int args_ok = 0;
							if (args.Length > 3 && args[3] != null)
							{
								CMD_mainwindow.CMD_textfile_update(args[3], CMD_setting_path, 14);
								Console.WriteLine("    Flash Sector Erase offset: " + args[3]);
								if (args.Length > 4 && args[4] != null)
								{
									CMD_mainwindow.CMD_textfile_update(args[4], CMD_setting_path, 16);
									Console.WriteLine("    Flash Sector Erase length: " + args[4]);
									args_ok = 1;
								}
							}
							if (args_ok == 1)
							{
								Console.WriteLine("    Start   Flash Sector Erase");
								CMD_mainwindow.set_setting_path(CMD_setting_path);
								CMD_mainwindow.CMD_erase(args[1].ToUpper());
								System.Threading.Thread.Sleep(1000);
								Console.WriteLine("    End   Flash Sector Erase");
							}
							else
							{
								Console.WriteLine("    Err: Using -erase sector, please refer to -help.");
							}
						}
					}
					
					else if (args[0] == "-download")
					{
						if (args.Length != 2)
						{
							Console.WriteLine("    Arguments Err: please refer to -help");
							return;
						}
						CMD_setting_path = Environment.CurrentDirectory + @"\" + args[1].ToUpper() + @"_CMD_download_setting.txt";
						if (File.Exists(CMD_setting_path) == false)
						{
							Console.WriteLine("    Please add device first.");
							return;
						}
						Console.WriteLine("    Start   Download");
						// `CMD_download` uses the settings path given just before; the loop below
						// polls the window's progress fields.
						CMD_mainwindow.set_setting_path(CMD_setting_path);
						CMD_mainwindow.CMD_download(args[1].ToUpper());
						// Polling stops when `CMD_count` reaches 99 (99 + 1 = 100) or when
						// `CMD_if_downloadable` becomes 0. Progress is printed every 100 ms as
						// `CMD_count + 1`.
						while (CMD_mainwindow.CMD_count + 1 != 100)
						{
							if (CMD_mainwindow.CMD_if_downloadable == 0)
							{
								break;
							}
							System.Threading.Thread.Sleep(100);
							Console.WriteLine("    Downloading --- %{0}", CMD_mainwindow.CMD_count + 1);
						}
						// Waits two seconds after the loop before the end message is printed.
						System.Threading.Thread.Sleep(2000);
						Console.WriteLine("    End   Download");
					}

					// Reached only when the chosen branch finishes without an early `return` or an
					// exception.
					CMD_mainwindow.Close();
				}
				catch(Exception e)
				{
					// Prints the exception text and points the user to `-help` instead of
					// crashing.
					Console.WriteLine("    ERR: " + e.Message);
					Console.WriteLine("    Please refer to -help");
				}
				
				
			}
		}
	}
}
