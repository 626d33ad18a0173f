/*
 * Sends fiscal-receipt payment requests and status queries as JSON POSTs through the Request
 * object of the HttpRequest base class, authorised with the bearer token from Settings.KassaApi.
 * SendPayments maps one buyer record and the shared document items into an ApiCheck body, posts
 * it, and keeps both the returned transaction id and the request id it sent. GetStatus posts only
 * a request id and a method name and returns the parsed status reply. Both methods log any
 * failure, including the server's error body, and report it as false or null instead of throwing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace PrivOffUpload.Kassa
{
	internal class HttpPayments : HttpRequest
	{
        /// <summary>
        /// The flag picks EnumTypeRequest.PaymentsGroup over EnumTypeRequest.Payments as the
        /// request type handed to the base class.
        /// </summary>
        public HttpPayments(bool isGroupMethod = false) : base(isGroupMethod ? EnumTypeRequest.PaymentsGroup : EnumTypeRequest.Payments, "") { }

		public int TransactionId { get; private set; }
        public string ReqId { get; private set; }

		/// <summary>
		/// Формирует запрос к Яндекс.API
		/// </summary>
		/// <param name="pInfoType">Информация о покупателе</param>
		/// <param name="pMethod">Метод обработки (отправка/проверка)</param>
		/// <param name="pDate">Дата транзакции</param>
		public bool SendPayments(InfoType pInfoType, string pMethod, string pDate, IEnumerable<DocItemType> pDocItems)
		{
			try
			{
				Request.Headers.Add("Authorization", "Bearer " + Settings.KassaApi.Token);
				Request.ContentType = "application/json; charset=utf-8";

				// Keyed by DocId, so a buyer with two Qty entries for the same DocId makes
				// ToDictionary throw, and a DocItem with no matching Qty entry makes the lookup
				// below throw; both end in the catch with a false result.
				var docInfos = pInfoType.Qty.ToDictionary(p => p.DocId);

				// Each item takes quantity and price from the buyer's Qty entry and the rest from
				// the shared item; Math.Floor drops the fraction, e.g. 2.7 becomes 2 and -0.5
				// becomes -1.
				var docItems = pDocItems.Select(docItem => new DocItemClass
				{
					Qty = Convert.ToInt32(Math.Floor(docInfos[docItem.DocId].Value)),
					Price = docInfos[docItem.DocId].Price,
					Description = docItem.Description,
					PaymentItem = docItem.PaymentItem,
					PaymentType = docItem.PaymentType,
					Tax = docItem.Tax
				}).ToList();

				// The 13-character id made by the ApiCheck constructor is replaced here: by the
				// buyer's RequestId when given, otherwise by a full 32-character hex GUID.
				var postData = new ApiCheck(pMethod)
				{
					requestId = string.IsNullOrEmpty(pInfoType.RequestId) 
					? Guid.NewGuid().ToString().Replace("-", "") : pInfoType.RequestId,
					groupToken = string.IsNullOrEmpty(Settings.KassaApi.GroupToken) ? null : Settings.KassaApi.GroupToken,
					@params = new paramsClass
					{
						DatePayment = pDate,
						SendCheck = string.IsNullOrEmpty(pInfoType.Email) ? "None" : "Email",
						Persona = new PersonaClass
						{
							Account = pInfoType.Account,
							Email = pInfoType.Email,
							Name = pInfoType.Name,
							Phone = pInfoType.Phone,
						},
						DocItems = docItems.ToArray(),
						SumTypePayment = pInfoType.SumTypePayment
					}
				};
                // Kept so the caller can record the id actually sent and later pass it to
                // GetStatus.
                ReqId = postData.requestId;
				var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(postData));
				// The length is the UTF-8 byte count, not the string length, so Cyrillic text at
				// two bytes per letter is sized correctly.
				Request.ContentLength = data.Length;
				using (var requestStream = Request.GetRequestStream())
				{
					requestStream.Write(data, 0, data.Length);
				}

				using (var response = Request.GetResponse())
				{
					var responseStream = response.GetResponseStream();
					if (responseStream == null) throw new Exception("Ошибка приема транзакции\r\nВозможно указан неправильный адрес");
					var reader = new StreamReader(responseStream, true);

					// Only transaction_id is read from the reply; Json.NET skips fields that
					// PayResponse does not declare.
					var result = JsonConvert.DeserializeObject<PayResponse>(reader.ReadToEnd());
					TransactionId = result.transaction_id;

					reader.Close();
					response.Close();
				}
			}
			catch (Exception ex)
			{
				pSingleton<pST_Log>.Instance.Write(ex, false);
				var webException = ex as WebException;
				if (webException != null)
				{
					var resp = webException.Response as HttpWebResponse;
					if (resp != null)
						using (Stream respStream = resp.GetResponseStream())
						{
							if (respStream != null)
								using (var reader = new StreamReader(respStream, true))
								{
									pSingleton<pST_Log>.Instance.Write(Regex.Unescape(reader.ReadToEnd()), true);
								}
						}
				}
				return false;
			}
			return true;
		}

		public StatusPaymentJson GetStatus(string pMethod, string pRequestId)
        {
			try
			{
				Request.Headers.Add("Authorization", "Bearer " + Settings.KassaApi.Token);
				Request.ContentType = "application/json; charset=utf-8";

                // The body carries only the request id returned earlier by SendPayments and the
                // method name, with no group token.
                var postData = new { requestId = pRequestId, method = pMethod };

				var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(postData));
				Request.ContentLength = data.Length;
				using (var requestStream = Request.GetRequestStream())
				{
					requestStream.Write(data, 0, data.Length);
				}

				using (var response = Request.GetResponse())
				{
					var responseStream = response.GetResponseStream();
					if (responseStream == null) throw new Exception("Ошибка приема транзакции\r\nВозможно указан неправильный адрес");
					var reader = new StreamReader(responseStream, true);

					var result = JsonConvert.DeserializeObject<StatusPaymentJson>(reader.ReadToEnd());

					reader.Close();
					response.Close();
					return result;
				}
			}
			catch (Exception ex)
			{
				pSingleton<pST_Log>.Instance.Write(ex, false);
				var webException = ex as WebException;
				if (webException != null)
				{
					var resp = webException.Response as HttpWebResponse;
					if (resp != null)
						using (Stream respStream = resp.GetResponseStream())
						{
							if (respStream != null)
								using (var reader = new StreamReader(respStream, true))
								{
									pSingleton<pST_Log>.Instance.Write(Regex.Unescape(reader.ReadToEnd()), true);
								}
						}
				}
                // Null tells the caller the status is unknown; CheckPayments records such ids as
                // failed.
                return null;
			}

        }

	}
}
