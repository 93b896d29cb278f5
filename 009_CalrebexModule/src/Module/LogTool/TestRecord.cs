/*
 * Defines a test item record and a static, process-wide store that keeps each test record as one
 * line of JSON, both in a file and as raw text in an in-memory list. Open reloads the list from
 * the file, and Add serializes a record and appends it to both. QueryAll parses the cached lines
 * on each call, and Close only empties the cache. One lock guards both the list and the file.
 * Queries see only lines loaded by the last Open or added since.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Module.LogTool.Models
{
    /// <summary>
    /// 测试项结果。各调用方用的名字不同，意思相同的取同一个值（0 未测，1 通过，2 不通过）
    /// </summary>
    public enum TestItemResult
    {
        /// <summary>
        /// Names share values, so the stored result keeps only the number; for example Pass, Okay
        /// and 通过 all compare equal.
        /// </summary>
        None = 0,
        NotTested = 0,
        Success = 1,
        Successful = 1,
        success = 1,
        Pass = 1,
        Okay = 1,
        Qualified = 1,
        通过 = 1,
        Fail = 2,
        Failed = 2,
        fail = 2,
        Unqualified = 2,
        不通过 = 2
    }

    /// <summary>
    /// 单个测试项记录
    /// </summary>
    public class TestItemRecord
    {
        public string Item { get; set; }
        public int UsedTime { get; set; }
        public TestItemResult Result { get; set; }
        public string Data { get; set; }
        /// <summary>
        /// 附加数据（键值，如CPK的标准范围）
        /// </summary>
        public object CallBack { get; set; } = new System.Dynamic.ExpandoObject();
    }

    /// <summary>
    /// 本地测试记录库：每条记录一行JSON，存于程序目录下 TestRecord/TestRecord.json
    /// </summary>
    public static class TestRecordContainer
    {
        /// <summary>
        /// A single lock covers both the file and the list, so an append and its cache update
        /// happen together.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly List<string> records = new List<string>();
        /// <summary>
        /// Stays null until FilePath is set. Setting it does not reload the records; call Open
        /// again for that.
        /// </summary>
        private static string file;

        public static string FilePath
        {
            // Example default: the application base directory, then TestRecord, then
            // TestRecord.json.
            get { return file ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestRecord", "TestRecord.json"); }
            set { file = value; }
        }

        /// <summary>
        /// 打开记录库，读入已有记录
        /// </summary>
        public static void Open()
        {
            lock (locker)
            {
                records.Clear();
                // Makes sure the folder exists even when there is no file yet, so Add can append.
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                if (File.Exists(FilePath))
                {
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        // Blank and whitespace-only lines are skipped so that QueryAll never tries
                        // to parse them.
                        if (line.Trim().Length > 0)
                            records.Add(line);
                    }
                }
            }
        }

        /// <summary>
        /// 加一条记录并写入文件
        /// </summary>
        public static void Add<T>(T record)
        {
            // Serialized before taking the lock, so a slow serialization does not block other
            // callers.
            string line = JsonConvert.SerializeObject(record, Formatting.None);
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                // The file is written first, so if the append throws, the list does not gain a
                // line that is missing from the file.
                File.AppendAllText(FilePath, line + Environment.NewLine);
                records.Add(line);
            }
        }

        public static IList<JObject> QueryAll()
        {
            lock (locker)
            {
                // Every line is parsed again on each call, and one malformed line makes
                // JObject.Parse throw for the whole query.
                return records.ConvertAll(JObject.Parse);
            }
        }

        public static IList<T> QueryAll<T>()
        {
            lock (locker)
            {
                // Each line is deserialized into T on its own, so lines written from a different
                // type still fill the properties whose names match.
                return records.ConvertAll(JsonConvert.DeserializeObject<T>);
            }
        }

        /// <summary>
        /// 关闭记录库（记录已逐条写入文件）
        /// </summary>
        public static void Close()
        {
            lock (locker)
            {
                // The file is left as it is. QueryAll returns an empty list from here until the
                // next Open.
                records.Clear();
            }
        }
    }
}
