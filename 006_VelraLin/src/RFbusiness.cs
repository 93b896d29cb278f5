/*
 * Checks for and installs updates to RF test plugins, then drives a test DLL that is loaded at run
 * time and called only through reflection. CheckRFVersion makes sure the local plugin JSON file is
 * usable and asks the updater for available versions. It stores the updater and the version list,
 * filtered by test mode, for DoupdateTask to use. InitRFTestEnvironment loads the assembly and
 * creates the instance. It also sets the type and instance that every later wrapper method needs.
 * Each wrapper looks up one method by name, invokes it and copies any by-ref results back from the
 * argument array.
 */
namespace VelraLin
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    using Newtonsoft.Json;

    using CalrebexCloudIfLib;

    using EldaVex;

    using CalrebexRFupdate;

    using VelraLin.Helpers;

    /// <summary>
    /// The rf business.
    /// </summary>
    public class RFbusiness
    {
        /// <summary>
        /// Gets or sets the updater.
        /// </summary>
        private RFupdate updater { get; set; }

        /// <summary>
        /// Gets or sets the response version list.
        /// </summary>
        private List<SoftwareVerUpgradeRspParas> responseVersionList { get; set; }

        /// <summary>
        /// Gets or sets the instance.
        /// </summary>
        private object Instance { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        private Type type { get; set; }

        /// <summary>
        /// Gets or sets the assembly buffer.
        /// </summary>
        private byte[] assemblyBuf { get; set; }

        /// <summary>
        /// The check rf version.
        /// </summary>
        /// <param name="SelectedTestMode">
        /// The selected test mode.
        /// </param>
        /// <param name="ChipPlatForm">
        /// The chip platform.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool CheckRFVersion(RFTestMode SelectedTestMode,string ChipPlatForm)
        {
            // Stays false unless the filtered version list below ends up non-empty; an exception
            // anywhere in the try block is printed and also yields false.
            var result = false;
            try
            {
                // A new updater is made on every call, and DoupdateTask later uses this instance
                // together with responseVersionList, so this method must run first.
                this.updater = new RFupdate();

                // 下载custom插件
                if (SelectedTestMode.Equals(RFTestMode.ITestMode))
                {
                    // ITest mode first downloads the custom package, then reads the chip platform
                    // record file right after that call.
                    this.updater.DownloadItestCustomPackage("ItestCustomChipPlatform");
                    var config = Functions.ReadConfig<ItestCustomChipPlatform>(FilePathHelper.ItestCustomPackageRecordPath());
                    // When no platform has exactly this name, Find returns null and control skips
                    // this block, falling through to the general version check below.
                    var customplatform = config.ChipPlatformCollections.Find(p => p.Name == ChipPlatForm);
                    if(customplatform!=null)
                    {
                        // The plugin JSON is repaired before use. A missing file gets a freshly
                        // serialized template. A file that deserializes to null, or whose list
                        // does not hold exactly 15 entries, is deleted and replaced by the
                        // template; for example, a file with 14 entries is rebuilt.
                        if (File.Exists(FilePathHelper.PlugPath()))
                        {
                            var plugjsonlist = Functions.JsontoModel<List<PlugModelsingle>>(FilePathHelper.PlugPath());
                            if (plugjsonlist == null)
                            {
                                // The file is deleted before the template is written, so no part
                                // of the old content stays behind.
                                File.Delete(FilePathHelper.PlugPath());
                                var modelobj = Functions.CreateTemplateJsonStr();
                                string json = JsonConvert.SerializeObject(modelobj);
                                Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                            }
                            else
                            {
                                // Any entry count other than 15, whether higher or lower, triggers
                                // the same rebuild as a null result.
                                if (plugjsonlist.Count != 15)
                                {
                                    File.Delete(FilePathHelper.PlugPath());
                                    var modelobj = Functions.CreateTemplateJsonStr();
                                    string json = JsonConvert.SerializeObject(modelobj);
                                    Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                                }

                             }
                        }
                        else
                        {
                            var modelobj = Functions.CreateTemplateJsonStr();
                            string json = JsonConvert.SerializeObject(modelobj);
                            Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                        }

                        // The file is read again here because the steps above may have just
                        // rewritten it.
                        var datajsonlist = Functions.JsontoModel<List<PlugModelsingle>>(FilePathHelper.PlugPath());
                        // The custom entry is found by its VersionDescription, not by its name.
                        var itestpackage = datajsonlist.Find(p => p.VersionDescription.Equals("Calrebex.RF.Itest.Custom"));
                        // The entry is rewritten only when its FullName differs from the
                        // platform's package. When they already match, the file is left untouched.
                        if (!itestpackage.FullName.Equals(customplatform.Package))
                        {
                            // FullName, Name and the first PlugInfos element all take the package
                            // name, and both versions are set to "1.1.0". The whole list is then
                            // written back, so the version check below reads the changed entry.
                            itestpackage.FullName = customplatform.Package;
                            itestpackage.Name = customplatform.Package;
                            itestpackage.Version = "1.1.0";

                            itestpackage.PlugInfos[0].Name = customplatform.Package;
                            itestpackage.PlugInfos[0].TypeName = customplatform.Package;
                            itestpackage.PlugInfos[0].Version = "1.1.0";
                            // The complete list is serialized, not just the changed entry, so the
                            // file keeps all its other entries.
                            string json = JsonConvert.SerializeObject(datajsonlist);
                            Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                        }

                        var testcaption = "Calrebex.RF.Itest.Custom";
                        // This call passes the custom caption, while the general path passes an
                        // empty string. The result is stored in the field that DoupdateTask later
                        // uses.
                        this.responseVersionList = this.updater.CheckVertion(FilePathHelper.PlugPath(), testcaption);
                        if (this.responseVersionList.Count > 0)
                        {
                            // The ITest custom path returns here and never reaches the per-mode
                            // filtering below.
                            return true;
                        }

                        return false;
                    }
                }

                // This repeats the same plugin file repair as the custom path: a missing file gets
                // a template, and a null or wrongly sized list is replaced by one.
                if (File.Exists(FilePathHelper.PlugPath()))
                {
                    var plugjsonlist = Functions.JsontoModel<List<PlugModelsingle>>(FilePathHelper.PlugPath());
                    if (plugjsonlist == null)
                    {
                        File.Delete(FilePathHelper.PlugPath());
                        var modelobj = Functions.CreateTemplateJsonStr();
                        string json = JsonConvert.SerializeObject(modelobj);
                        Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                    }
                    else
                    {
                        if (plugjsonlist.Count != 15)
                        {
                            File.Delete(FilePathHelper.PlugPath());
                            var modelobj = Functions.CreateTemplateJsonStr();
                            string json = JsonConvert.SerializeObject(modelobj);
                            Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                        }
                    }
                }
                else
                {
                    var modelobj = Functions.CreateTemplateJsonStr();
                    string json = JsonConvert.SerializeObject(modelobj);
                    Functions.writeJsonFile(FilePathHelper.PlugPath(), json);
                }

                // The empty caption is what separates this request from the custom one above; the
                // list it returns is then narrowed by test mode.
                this.responseVersionList = this.updater.CheckVertion(FilePathHelper.PlugPath(), "");
                if (this.responseVersionList.Count > 0)
                {
                    // Each case removes every package whose first file name contains any listed
                    // substring. This uses a case-sensitive Contains on fileList[0] only, so a
                    // name that holds both a kept and a removed token is dropped. A mode that
                    // matches none of these cases leaves the list unfiltered.
                    switch (SelectedTestMode)
                    {
                        case RFTestMode.FPGAMode:
                            // FPGAMode removes every family except names containing "IQ". For
                            // example, a name containing only "IQ" survives, while one containing
                            // "IQ" and "Beken" is removed.
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // This case is reached in ITest mode only when no matching custom platform
                        // was found. Names containing "Itest" are kept.
                        case RFTestMode.ITestMode:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // CW removes every family in this list except "Welzek".
                        case RFTestMode.CW:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // This case removes all the listed families, "CMW" included. Names
                        // containing "LitePointxstream" and none of the listed tokens are what
                        // remain.
                        case RFTestMode.CMW500GSMode:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // RFTestCMB removes every family in this list except "Beken".
                        case RFTestMode.RFTestCMB:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // WifiRFGold removes every family in this list except "Silicon".
                        case RFTestMode.WifiRFGold:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // This mode keeps CalrebexMode packages and removes all other instrument
                        // families.
                        case RFTestMode.PinCaliMode:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CMW"));
                            break;
                        // ITestCustomMode removes every family in this list except "CMW".
                        case RFTestMode.ITestCustomMode:
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("IQ"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Itest"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Welzek"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Silicon"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("LitePointxstream"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("Beken"));
                            responseVersionList.RemoveAll(p => p.result.fileList[0].name.Contains("CalrebexMode"));
                            break;


                    }
                    // True is reported only if filtering left at least one package; an unfiltered
                    // empty list also leaves the result false.
                    if (this.responseVersionList.Count > 0)
                    {
                        result= true;
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                // The exception is only printed, so callers see the same false result as when no
                // update is available.
                Console.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The doupdate task.
        /// </summary>
        public void DoupdateTask()
        {
            // 1. 关闭所有相关进程

            // 关闭rf服务相关进程
            this.KillProcess("WLAN TCP Server");
            // KillProcess matches exact process names, so each of these stops every running
            // instance with that name.
            this.KillProcess("FWServer_gf");

            this.KillProcess("FWServer");
            this.KillProcess("LitePointConnectivityServer");

            // A single snapshot of all running processes is taken here and reused by the second
            // loop further down. Any process started after this point is not in it.
            Process[] ps = Process.GetProcesses();
            foreach (Process p in ps)
            {
                // Unlike KillProcess, this check is a substring match on the name, and the break
                // means only the first matching process in the snapshot is killed.
                if (p.ProcessName.Contains("CalreBex_WiFi_RF_Test_Tool"))
                {
                    p.Kill();
                    break;
                }
            }

            // 1.4.1之前的RF服务相关进程
            this.KillProcess("SocketServer_Welzek");
            // These calls run in sequence. If any Kill call throws, DoupdateTask stops and the
            // update below does not run, because nothing here catches the exception.
            this.KillProcess("SmartStudio");

            // The second loop walks the same earlier snapshot and again stops after the first
            // process whose name contains the text.
            foreach (Process p in ps)
            {
                if (p.ProcessName.Contains("Beken Auto Test"))
                {
                    p.Kill();
                    break;
                }
            }

            // More exact-name kills. Every process the update may touch is stopped before any
            // download starts.
            this.KillProcess("cal_python_script_multi_4_nostop");
            this.KillProcess("CALREBEX_BK7231U_RFtest_1to8");
                //1.2.3 Itest Custom Mode新增
                this.KillProcess("TYRFTCPServer");
            

            // 2. 下载文件
            this.updater.UpdateTask(this.responseVersionList);
        }

        /// <summary>
        /// The kill process.
        /// </summary>
        /// <param name="exename">
        /// The exename.
        /// </param>
        private void KillProcess(string exename)
        {
            // GetProcessesByName takes the name without the ".exe" extension and returns an empty
            // array when nothing matches, so a name that is not running does nothing.
            Process[] ps = Process.GetProcessesByName(exename);
            foreach (Process p in ps)
            {
                // Kill is not followed by any wait, so a process may still be shutting down when
                // the next step runs.
                p.Kill();
            }
        }

        /// <summary>
        /// The init rf test environment.
        /// </summary>
        /// <param name="initRFPara">
        /// The init rf para.
        /// </param>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="error">
        /// The error.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        /// <exception cref="Exception">
        /// </exception>
        public int InitRFTestEnvironment(InitRFPara initRFPara, ref string errorcode, ref string error)
        {
            // No exception is caught in this method. A missing DLL, a missing type or a missing
            // property name reaches the caller as an exception instead of a return code.
            var result = 0;
            // The DLL is read into memory first and then loaded from those bytes. The loaded
            // assembly therefore does not keep the file on disk open, so the file can be replaced
            // later.
            this.assemblyBuf = File.ReadAllBytes(FilePathHelper.InstrumentRFTestDllPath());
            var tmpassembly = System.Reflection.Assembly.Load(this.assemblyBuf);
            // The stored Type is what every other wrapper uses to look up methods. Those wrappers
            // fail until this method has run successfully.
            this.type = tmpassembly.GetType("InstrumentRFTest.InstrumentRF");
            // CreateInstance uses the type's parameterless constructor. The stored instance is the
            // single object that all later invocations act on.
            var instance = tmpassembly.CreateInstance("InstrumentRFTest.InstrumentRF");
            this.Instance = instance;
            // Each property is found by its exact, case-sensitive name. If GetProperty finds no
            // such name it returns null, and the following SetValue call then throws.
            this.Instance.GetType().GetProperty("IsCloud").SetValue(instance, initRFPara.IsCloud);
            this.Instance.GetType().GetProperty("TestMode").SetValue(instance, initRFPara.SelectedTestMode);

            this.Instance.GetType().GetProperty("LoginUrl").SetValue(instance, initRFPara.loginurltmp);
            this.Instance.GetType().GetProperty("SftVersion").SetValue(instance, initRFPara.sftversiontmp);

            this.Instance.GetType().GetProperty("ChipType").SetValue(instance, initRFPara.ChipType);
            this.Instance.GetType().GetProperty("InstrumentIPaddress").SetValue(instance, initRFPara.InstrumentIP);
            this.Instance.GetType().GetProperty("InstrumentSN").SetValue(instance, initRFPara.InstrumentSN);

            // 1.2.3 ICustom TCP
            this.Instance.GetType().GetProperty("ItestTCPServerPort").SetValue(instance, initRFPara.ItestTCPServerPort);

            // This property name is lowercase on the target type, so the lookup string must match
            // that exact casing.
            this.Instance.GetType().GetProperty("productmodel").SetValue(instance, initRFPara.ProductModel);
            this.Instance.GetType().GetProperty("GoldPlateSN").SetValue(instance, initRFPara.GoldPlateSN);
            this.Instance.GetType().GetProperty("TestEquipment").SetValue(instance, initRFPara.Equipment);

            this.Instance.GetType().GetProperty("ChipPlatform").SetValue(instance, initRFPara.ChipPlatform);

            // 1.2.4 支持数组
            this.Instance.GetType().GetProperty("RFport2ComList").SetValue(instance, initRFPara.RFport2ComList);

            // All properties are set before the init method is invoked, because the method reads
            // this configured state from the instance.
            this.Instance.GetType().GetProperty("ForceRF").SetValue(instance, initRFPara.ForceRF); // 1.4

            // Reflection calls take their arguments in an object array, and this array is where
            // the callee's by-ref values come back.
            var method = this.type.GetMethod("CalrebexInitRFTestEnvironment");
            // The array order must match the target method's signature: error code first, then
            // message.
            object[] parameters = { errorcode, error };
            result = (int)method.Invoke(instance, parameters);

            // The values written by the invoked method are read back from the array slots and
            // passed out through this method's ref parameters.
            errorcode = (string)parameters[0];
            error = (string)parameters[1];
            return result;
        }

        /// <summary>
        /// The test ended.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int TestEnded()
        {
            try
            {
                var result = 0;

                // If init never ran, the type is null here. That exception, like any failure
                // inside the target, is caught and reported as 1.
                var method = this.type.GetMethod("CalrebexRFTestEnded");
                result = (int)method.Invoke(this.Instance, null);
                return result;
            }
            catch (Exception)
            {
                // A failure returns 1, which differs from whatever success value the target method
                // returns.
                return 1;
            }
        }

        /// <summary>
        /// The do rf_test.
        /// </summary>
        /// <param name="Comname">
        /// The comname.
        /// </param>
        /// <param name="ch">
        /// The ch.
        /// </param>
        /// <param name="PlatFormName">
        /// The plat form name.
        /// </param>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int Do_RF_test(string Comname, int ch, string PlatFormName, ref string errorcode, ref string errormsg)
        {
            var result = 0;

            // The name lookup fails with an exception if InitRFTestEnvironment has not set the
            // type first.
            var method = this.type.GetMethod("CalrebexDo_RF_test");
            // The port name, channel and platform come first, followed by the two by-ref strings
            // at indexes 3 and 4.
            object[] parameters = { Comname, ch, PlatFormName, errorcode, errormsg };
            result = (int)method.Invoke(this.Instance, parameters);

            // The by-ref results are taken from indexes 3 and 4 of the argument array, which match
            // their position in the target method's signature.
            errorcode = (string)parameters[3];
            errormsg = (string)parameters[4];
            return result;
        }

        /// <summary>
        /// The line loss calibration.
        /// </summary>
        /// <param name="Comname">
        /// The comname.
        /// </param>
        /// <param name="ch">
        /// The ch.
        /// </param>
        /// <param name="PlatFormName">
        /// The plat form name.
        /// </param>
        /// <param name="LineLoss">
        /// The line loss.
        /// </param>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int LineLossCalibration(
            string Comname,
            int ch,
            string PlatFormName,
            ref WIFI2_4LineLoss LineLoss,
            ref string errorcode,
            ref string errormsg)
        {
            var result = 0;

            // Line loss values are calibrated on the shared instance that InitRFTestEnvironment
            // configured.
            var method = this.type.GetMethod("CalrebexLineLossCalibration");
            // The line loss value goes in at index 3 and is read back from the same slot after the
            // call.
            object[] parameters = { Comname, ch, PlatFormName, LineLoss, errorcode, errormsg };
            result = (int)method.Invoke(this.Instance, parameters);

            // The updated line loss is cast back from the array before the two strings at indexes
            // 4 and 5.
            LineLoss = (WIFI2_4LineLoss)parameters[3];
            errorcode = (string)parameters[4];
            errormsg = (string)parameters[5];
            return result;
        }

        /// <summary>
        /// 从云端获取校准点
        /// </summary>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetStandardfromCloud(ref string errorcode, ref string errormsg)
        {
            var result = 0;

            // This is called the same way as the other wrappers: the two by-ref strings sit at
            // indexes 0 and 1.
            var method = this.type.GetMethod("CalrebexGetStandardfromCloud");
            object[] parameters = { errorcode, errormsg };
            result = (int)method.Invoke(this.Instance, parameters);

            // The error details are copied back from the array after the call, so the caller sees
            // what the target wrote.
            errorcode = (string)parameters[0];
            errormsg = (string)parameters[1];
            return result;
        }

        /// <summary>
        /// 从云端获取线损档位文件
        /// </summary>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int GetLineLossFile(ref string errorcode, ref string errormsg)
        {
            var result = 0;

            // The invocation has the same shape as GetStandardfromCloud; only the target method
            // name differs.
            var method = this.type.GetMethod("CalrebexGetLineLossFile");
            object[] parameters = { errorcode, errormsg };
            result = (int)method.Invoke(this.Instance, parameters);

            // The array slots hold the values written by the target method and are copied into the
            // ref parameters here.
            errorcode = (string)parameters[0];
            errormsg = (string)parameters[1];
            return result;
        }

        /// <summary>
        /// The rf connect device.
        /// </summary>
        /// <param name="errorcode">
        /// The errorcode.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public int ConnectDevice(ref string errorcode, ref string errormsg)
        {
            var result = 0;

            // The exposed method name differs from the target name, which carries the RF prefix,
            // so the lookup string must stay as written.
            var method = this.type.GetMethod("CalrebexRFConnectDevice");
            object[] parameters = { errorcode, errormsg };
            result = (int)method.Invoke(this.Instance, parameters);

            // The output strings come from indexes 0 and 1, in the order they were placed in the
            // array.
            errorcode = (string)parameters[0];
            errormsg = (string)parameters[1];
            return result;
        }

        // 记录测试结果的相关函数
        /// <summary>
        /// The init cloud log param.
        /// </summary>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="ManufacturerModel">
        /// The manufacturer model.
        /// </param>
        /// <param name="GoldPlateSN">
        /// The gold plate sn.
        /// </param>
        /// <param name="CH">
        /// The c h.
        /// </param>
        /// <param name="OrderCode">
        /// The order code.
        /// </param>
        /// <param name="Sn">
        /// The sn.
        /// </param>
        /// <param name="errormsg">
        /// The errormsg.
        /// </param>
        /// <returns>
        /// The <see cref="LogRFtest"/>.
        /// </returns>
        public LogRFtest InitCloudLogParam(
            string state,
            string ManufacturerModel,
            string GoldPlateSN,
            int CH,
            string OrderCode,
            string Sn,
            string errormsg)
        {
            // Nothing is copied back from the array here: errormsg is passed by value, and the
            // only output is the returned object.
            var method = this.type.GetMethod("CalrebexInitCloudLogParam");

            // The seven arguments are placed in signature order, with CH boxed as an int.
            object[] parameters = { state, ManufacturerModel, GoldPlateSN, CH, OrderCode, Sn, errormsg };
            // The returned object is cast directly, so it must be exactly this type or the cast
            // throws.
            var result = (LogRFtest)method.Invoke(this.Instance, parameters);

            return result;
        }

        /// <summary>
        /// The get rf process data.
        /// </summary>
        /// <param name="RFport">
        /// The rf port.
        /// </param>
        /// <returns>
        /// The <see cref="TotalRFTestResultData"/>.
        /// </returns>
        public TotalRFTestResultData GetRFProcessData(int RFport)
        {
            // The same method name is looked up on every call, and no cached method is kept
            // between calls.
            var method = this.type.GetMethod("CalrebexGetRFProcessData");

            object[] parameters = { RFport };
            // The port number is boxed into the argument array. The result is cast to the
            // aggregate type, and a null return stays null.
            var result = (TotalRFTestResultData)method.Invoke(this.Instance, parameters);

            return result;
        }
    }
}
