/*
 * Drives two batch jobs over files in the working directory. ProcessPayments reads a
 * schema-validated Payments document, sends each buyer entry in order through a fresh group
 * HttpPayments, and writes the returned transaction ids and request ids to transaction.ids and
 * result.ids. CheckPayments reads request ids one per line, queries the single endpoint for each
 * status and writes all results to statuses.xml through the StatusPayments classes. The remaining
 * classes define the XML shapes of input and output and the JSON shape of a status reply; errors
 * are logged and turned into a false result.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Net;
using System.Collections.Generic;

namespace PrivOffUpload.Kassa
{
	public class HttpPaymentsHandler
	{
		public bool ProcessPayments(string pFilePath)
		{
			try
			{
				// Old id files are removed first, so a run that fails before writing leaves no ids
				// from an earlier run behind.
				if (File.Exists("transaction.ids")) File.Delete("transaction.ids");
				if (File.Exists("result.ids")) File.Delete("result.ids");
				var serializer = new XmlSerializer(typeof(Payments));
				// Schema validation may need to fetch referenced schemas; the resolver does so
				// with the current user's default credentials.
				var resolver = new XmlUrlResolver { Credentials = CredentialCache.DefaultCredentials };
				var settings = new XmlReaderSettings { XmlResolver = resolver, ValidationType = ValidationType.Schema };
				var transactionIds = new List<int>();
                var requestIds = new List<string>();
				Payments payInfo;
				using (var xmlFile = XmlReader.Create(pFilePath, settings))
				{
					payInfo = (Payments)serializer.Deserialize(xmlFile);
				}
				// The same item list goes with every buyer; each buyer's Qty entries pick quantity
				// and price for these items by DocId.
				var docItems = payInfo.DocItems.ToList();
                DateTime frmtDate;
                
                // TryParse uses the current culture; a date it cannot read reaches the throw
                // below, which the catch logs and turns into false.
                if (DateTime.TryParse(payInfo.DatePayment, out frmtDate))
                {
                    // Re-formatted as day, month and four-digit year separated by dots, e.g. a
                    // parsed 5 March gives 05.03 followed by the year.
                    var payDate = frmtDate.ToString("dd.MM.yyyy");
                    var sent = true;

				    foreach (var payInfoType in payInfo.Payments1)
				    {
					    // A new object per buyer, since each one holds a single request and one
					    // pair of result ids.
					    var request = new HttpPayments(true);
					    if (!request.SendPayments(payInfoType, payInfo.method.ToString(), payDate, docItems))
					    {
						    sent = false;
						    // Stops at the first failure; later buyers are not sent at all.
						    break;
					    }
					    transactionIds.Add(request.TransactionId);
                        requestIds.Add(request.ReqId);
				    }
				    // ид уже отправленных платежей записываются и при ошибке следующего
				    if (!sent && transactionIds.Count == 0) return false;

				    using (var writer = new StreamWriter("transaction.ids", false, System.Text.Encoding.Default))
				    {
					    // One id per line with no trailing newline, in sending order, so line n of
					    // transaction.ids and line n of result.ids belong to the same buyer;
					    // Encoding.Default is the system default code page.
					    writer.Write(string.Join(Environment.NewLine, transactionIds.AsEnumerable()));
                    }
				    using (var writer = new StreamWriter("result.ids", false, System.Text.Encoding.Default))
				    {
					    writer.Write(string.Join(Environment.NewLine, requestIds.AsEnumerable()));
				    }
				    // A partial run still returns false after writing, e.g. three buyers with the
				    // second failing leave one line in each file.
				    if (!sent) return false;
                }
                else
                {
                    throw new Exception($"Неверная дата платежа: {payInfo.DatePayment}");
                }
			}
			catch (Exception ex)
			{
				pSingleton<pST_Log>.Instance.Write(ex, false);
				return false;
			}
			return true;
		}

        public bool CheckPayments(string pFilePath)
        {
            try
            {
				// Each line is taken as one request id, in the format ProcessPayments writes to
				// result.ids.
				var requests = File.ReadLines(pFilePath, System.Text.Encoding.Default).ToList();
                var payStatuses = new StatusPayments();
                var statuses = new List<StatusPayment>();
                requests.ForEach(reqId => {
                    // Uses the single payments endpoint and a fresh object for each id.
                    var request = new HttpPayments(false);
                    var status = request.GetStatus("status", reqId);
                    // An id whose query failed is still listed, marked failed with a fixed method
                    // text, so the output keeps one entry per input line.
                    if (status == null)
                    {
                        var payStatus = new StatusPayment {
                            RequestId = reqId,
                            Method = "don't worked",
                            Status = "failed"
                        };
                        statuses.Add(payStatus);
                    }
                    else {
                        // Status is lower-cased so the comparisons below match any casing from the
                        // server; a reply without a status makes ToLower throw and aborts the
                        // whole run.
                        var payStatus = new StatusPayment
                        {
                            RequestId = reqId,
                            Method = status.method,
                            Status = status.status.ToLower(),
                            CompletedAt = status.completed_at
                        };
                        // Only completed and error replies get extra detail; any other status is
                        // written with method, status and completion time alone.
                        if (payStatus.Status == "completed") {
                            payStatus.Info = new CompletedStatusInfo {
                                FiscalNumber = status.fiscal_number,
                                FiscalDocNumber = status.fiscal_doc_number,
                                FiscalSign = status.fiscal_sign,
                                CashUrl = status.cash_url
                            };
                        } else if (payStatus.Status == "error") {
                            payStatus.ErrorInfo = new ErrorStatusInfo
                            {
                                ServerCode = status.server_code,
                                ServerError = status.server_error,
                                ServerCodeDescription = status.server_code_description
                            };
                        }
                        statuses.Add(payStatus);
                    }
                });
                // statuses.xml is replaced only after every id has been queried, so an exception
                // in the loop leaves an earlier file in place.
                var serializer = new XmlSerializer(typeof(StatusPayments));
                if (File.Exists("statuses.xml"))
                    File.Delete("statuses.xml");
                payStatuses.Payments = statuses.ToArray();
                using (var stream = new FileStream("statuses.xml", FileMode.Create))
                {
                    serializer.Serialize(stream, payStatuses);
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

    #region Class for read xml of getpayments request
    /// <summary>
    /// Класс описывающий xml для одной транзакции
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Payments {
        
        /// <summary>
        /// Read from the method element; its ToString text is sent to the API as the method of
        /// every payment.
        /// </summary>
        private PaymentsMethod methodField;
        
        /// <summary>
        /// Holds the Payment elements inside the Payments wrapper; the property is named Payments1
        /// because a C# member cannot share its class name.
        /// </summary>
        private InfoType[] paymentsField;

        /// <summary>
        /// Kept as raw text and parsed later by ProcessPayments, so a bad date fails there rather
        /// than during deserialization.
        /// </summary>
        private string datePaymentField;
        
        /// <summary>
        /// The DocItem elements inside DocItems, shared by all payments of the file.
        /// </summary>
        private DocItemType[] docItemsField;

        /// <remarks/>
        public PaymentsMethod method {
            get {
                return this.methodField;
            }
            set {
                this.methodField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Payment", IsNullable=false)]
        [System.Xml.Serialization.XmlArray("Payments")]
        public InfoType[] Payments1 {
            get {
                return this.paymentsField;
            }
            set {
                this.paymentsField = value;
            }
        }

        public string DatePayment
        {
            get {
                return this.datePaymentField;
            }
            set
            {
                this.datePaymentField = value;
            }
        }

        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("DocItem", IsNullable=false)]
        public DocItemType[] DocItems {
            get {
                return this.docItemsField;
            }
            set {
                this.docItemsField = value;
            }
        }
    }

    /// <summary>
    /// Класс Payment
    /// </summary>
    [Serializable()]
    public class InfoType
    {
        /// <summary>
        /// Optional; when empty, SendPayments generates the request id itself.
        /// </summary>
        public string RequestId { get; set; }
        public string Account { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        /// <summary>
        /// Passed unchanged into the request's SumTypePayment.
        /// </summary>
        public int SumTypePayment { get; set; }
        
        /// <summary>
        /// Qty elements sit directly under Payment without a wrapper element, each naming a DocId
        /// through its attribute.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Qty")]
        public InfoTypeQty[] Qty { get; set; }

    }

    /// <summary>
    /// класс Qty
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class InfoTypeQty
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DocId { get; set; }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Price { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public double Value { get; set; }
    }

    /// <summary>
    /// Класс DocItem
    /// </summary>
    [Serializable()]
    public class DocItemType
    {
        /// <summary>
        /// Item fields are copied unchanged into each request; DocId, read from an attribute, links
        /// the item to each buyer's Qty entries.
        /// </summary>
        public string Description { get; set; }

        public int PaymentItem { get; set; }

        public int PaymentType { get; set; }

        public int Tax { get; set; }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int DocId { get; set; }
    }
    #endregion

    #region Class for write xml of statuses request
    /// <summary>
    /// Класс описывающий xml для результата опроса транзакции
    /// </summary>
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class StatusPayments {
        /// <summary>
        /// Each status is written as a Payment element inside a Payments element under the
        /// StatusPayments root.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItem("Payment", IsNullable = false)]
        public StatusPayment[] Payments { get; set; }
    }
    /// <summary>
    /// класс транзакции
    /// </summary>
    [Serializable()]
    public class StatusPayment {
        /// <summary>
        /// The id exactly as read from the input line, so output entries can be matched to the ids
        /// file.
        /// </summary>
        public string RequestId { get; set; }
        public string Method { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Copied as text from completed_at without parsing.
        /// </summary>
        public string CompletedAt { get; set; }
        /// <summary>
        /// Info is set only for completed and ErrorInfo only for error; XmlSerializer leaves out a
        /// member that is null.
        /// </summary>
        public CompletedStatusInfo Info { get; set; }
        public ErrorStatusInfo ErrorInfo { get; set; }
    }
    /// <summary>
    /// Класс информации для статуса "completed"
    /// </summary>
    [Serializable()]
    public class CompletedStatusInfo {
        public string FiscalNumber { get; set; }
        public string FiscalDocNumber { get; set; }
        public string FiscalSign { get; set; }
        public string CashUrl { get; set; }
    }
    /// <summary>
    /// Класс информации для статуса "error"
    /// </summary>
    [Serializable()]
    public class ErrorStatusInfo
    {
        public int ServerCode { get; set; }
        public string ServerError { get; set; } 
        public string ServerCodeDescription { get; set; }
    }

    #endregion

    /// <summary>
    /// Класс параметров результата опроса транзакции
    /// </summary>
    public class StatusPaymentJson
    {
        /// <summary>
        /// Property names match the snake_case keys of a status reply, so Json.NET fills them
        /// without attributes.
        /// </summary>
        public string method { get; set; }
        public string status { get; set; }
        public string completed_at { get; set; }
        public string fiscal_number { get; set; }
        public string fiscal_doc_number { get; set; }
        public string fiscal_sign { get; set; }
        public string cash_url { get; set; }
        /// <summary>
        /// Zero when the reply has no server_code, since an int cannot be null.
        /// </summary>
        public int server_code { get; set; }
        public string server_error { get; set; }
        public string server_code_description { get; set; }
    }

}
