/*
 * Data shapes for production-test logging: a per-module TestRecordChild, upload and query
 * payloads, and the nested testResultData structure with its RSSI types. The payload property
 * names are lowercase, so default JSON serialization emits them unchanged.
 */
using System;
using System.Collections.Generic;
using Calrebex.Module.LogTool.Models;

namespace EvriVan.Log
{
    /// <summary>
    /// 产测日志上传（s.pt.production.log.test.add）
    /// </summary>
    public class IProductionTestLogAtopServiceModle
    {
        public string orderCode { get; set; }
        public string nodeCode { get; set; }
        public string sn { get; set; }
        public string ptVersion { get; set; }
        public string tokenId { get; set; }
        public string uuid { get; set; }
        public string mac { get; set; }
        public string bizType { get; set; }
        public string failureCode { get; set; }
        /// <summary>
        /// This property is a string, so the structured testResultData class below must be
        /// serialized to text before it can be stored here.
        /// </summary>
        public string testResultData { get; set; }
        public int testResult { get; set; }
    }

    /// <summary>
    /// 一个模组一次测试的记录，存入本地记录库（TestRecordContainer）并随日志上传
    /// </summary>
    public class TestRecordChild
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsSuccess { get; set; }
        public string ErrorCode { get; set; }
        public string WorkOrder { get; set; }
        public string Sn { get; set; }
        public int WaysID { get; set; }
        /// <summary>
        /// Starts as an empty list, so items can be added to a new record without a null check;
        /// deserialization may still replace it.
        /// </summary>
        public List<TestItemRecord> ItemRecords { get; set; } = new List<TestItemRecord>();
    }

    /// <summary>
    /// 测试结果数据
    /// </summary>
    public class testResultData
    {
        public GPIO Gpio { get; set; }
        public RSSI Rssi { get; set; }
        public RSSI_5G Rssi_5G { get; set; }
        public RSSI_WBle Rssi_WBle { get; set; }
        public string ErrorCode { get; set; }
        public bool IsEspPreBurn { get; set; }
        public EldaVex.LogRFtest RfInfo { get; set; }
        public string EspRFtest { get; set; }
    }

    public class GPIO
    {
        public bool success { get; set; }
    }

    public class RSSI
    {
        public bool success { get; set; }
        public int MinValue { get; set; }
        public int Value { get; set; }
    }

    /// <summary>
    /// RSSI_5G and RSSI_WBle add no members to RSSI; they only give each band its own property type
    /// in testResultData.
    /// </summary>
    public class RSSI_5G : RSSI
    {
    }

    public class RSSI_WBle : RSSI
    {
    }

    public class NewTestResultData
    {
        public List<ItemLogsItem> ItemLogs { get; set; }
    }

    /// <summary>
    /// ItemLogsItem declares no members, so ItemLogs entries carry no data of their own.
    /// </summary>
    public class ItemLogsItem
    {
    }

    /// <summary>
    /// 查询产测日志（s.pt.production.log.test.get）
    /// </summary>
    public class GetLogTestCloudReq
    {
        public string sn { get; set; }
        public string orderCode { get; set; }
        public string nodeCode { get; set; }
        public string bizType { get; set; }
    }

    public class GetLogTestCloudRsp
    {
        public bool success { get; set; }
        public string errorMsg { get; set; }
        /// <summary>
        /// result is a list, so one query can return several logs for the same sn.
        /// </summary>
        public List<IProductionTestLogAtopServiceModle> result { get; set; }
    }

    public class testlogRsp
    {
        public bool success { get; set; }
        public string errorMsg { get; set; }
    }
}
