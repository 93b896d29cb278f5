/*
 * Turns JSON or XML text from disk into typed objects, writes JSON text back to a file, and builds
 * a default list of plug-in records in memory for use when the main file is missing. JsontoModel
 * and DESerializer catch every exception and return null, so a null result can mean a missing
 * file, a locked file or unparsable text. ReadConfig opens the file itself with no exception
 * handling and then hands the text to DESerializer, so a missing file throws there while bad XML
 * still comes back as null. CreateTemplateJsonStr only builds objects and does no file I/O itself.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace VelraLin.Helpers
{
    /// <summary>
    /// 功能：json 连接
    /// </summary>
    internal class Functions
    {
        #region Json数据连接
        /// <summary>
        /// json 文件读取
        /// </summary>
        /// <param name="path">路径</param>
        public static T JsontoModel<T>(string path) where T : class
        {
            // Every failure, whether the file is absent, unreadable or holds JSON that does not
            // fit T, ends in the catch below. The caller then gets null with no exception and no
            // way to tell these causes apart.
            try
            {
                // FileMode.Open requires the file to exist; otherwise FileNotFoundException is
                // raised and turned into null. This FileStream constructor asks for read/write
                // access, so a read-only file or one held open by another process also ends as
                // null even though it is only read.
                using (FileStream fileStream = new FileStream(path, FileMode.Open))
                using (StreamReader streamReader = new StreamReader(fileStream))

                {
                    // The whole file is read into one string before parsing, so memory use grows
                    // with file size. StreamReader detects a byte-order mark and otherwise decodes
                    // as UTF-8.
                    T txt = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(streamReader.ReadToEnd());
                    // The using blocks dispose both objects on exit anyway. These explicit Close
                    // calls run first, which makes the later disposal a no-op; removing them
                    // changes nothing.
                    streamReader.Close();
                    fileStream.Close();
                    return txt;
                }

            }
            catch
            {
                // Returning null rather than rethrowing makes a missing main file and a corrupt
                // one look the same to callers.
                return null;
            }
        }
        /// <summary>
        /// 写主文件
        /// </summary>
        public static void writeJsonFile(string path, string jsonConents)
        {
            // Creates the file or overwrites it in full, writing UTF-8 with no byte-order mark. No
            // exception is caught here, so a missing directory or a denied write propagates to the
            // caller.
            File.WriteAllText(path, jsonConents);
        }
        /// <summary>
        /// 当时愿文件缺失时生成模板文件使用
        /// </summary>
        public static System.Collections.Generic.List<CalrebexRFupdate.PlugModelsingle> CreateTemplateJsonStr()
        {
            // A new list is built on every call, so callers may change it without affecting later
            // calls. Each entry below follows one pattern: a group record with identical Name and
            // FullName, version "1.1.0", empty description and remark, and exactly one PlugInfo
            // whose Name and TypeName repeat the group name, plus its own folder path.
            System.Collections.Generic.List<CalrebexRFupdate.PlugModelsingle> plugModelsingles = new System.Collections.Generic.List<CalrebexRFupdate.PlugModelsingle>();
            // One variable is reused for every entry. Each block assigns a new instance before
            // setting fields, so entries already added to the list are not altered. Setting fields
            // without that new assignment would overwrite the previous entry in place.
            CalrebexRFupdate.PlugModelsingle plugModelsingle;

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Itest.Inactivity";
            plugModelsingle.FullName = "Calrebex.RF.Itest.Inactivity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            // PlugInfos must hold a fresh list before Add is called. Otherwise Add would hit a
            // null reference, unless the type's constructor sets the list, which is not shown
            // here.
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            // Declared once here and reassigned with a new instance in each later block, for the
            // same reason as plugModelsingle above.
            CalrebexRFupdate.PlugInfo plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Itest.Inactivity";
            // In C# source "\\Itest\\" is the text \Itest\ at run time. All paths in this template
            // begin and end with one backslash.
            plugInfo.Path = "\\Itest\\";
            plugInfo.TypeName = "Calrebex.RF.Itest.Inactivity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Activity";
            plugModelsingle.FullName = "Calrebex.RF.Activity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Activity";
            // This entry's path is a single backslash with no folder name, unlike every other
            // entry in the template.
            plugInfo.Path = "\\";
            plugInfo.TypeName = "Calrebex.RF.Activity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.IQ.Activity";
            plugModelsingle.FullName = "Calrebex.RF.IQ.Activity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.IQ.Activity";
            // Several entries share this same folder path. They differ only by name and type name,
            // so nothing here treats the path as unique.
            plugInfo.Path = "\\LitePoint\\";
            plugInfo.TypeName = "Calrebex.RF.IQ.Activity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.IQ.Base";
            plugModelsingle.FullName = "Calrebex.RF.IQ.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.IQ.Base";
            plugInfo.Path = "\\LitePoint\\";
            plugInfo.TypeName = "Calrebex.RF.IQ.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.IQ.Inactivity";
            plugModelsingle.FullName = "Calrebex.RF.IQ.Inactivity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.IQ.Inactivity";
            // Third entry under the same folder as the two before it, confirming that paths repeat
            // across entries.
            plugInfo.Path = "\\LitePoint\\";
            plugInfo.TypeName = "Calrebex.RF.IQ.Inactivity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Itest.Activity";
            plugModelsingle.FullName = "Calrebex.RF.Itest.Activity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Itest.Activity";
            plugInfo.Path = "\\Itest\\";
            plugInfo.TypeName = "Calrebex.RF.Itest.Activity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Itest.Base";
            plugModelsingle.FullName = "Calrebex.RF.Itest.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Itest.Base";
            plugInfo.Path = "\\Itest\\";
            plugInfo.TypeName = "Calrebex.RF.Itest.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Welzek.Base";
            plugModelsingle.FullName = "Calrebex.RF.Welzek.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Welzek.Base";
            // Each entry's Version equals its PlugInfo's Version. Both are "1.1.0" for every entry
            // in this method.
            plugInfo.Path = "\\Welzek\\";
            plugInfo.TypeName = "Calrebex.RF.Welzek.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.LitePointxstream.Base";
            plugModelsingle.FullName = "Calrebex.RF.LitePointxstream.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.LitePointxstream.Base";
            // Two consecutive entries share this folder and differ only in their last name
            // segment.
            plugInfo.Path = "\\IQxstream\\";
            plugInfo.TypeName = "Calrebex.RF.LitePointxstream.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.LitePointxstream.Inactivity";
            plugModelsingle.FullName = "Calrebex.RF.LitePointxstream.Inactivity";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.LitePointxstream.Inactivity";
            plugInfo.Path = "\\IQxstream\\";
            plugInfo.TypeName = "Calrebex.RF.LitePointxstream.Inactivity";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Silicon.Base";
            plugModelsingle.FullName = "Calrebex.RF.Silicon.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Silicon.Base";
            plugInfo.Path = "\\Silicon_RF\\";
            plugInfo.TypeName = "Calrebex.RF.Silicon.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.Beken.Base";
            plugModelsingle.FullName = "Calrebex.RF.Beken.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.Beken.Base";
            plugInfo.Path = "\\Beken_RF\\";
            plugInfo.TypeName = "Calrebex.RF.Beken.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.CalrebexMode.Base";
            plugModelsingle.FullName = "Calrebex.RF.CalrebexMode.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.CalrebexMode.Base";
            plugInfo.Path = "\\CalrebexModeRF\\";
            plugInfo.TypeName = "Calrebex.RF.CalrebexMode.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

          
            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "Calrebex.RF.CMW.Base";
            plugModelsingle.FullName = "Calrebex.RF.CMW.Base";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "Calrebex.RF.CMW.Base";
            // Like every other path here, this folder name is a literal. The method never checks
            // that the directory exists.
            plugInfo.Path = "\\CMW100_RF_GSD\\";
            plugInfo.TypeName = "Calrebex.RF.CMW.Base";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

          
            // The last entry breaks the pattern. Name, FullName and the PlugInfo's Name and
            // TypeName are empty, and its identifying text sits only in VersionDescription. Code
            // that looks entries up by Name will not find it under that text.
            plugModelsingle = new CalrebexRFupdate.PlugModelsingle();
            plugModelsingle.Name = "";
            plugModelsingle.FullName = "";
            plugModelsingle.Version = "1.1.0";
            plugModelsingle.VersionPrincipal = "Robin";
            plugModelsingle.VersionDescription = "Calrebex.RF.Itest.Custom";
            plugModelsingle.VersionRemark = "";
            plugModelsingle.PlugInfos = new System.Collections.Generic.List<CalrebexRFupdate.PlugInfo>();
            plugInfo = new CalrebexRFupdate.PlugInfo();
            plugInfo.Name = "";
            plugInfo.Path = "\\Itest\\";
            plugInfo.TypeName = "";
            plugInfo.Version = "1.1.0";
            plugModelsingle.PlugInfos.Add(plugInfo);
            plugModelsingles.Add(plugModelsingle);

            // Fifteen entries in the order built above, each with exactly one PlugInfo. Nothing
            // here serializes the list or writes it to disk.
            return plugModelsingles;
        }
        #endregion
        #region Xml数据连接
        /// <summary>
        ///读取文件框架配置文件
        /// </summary>
        /// <param name="path">路径</param>
        /// <returns>T型对象</returns>
        public static T ReadConfig<T>(string path) where T : class
        {
            // There is no try/catch in this method. A missing path or a denied open throws
            // straight to the caller, unlike JsontoModel, which would return null for the same
            // case.
            FileStream fileStream = new FileStream(path, FileMode.Open);
            StreamReader streamReader = new StreamReader(fileStream);
            // Parse failures are caught inside DESerializer. This method returns null for
            // malformed XML while still throwing for file-access errors.
            T txt = DESerializer<T>(streamReader.ReadToEnd());
            streamReader.Close();
            fileStream.Close();
            return txt;

        }
        /// <summary>
        /// 将Xml配置文件读成指定类型
        /// </summary>
        /// <param name="strXML">为T类型</param>
        public static T DESerializer<T>(string strXML) where T : class
        {
            // Any exception during parsing, including a null strXML rejected by the StringReader
            // constructor, is caught below and becomes null.
            try
            {
                // With DtdProcessing.Prohibit, any document containing a DOCTYPE raises
                // XmlException, so such input yields null. A null XmlResolver means no external
                // resource is fetched while reading.
                using (StringReader sr = new StringReader(strXML))
                using (XmlReader xmlReader = XmlReader.Create(sr, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    // A new serializer is built on each call. The document's root element must
                    // match the root name XmlSerializer derives for T, or Deserialize throws
                    // InvalidOperationException and the method returns null.
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    // The cast uses as, so a result that is not a T becomes null instead of
                    // throwing InvalidCastException.
                    return serializer.Deserialize(xmlReader) as T;
                }
            }
            catch (Exception)
            {
                // The exception is discarded here, so callers cannot tell a DTD rejection from a
                // schema mismatch or a null input.
                return null;
            }
        }
        #endregion
    }

}
