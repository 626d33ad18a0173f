/*
 * Sends one SMS through the HttpPochtaRequest base: it fills the request parameters, posts them,
 * and treats a JSON reply containing an error key as failure, which is logged and returned as
 * false.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;

namespace PrivOffUpload.ePochta
{
	internal class SendSms : HttpPochtaRequest
	{
		public SendSms(bool isTest = false) : base(EnumApiMethod.SendSms, isTest) {}
		public bool Execute(string pSender, string pPhoneNumber, string pMessage, DateTime? pDeliveryTime, bool writeResult = true)
		{
			try
			{
				ClearPhoneNumber(ref pPhoneNumber);
				// The sender is set only when one is given.
				if (!string.IsNullOrEmpty(pSender))
					RequestParams["sender"] = pSender;
				RequestParams.Add("text", pMessage);
				RequestParams.Add("phone", pPhoneNumber);
				// No delivery time sends an empty datetime; otherwise 24-hour text, e.g. 14:05:00
				// for five past two in the afternoon.
				RequestParams.Add("datetime", (pDeliveryTime == null) ? string.Empty : pDeliveryTime.Value.ToString("yyyy-MM-dd HH:mm:ss"));
				RequestParams.Add("sms_lifetime", "0");
				var resp = SendRequest();
				JObject jResp = JObject.Parse(resp);
				if (jResp["error"] != null)
				{
					throw new Exception(string.Format("Error {0}: {1}\r\n", jResp["code"], jResp["error"]));
				}
                // On success an Ok line overwrites PrivOffUpload.result; on failure the file is
                // not touched.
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
