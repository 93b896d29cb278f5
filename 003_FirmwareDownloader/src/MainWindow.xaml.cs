using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace FirmwareDownloader
{
	/// <summary>
	/// The downloader window. In command-line mode (is_CMD) it is never shown; App calls its settings-file
	/// and serial routines and the messages go to the console.
	///
	/// Settings file, one per port (COMn_CMD_download_setting.txt): 25 lines, line 0 a title, each odd line
	/// a label and each even line 2 to 24 a value, "None" when unset: 2 image path, 4 mode, 6 flash IO,
	/// 8 flash offset, 10 image length, 12 erase type (1 chip, 0 sector), 14 sector offset, 16 sector length,
	/// 18 baudrate, 20 hash verify, 22 chip erase, 24 keep system data.
	///
	/// Download protocol, over the port at the set baudrate (8N1): each command is one text line ending in
	/// "\n", numbers in hex with 0x, except the byte counts of WRITE and HASH; each reply is one line,
	/// "OK", "OK value" or "ERR reason".
	///   ERASE CHIP [KEEP]          erase the whole flash; KEEP keeps the system data
	///   ERASE 0xoffset 0xlength    erase the sectors of that range
	///   WRITE 0xaddress n          followed by n raw bytes (at most 4096) written at that address
	///   HASH 0xoffset n            reply "OK" and the SHA-256 (hex) of n bytes of flash from offset
	/// </summary>
	public partial class MainWindow : Window
	{
		public bool is_CMD = false;
		public string[] CMD_device = new string[15];
		// Download progress: percent minus one, 99 when the download is done.
		public int CMD_count = 0;
		// 0 once a download has failed and cannot go on.
		public int CMD_if_downloadable = 1;

		private string setting_path = "";
		private SerialPort serialPort = null;
		private DispatcherTimer download_timer = null;
		private const int block_size = 4096;

		private static readonly string[] setting_labels = { "CMD_download_setting", "Image file path", "Mode", "Flash IO", "Flash offset",
			"Image length", "Erase type (1 chip, 0 sector)", "Sector erase offset", "Sector erase length", "Baudrate", "Hash verify",
			"Chip erase", "Keep system data" };

		public MainWindow()
		{
			InitializeComponent();
		}

		public bool Create_setting_txtfile(string path)
		{
			try
			{
				string[] lines = new string[25];
				lines[0] = setting_labels[0];
				for (int i = 1; i < 25; i += 2)
				{
					lines[i] = setting_labels[(i + 1) / 2] + ":";
					lines[i + 1] = "None";
				}
				File.WriteAllLines(path, lines);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void CMD_textfile_update(string value, string path, int pos)
		{
			string[] lines = File.ReadAllLines(path);
			lines[pos] = value;
			File.WriteAllLines(path, lines);
		}

		public string CMD_textfile_read(string path, int pos)
		{
			if (File.Exists(path) == false)
			{
				return "None";
			}
			string[] lines = File.ReadAllLines(path);
			return pos < lines.Length ? lines[pos] : "None";
		}

		public void CMD_scandevice()
		{
			CMD_device = new string[15];
			string[] ports = SerialPort.GetPortNames();
			for (int i = 0; i < ports.Length && i < CMD_device.Length; i++)
			{
				CMD_device[i] = ports[i];
			}
		}

		public void set_setting_path(string path)
		{
			setting_path = path;
		}

		/// <summary>
		/// Erases the chip (field 12 = "1", keeping the system data when field 24 is "1") or the sector range of
		/// fields 14 and 16 (field 12 = "0"), and returns when the device has answered.
		/// </summary>
		public void CMD_erase(string port)
		{
			string error = "no erase type set";
			string reply = "";
			string command = "";
			try
			{
				if (CMD_textfile_read(setting_path, 12) == "1")
				{
					command = CMD_textfile_read(setting_path, 24) == "1" ? "ERASE CHIP KEEP" : "ERASE CHIP";
				}
				else if (CMD_textfile_read(setting_path, 12) == "0")
				{
					command = "ERASE " + Hex(CMD_textfile_read(setting_path, 14)) + " " + Hex(CMD_textfile_read(setting_path, 16));
				}
			}
			catch (Exception)
			{
				error = "sector offset or length not set";
			}
			bool ok = command != "" && Open_port(port, setting_path, ref error) && Send_command(command, null, 60000, ref reply, ref error);
			Close_port();
			Report(ok ? "    Erase OK" : "    Erase failed: " + error);
		}

		/// <summary>
		/// Starts the download of the image as the settings file names it and returns at once; CMD_count and
		/// CMD_if_downloadable follow it.
		/// </summary>
		public void CMD_download(string port)
		{
			CMD_count = 0;
			CMD_if_downloadable = 1;
			string path = setting_path;
			Task.Run(() =>
			{
				string error = "";
				bool ok = Download_image(port, path, ref error);
				Close_port();
				if (ok)
				{
					Report("    Download OK");
					CMD_count = 99;
				}
				else
				{
					Report("    Download failed: " + error);
					CMD_if_downloadable = 0;
				}
			});
		}

		private bool Download_image(string port, string path, ref string error)
		{
			string reply = "";
			string image_path = CMD_textfile_read(path, 2);
			if (File.Exists(image_path) == false)
			{
				error = "image file doesn't exist: " + image_path;
				return false;
			}
			byte[] image = File.ReadAllBytes(image_path);
			uint offset = 0;
			try
			{
				offset = Convert.ToUInt32(CMD_textfile_read(path, 8), 16);
			}
			catch (Exception)
			{
				error = "flash offset not set";
				return false;
			}
			if (Open_port(port, path, ref error) == false)
			{
				return false;
			}
			// Chip erase clears the whole flash first; otherwise only the sectors the image covers are erased.
			string erase = "ERASE " + Hex(offset) + " " + Hex((uint)image.Length);
			if (CMD_textfile_read(path, 22) == "1")
			{
				erase = CMD_textfile_read(path, 24) == "1" ? "ERASE CHIP KEEP" : "ERASE CHIP";
			}
			if (Send_command(erase, null, 60000, ref reply, ref error) == false)
			{
				return false;
			}
			for (int written = 0; written < image.Length; )
			{
				int n = Math.Min(block_size, image.Length - written);
				byte[] block = new byte[n];
				Array.Copy(image, written, block, 0, n);
				if (Send_command("WRITE " + Hex(offset + (uint)written) + " " + n, block, 10000, ref reply, ref error) == false)
				{
					return false;
				}
				written += n;
				CMD_count = (int)((long)written * 98 / image.Length);
			}
			if (CMD_textfile_read(path, 20) == "1")
			{
				if (Send_command("HASH " + Hex(offset) + " " + image.Length, null, 30000, ref reply, ref error) == false)
				{
					return false;
				}
				string hash = Convert.ToHexString(SHA256.HashData(image));
				if (string.Equals(reply, hash, StringComparison.OrdinalIgnoreCase) == false)
				{
					error = "hash verify failed";
					return false;
				}
			}
			return true;
		}

		private bool Open_port(string port, string path, ref string error)
		{
			try
			{
				Close_port();
				serialPort = new SerialPort(port, int.Parse(CMD_textfile_read(path, 18)), Parity.None, 8, StopBits.One);
				serialPort.NewLine = "\n";
				serialPort.Open();
				serialPort.DiscardInBuffer();
				return true;
			}
			catch (Exception ex)
			{
				error = port + ": " + ex.Message;
				return false;
			}
		}

		private void Close_port()
		{
			try
			{
				if (serialPort != null && serialPort.IsOpen)
				{
					serialPort.Close();
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Sends one command line (and its data), and reads the reply line; the text after "OK " is put in reply.
		/// </summary>
		private bool Send_command(string command, byte[] data, int timeout, ref string reply, ref string error)
		{
			try
			{
				serialPort.ReadTimeout = timeout;
				serialPort.WriteLine(command);
				if (data != null)
				{
					serialPort.Write(data, 0, data.Length);
				}
				string line = serialPort.ReadLine().Trim();
				if (line == "OK" || line.StartsWith("OK "))
				{
					reply = line.Length > 2 ? line.Substring(3) : "";
					return true;
				}
				error = command + ": " + line;
				return false;
			}
			catch (Exception ex)
			{
				error = command + ": " + ex.Message;
				return false;
			}
		}

		private static string Hex(string value)
		{
			return Hex(Convert.ToUInt32(value, 16));
		}

		private static string Hex(uint value)
		{
			return "0x" + value.ToString("X8");
		}

		private void Report(string message)
		{
			if (is_CMD)
			{
				Console.WriteLine(message);
				return;
			}
			Dispatcher.BeginInvoke(new Action(() => Log_textbox.AppendText(message.Trim() + Environment.NewLine)));
		}

		protected override void OnClosed(EventArgs e)
		{
			Close_port();
			base.OnClosed(e);
		}

		// The window: the same settings file per port as the command line, read when a port is chosen and
		// written before an erase or a download.
		private string Setting_path_of(string port)
		{
			return Environment.CurrentDirectory + @"\" + port + @"_CMD_download_setting.txt";
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			Scan_button_Click(sender, e);
		}

		private void Scan_button_Click(object sender, RoutedEventArgs e)
		{
			CMD_scandevice();
			Port_combobox.ItemsSource = CMD_device.Where(d => d != null).ToList();
			Port_combobox.SelectedIndex = Port_combobox.Items.Count > 0 ? 0 : -1;
		}

		private void Port_combobox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			string port = Port_combobox.SelectedItem as string;
			if (port == null)
			{
				return;
			}
			string path = Setting_path_of(port);
			if (File.Exists(path) == false)
			{
				Create_setting_txtfile(path);
			}
			Image_textbox.Text = Value_or_empty(path, 2);
			Mode_combobox.SelectedIndex = CMD_textfile_read(path, 4) == "0" ? 0 : -1;
			Flash_io_combobox.SelectedIndex = CMD_textfile_read(path, 6) == "0" ? 0 : -1;
			Flash_offset_textbox.Text = Value_or_empty(path, 8);
			Erase_chip_radio.IsChecked = CMD_textfile_read(path, 12) != "0";
			Erase_sector_radio.IsChecked = CMD_textfile_read(path, 12) == "0";
			Sector_offset_textbox.Text = Value_or_empty(path, 14);
			Sector_length_textbox.Text = Value_or_empty(path, 16);
			Baudrate_textbox.Text = Value_or_empty(path, 18);
			Hash_verify_checkbox.IsChecked = CMD_textfile_read(path, 20) == "1";
			Chip_erase_checkbox.IsChecked = CMD_textfile_read(path, 22) == "1";
			Keep_sys_data_checkbox.IsChecked = CMD_textfile_read(path, 24) == "1";
		}

		private string Value_or_empty(string path, int pos)
		{
			string value = CMD_textfile_read(path, pos);
			return value == "None" ? "" : value;
		}

		private string Save_settings()
		{
			string port = Port_combobox.SelectedItem as string;
			if (port == null)
			{
				MessageBox.Show("Please scan and choose a device port.");
				return null;
			}
			string path = Setting_path_of(port);
			if (File.Exists(path) == false)
			{
				Create_setting_txtfile(path);
			}
			CMD_textfile_update(Or_none(Image_textbox.Text), path, 2);
			CMD_textfile_update(File.Exists(Image_textbox.Text) ? new FileInfo(Image_textbox.Text).Length.ToString() : "None", path, 10);
			CMD_textfile_update(Mode_combobox.SelectedIndex == 0 ? "0" : "None", path, 4);
			CMD_textfile_update(Flash_io_combobox.SelectedIndex == 0 ? "0" : "None", path, 6);
			CMD_textfile_update(Or_none(Flash_offset_textbox.Text), path, 8);
			CMD_textfile_update(Erase_sector_radio.IsChecked == true ? "0" : "1", path, 12);
			CMD_textfile_update(Or_none(Sector_offset_textbox.Text), path, 14);
			CMD_textfile_update(Or_none(Sector_length_textbox.Text), path, 16);
			CMD_textfile_update(Or_none(Baudrate_textbox.Text), path, 18);
			CMD_textfile_update(Hash_verify_checkbox.IsChecked == true ? "1" : "0", path, 20);
			CMD_textfile_update(Chip_erase_checkbox.IsChecked == true ? "1" : "0", path, 22);
			CMD_textfile_update(Keep_sys_data_checkbox.IsChecked == true ? "1" : "0", path, 24);
			set_setting_path(path);
			return port;
		}

		private static string Or_none(string value)
		{
			return string.IsNullOrWhiteSpace(value) ? "None" : value.Trim();
		}

		private void Browse_button_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog { Filter = "Image (*.bin)|*.bin" };
			if (dialog.ShowDialog(this) == true)
			{
				Image_textbox.Text = dialog.FileName;
			}
		}

		private void Erase_button_Click(object sender, RoutedEventArgs e)
		{
			string port = Save_settings();
			if (port == null)
			{
				return;
			}
			Set_busy(true);
			Task.Run(() => CMD_erase(port)).ContinueWith(t => Dispatcher.BeginInvoke(new Action(() => Set_busy(false))));
		}

		private void Download_button_Click(object sender, RoutedEventArgs e)
		{
			string port = Save_settings();
			if (port == null)
			{
				return;
			}
			Set_busy(true);
			Download_progressbar.Value = 0;
			CMD_download(port);
			// Follows the download the way the command line does: until CMD_count reaches 99 or
			// CMD_if_downloadable drops to 0.
			download_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
			download_timer.Tick += (s, a) =>
			{
				Download_progressbar.Value = CMD_count + 1;
				if (CMD_count + 1 == 100 || CMD_if_downloadable == 0)
				{
					download_timer.Stop();
					Set_busy(false);
				}
			};
			download_timer.Start();
		}

		private void Set_busy(bool busy)
		{
			Erase_button.IsEnabled = !busy;
			Download_button.IsEnabled = !busy;
		}
	}
}
