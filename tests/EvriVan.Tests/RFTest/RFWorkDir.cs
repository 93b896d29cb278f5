using System;
using System.Collections.Generic;
using System.IO;
using EldaVex;

namespace EvriVan.Tests.RFTest
{
    /// <summary>
    /// A fresh working directory holding InstrumentRFTest.dll (the stand-in), made current for one test.
    /// </summary>
    sealed class RFWorkDir : IDisposable
    {
        readonly string old = Environment.CurrentDirectory;
        public string Dir { get; } = Path.Combine(Path.GetTempPath(), "rf" + Guid.NewGuid().ToString("N"));

        public RFWorkDir()
        {
            Directory.CreateDirectory(Dir);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "InstrumentRFTest.dll"), Path.Combine(Dir, "InstrumentRFTest.dll"));
            Environment.CurrentDirectory = Dir;
        }

        /// <summary>The station settings as 008 hands them over: COM60 on RF1, COM61 on RF2.</summary>
        public static InitRFPara Para() => new InitRFPara
        {
            SelectedTestMode = RFTestMode.FPGAMode, IsCloud = true, InstrumentIP = "127.0.0.1", InstrumentSN = "IQ-0001",
            ProductModel = "WB3S", GoldPlateSN = "X-WB3S-01", ChipPlatform = "BK7231N", ChipType = TestObject.NotGoldPlate, ForceRF = "0",
            RFport2ComList = new List<RFport2Com> { new RFport2Com { COMnum = "COM60", RFport = "RF1" }, new RFport2Com { COMnum = "COM61", RFport = "RF2" } },
        };

        public void Dispose()
        {
            Environment.CurrentDirectory = old;
            Directory.Delete(Dir, true);
        }
    }
}
