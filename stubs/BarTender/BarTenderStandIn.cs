// Stand-in for the BarTender label application (a host program reached through COM that can't be had here).
// `new BarTender.Application()` creates BtApplication. A .btw template is a text file: each line `Name=Value` is
// a named sub string, a line that begins with `<` is a database connection (its XML configuration text).
// PrintOut appends the label (the printer's name, then every sub string as `Name=Value`) to the template's
// .prn file beside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BarTender.StandIn
{
    public class BtApplication : Application
    {
        readonly BtFormats formats = new BtFormats();

        public Formats Formats { get { return formats; } }

        // Printing is done before PrintOut returns.
        public bool IsPrinting { get { return false; } }

        /// <summary>
        /// SaveChanges is ignored and no host process is stopped: unlike BarTender, where Quit ends
        /// the application, this only forgets the open formats.
        /// </summary>
        public void Quit(BtSaveOptions SaveChanges = BtSaveOptions.btPromptSave)
        {
            formats.List.Clear();
        }
    }

    public class BtFormats : Formats
    {
        public readonly List<BtFormat> List = new List<BtFormat>();

        public Format Open(string FileName, bool CloseOutFirstFormat = false, string UsePrinter = "")
        {
            var format = new BtFormat(this, FileName);
            if (CloseOutFirstFormat && List.Count > 0)
                List.RemoveAt(0);
            if (!string.IsNullOrEmpty(UsePrinter))
                format.Printer = UsePrinter;
            List.Add(format);
            return format;
        }

        public IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }
    }

    public class BtFormat : Format
    {
        readonly BtFormats owner;
        readonly string fileName;
        readonly BtNamedSubStrings subStrings = new BtNamedSubStrings();
        readonly BtDatabases databases = new BtDatabases();
        readonly BtPrintSetup printSetup = new BtPrintSetup();

        public BtFormat(BtFormats owner, string fileName)
        {
            this.owner = owner;
            this.fileName = fileName;
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (Exception ex)
            {
                throw new COMException(ex.Message);
            }
            foreach (var line in lines.Where(l => l.Trim() != ""))
            {
                if (line.StartsWith("<"))
                    databases.Configurations.Add(line);
                else if (line.Contains("="))
                    subStrings.List.Add(new BtSubString(line.Substring(0, line.IndexOf('=')), line.Substring(line.IndexOf('=') + 1)));
                else
                    throw new COMException("not a label template: " + fileName);
            }
        }

        public bool AutoPrintAgain { get; set; }
        public string Printer { get; set; } = "";
        public NamedSubStrings NamedSubStrings { get { return subStrings; } }
        public Databases Databases { get { return databases; } }
        public PrintSetup PrintSetup { get { return printSetup; } }

        /// <summary>
        /// SaveChanges is ignored here and the template file is never written, unlike BarTender,
        /// where this option decides whether the format is saved.
        /// </summary>
        public void Close(BtSaveOptions SaveChanges = BtSaveOptions.btPromptSave)
        {
            owner.List.Remove(this);
        }

        /// <summary>
        /// Unlike BarTender, which sends the job to a printer, both window flags are ignored here
        /// and the result is always 0.
        /// </summary>
        public int PrintOut(bool ShowStatusWindow = false, bool ShowPrintDialog = false)
        {
            var label = new List<string> { "# printer: " + Printer };
            label.AddRange(subStrings.List.Select(s => s.Name + "=" + s.Value));
            label.Add("");
            File.AppendAllLines(Path.ChangeExtension(fileName, ".prn"), label);
            return 0;
        }

        public void SetNamedSubStringValue(string SubStringName, string Value)
        {
            var subString = subStrings.List.FirstOrDefault(s => s.Name == SubStringName);
            if (subString == null)
                throw new COMException("no sub string named " + SubStringName);
            subString.Value = Value;
        }
    }

    public class BtNamedSubStrings : NamedSubStrings
    {
        public readonly List<BtSubString> List = new List<BtSubString>();

        public int Count { get { return List.Count; } }

        // A number is a 1-based index, a string a name.
        public SubString Item(ref object Index)
        {
            var name = Index as string;
            var subString = name != null ? List.FirstOrDefault(s => s.Name == name) : List.ElementAtOrDefault(Convert.ToInt32(Index) - 1);
            if (subString == null)
                throw new COMException("no sub string " + Index);
            return subString;
        }
    }

    public class BtSubString : SubString
    {
        public BtSubString(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public string Value { get; set; }
        /// <summary>
        /// Always screen data in this stub, whatever the template line holds, while BarTender
        /// reports each sub string's own source type.
        /// </summary>
        public BtSubStringType Type { get { return BtSubStringType.btSubStringScreenData; } }
    }

    public class BtDatabases : Databases
    {
        public readonly List<string> Configurations = new List<string>();

        public int Count { get { return Configurations.Count; } }
        public string Configuration { get { return string.Join("", Configurations); } }
    }

    public class BtPrintSetup : PrintSetup
    {
        public bool AutoPrintAgain { get; set; }
    }
}
