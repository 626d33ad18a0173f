/*
 * Sends one message to several numbers in a single request, like SendSms but with all phones
 * packed into one parameter; a JSON reply with an error key is logged and returned as false, and
 * success can write Ok to PrivOffUpload.result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PrivOffUpload.ePochta
{
	internal class SendSmsGroup : HttpPochtaRequest
	{
		/// <summary>
		/// Отправка SMS группе получатей
		/// </summary>
		public SendSmsGroup(bool isTest = false) : base(EnumApiMethod.SendSmsGroup, isTest) 
		{
		}
		public bool Execute(string pSender, List<string> pPhoneNumbers, string pMessage, DateTime? pDeliveryTime, bool writeResult = true)
		{
			try
			{
				var phones = new StringBuilder();
				ClearPhoneNumbers(ref pPhoneNumbers);
				// Builds nested-list text of phones, e.g. 79001 and 79002 give [[79001],[79002]],
				// while an empty list gives [[]].
				phones.AppendFormat("[[{0}]]", string.Join("],[", pPhoneNumbers.ToArray()));
				if (!string.IsNullOrEmpty(pSender))
					RequestParams["sender"] = pSender;
				RequestParams.Add("text", pMessage);
				RequestParams.Add("phones", phones.ToString());
				RequestParams.Add("datetime", (pDeliveryTime == null) ? string.Empty : pDeliveryTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
				RequestParams.Add("sms_lifetime", "0");
				var resp = SendRequest();
				JObject jResp = JObject.Parse(resp);
				// The error code and text become the exception message that the catch logs.
				if (jResp["error"] != null)
				{
					throw new Exception(string.Format("Error {0}: {1}\r\n", jResp["code"], jResp["error"]));
				}
                if (writeResult)
                {
                    using (var fs = new StreamWriter("PrivOffUpload.result", false, System.Text.Encoding.Default))
                    {
                        fs.WriteLine("Ok");
                    }
                }
            }
			catch (Exception ex)
			{
				pSingleton<pST_Log>.Instance.Write(ex, false);
				return false;
			}
			return true;
		}
	}
}
