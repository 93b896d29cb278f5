namespace VelraLin
{
    using System;

    /// <summary>
    /// The file path helper.
    /// </summary>
    internal class FilePathHelper
    {
        /// <summary>
        /// The plug path.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string PlugPath()
        {
            // Resolved against the process working directory, not the executable folder, so a
            // launcher that starts the station from another directory reads and writes a different
            // plug-in record file.
            return System.IO.Path.Combine(Environment.CurrentDirectory, "CalrebexRFpluginfos.json");
        }

        /// <summary>
        /// The orgin save path.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string OrginSavePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Calrebex\\TYRF";
        }

        /// <summary>
        /// The instrument rf test dll path.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string InstrumentRFTestDllPath()
        {
            // The instrument test module is expected next to the working directory;
            // InitRFTestEnvironment reads this file's bytes directly and fails if it is absent.
            return System.IO.Path.Combine(Environment.CurrentDirectory, "InstrumentRFTest.dll");
        }

        /// <summary>
        /// The itest custom package record path.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public static string ItestCustomPackageRecordPath()
        {
            // Written by the custom package download in CheckRFVersion and read back straight
            // after it, so both steps must resolve to the same working directory.
            return System.IO.Path.Combine(Environment.CurrentDirectory, "ItestCustomChipPlatform.xml");
        }
    }
}
