/*
 * Writes two records through the static TestRecordContainer to a fresh temp file, closes it,
 * reopens it and reads them back. They are read both typed and untyped. The container's state is
 * static: FilePath must be set before Open and is reset in finally so that later tests do not
 * inherit it. The asserts check insertion order, how result values read back, and an entry added
 * to an item's CallBack dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrebex.Module.LogTool.Models;
using Xunit;

namespace EvriVan.Tests.CalrebexModule
{
    /// <summary>The local test-record store 008's module flows fill (and its data analysis reads).</summary>
    public class TestRecordContainerTests
    {
        /// <summary>
        /// The test's own record shape; the container stores and queries it as a generic type.
        /// </summary>
        class Record
        {
            public string Sn { get; set; }
            public List<TestItemRecord> ItemRecords { get; set; }
        }

        [Fact]
        public void Test_records_added_by_the_flows_are_read_back_after_reopen()
        {
            // A new Guid in the name keeps each run on its own file.
            string file = Path.Combine(Path.GetTempPath(), "records-" + Guid.NewGuid().ToString("N") + ".json");
            TestRecordContainer.FilePath = file;
            try
            {
                TestRecordContainer.Open();
                var item = new TestItemRecord { Item = "进入产测模式", UsedTime = 120, Result = TestItemResult.Success };
                ((IDictionary<string, object>)item.CallBack).Add("标准范围", "1-2");
                TestRecordContainer.Add(new Record { Sn = "SN01", ItemRecords = new List<TestItemRecord> { item } });
                TestRecordContainer.Add(new Record { Sn = "SN02", ItemRecords = new List<TestItemRecord> { new TestItemRecord { Item = "GPIO", Result = TestItemResult.Unqualified } } });
                // Closing and reopening checks that the records survive an Open, not just that
                // they sit in the container.
                TestRecordContainer.Close();

                TestRecordContainer.Open();
                IList<Record> all = TestRecordContainer.QueryAll<Record>();
                Assert.Equal(new[] { "SN01", "SN02" }, all.Select(r => r.Sn));
                // names the files use for the same verdict read back as one value
                Assert.Equal(TestItemResult.Pass, all[0].ItemRecords[0].Result);
                Assert.Equal(TestItemResult.Fail, all[1].ItemRecords[0].Result);
                // The untyped query is indexed by property name down to the CallBack entry, and
                // its key is read back unchanged.
                Assert.Equal("1-2", (string)TestRecordContainer.QueryAll()[0]["ItemRecords"][0]["CallBack"]["标准范围"]);
            }
            finally
            {
                TestRecordContainer.Close();
                // Clears the static path so a later Open does not reuse this test's file.
                TestRecordContainer.FilePath = null;
                File.Delete(file);
            }
        }
    }
}
