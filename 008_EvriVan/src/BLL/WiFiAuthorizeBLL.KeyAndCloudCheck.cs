/*
 * Runs two cloud verification steps for a WiFi module under test. Each builds a request from
 * tokenInfo.result and the module's responses, then calls CalrebexCloudHelp. Results are reported
 * through setContent, logInfo, errorMsgInfo and ErrorCode. KeyCheck sends the PSK key only when
 * the module reports one, and it passes without a call when there is nothing to send. CloudCheck
 * always posts a validation request. Both return false and set ErrorCode to "110081" when the call
 * gives null, or to the cloud's own error code when the cloud rejects the request.
 */
using Newtonsoft.Json;
using EvriVan.Common;
using EvriVan.Help;
using EvriVan.Log;
using EvriVan.Model;
using EvriVan.Style;
using System;
using System.Collections.Generic;
using System.Linq;
using Calrebex.Module.ProtocolServer.WiFiCom;

namespace EvriVan.BLL
{
	public partial class WiFiAuthorizeBLL
	{
		/// <summary>
		/// 进行KEY验证
		/// </summary>
		public bool KeyCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp)
		{
			KeyCheckModel keyCheckModel = new KeyCheckModel() { keys = new List<KeysItem>() };
			// Below protocol version 3 the uuid is ProductionId concatenated with the MAC from
			// getMacAndMuidRsp; version 3 and above use the module's own Uuid.
			if (rsp.ProtocolVersion < 3)
			{
				keyCheckModel.uuid = tokenInfo.result.ProductionId + getMacAndMuidRsp.Mac;
			}
			else
			{
				keyCheckModel.uuid = configInfoRsp.Uuid;
			}

			if (rsp.IsPskkey)
			{
				KeysItem keysItem = new KeysItem()
				{
					type = KeyType.psk,
					val = configInfoRsp.PskKey
				};
				keyCheckModel.keys.Add(keysItem);
			}

			// Only the PSK entry can be added above, so an empty list means the module has no PSK
			// key; the cloud is then skipped and the check counts as passed.
			if (keyCheckModel.keys.Any())
			{
				PackRsp res = Help.CalrebexCloudHelp.CheckKey(keyCheckModel);
				// A null response is reported as a network problem, separate from a cloud-side
				// rejection handled below.
				if (res == null)
				{
					setContent.Invoke(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
					logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
					logInfo.Result = false;
					Log.Log.SetInfo(logInfo);
					errorMsgInfo.Msg = logInfo.Message;
					ErrorCode = "110081";
					return false;
				}
				else if (res.success)
				{
					setContent.Invoke(Function.GetThemeDictionarytostring("Lang_CloudKeyCheckSuccess"), 0.96, BackgroundColor.DarkOrangeColor);
					return true;
				}
				else
				{
					setContent.Invoke(Function.GetThemeDictionarytostring("Lang_CloudKeyCheckFailed"), -1, BackgroundColor.RedColor);
					logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudKeyCheckFailed") + ":" + res.errorMsg;
					logInfo.Result = false;
					Log.Log.SetInfo(logInfo);
					errorMsgInfo.Msg = logInfo.Message;
					ErrorCode = res.errorCode;
					return false;
				}
			}
			else
			{
				return true;
			}

		}

		/// <summary>
		/// 进行云端验证
		/// </summary>
		public bool CloudCheck(EnterTestModeRsp rsp, ConfigInfoReqAndRsp configInfoRsp, GetMacAndMuidRsp getMacAndMuidRsp, string Sn, string requestId, string nodecode, string api = "s.pt.dev.production.auth.validate")
		{
			dynamic req = new System.Dynamic.ExpandoObject();
			req.tokenId = tokenInfo.result.Id;
			req.mac = getMacAndMuidRsp.Mac;
			req.requestId = requestId;
			// nbIot tokens send Authkey as the access key; every other token type sends Auzkey.
			req.accessKey = tokenInfo.result.Type == "nbIot" ? configInfoRsp.Authkey : configInfoRsp.Auzkey;
			req.wifiHotspotName = configInfoRsp.ApSsid ?? "";
			req.wifiPassword = configInfoRsp.Appwd ?? "";
			req.sftVersion = SoftwareInfo.SftVersion;
			req.sn = Sn;
			req.nodeCode = nodecode;
			// The muid is included only when the chip model contains "esp", compared in lower
			// case, so ModuleModelChip must not be null here.
			if (tokenInfo.result.ModuleModelChip.ToLower().Contains("esp"))
			{
				req.muid = getMacAndMuidRsp.Muid;
			}
			if (rsp.ProtocolVersion < 3)
			{
				// Unlike KeyCheck, the pre-version-3 uuid here takes the MAC from configInfoRsp
				// rather than getMacAndMuidRsp.
				req.uuid = tokenInfo.result.ProductionId + configInfoRsp.Mac;
			}
			else
			{
				req.uuid = configInfoRsp.Uuid;
			}



			ValidateRsp res = Help.CalrebexCloudHelp.CallRemoteInterface<dynamic, ValidateRsp>(req, api);
			if (res == null)
			{
				setContent.Invoke(Function.GetThemeDictionarytostring("Lang_PleaseCheckTheNetwork"), -1, BackgroundColor.RedColor);
				logInfo.Message = Function.GetThemeDictionarytostring("Lang_110081");
				logInfo.Result = false;
				Log.Log.SetInfo(logInfo);
				errorMsgInfo.Msg = logInfo.Message;
				ErrorCode = "110081";
				return false;
			}
			else if (res.success)
			{
				setContent.Invoke(Function.GetThemeDictionarytostring("Lang_CloudValidateSuccess"), 0.95, BackgroundColor.DarkOrangeColor);
				return true;
			}
			else
			{
				setContent.Invoke(Function.GetThemeDictionarytostring("Lang_CloudValidateFailed"), -1, BackgroundColor.RedColor);
				// The cloud's error text is appended directly, without the ":" separator that
				// KeyCheck uses.
				logInfo.Message = Function.GetThemeDictionarytostring("Lang_CloudValidateFailed") + res.errorMsg;
				logInfo.Result = false;
				Log.Log.SetInfo(logInfo);
				errorMsgInfo.Msg = logInfo.Message;
				ErrorCode = res.errorCode;
				return false;
			}
		}
	}
}
