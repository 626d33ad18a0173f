/*
 * Uploads files over HTTP multipart or FTP, switches a remote mode, and downloads files from a
 * configured server. It also keeps settings, a log and SMS parameters in files. Every request
 * class derives from HttpRequest. Its constructor reads the XML settings through
 * pST_Utils.LoadSettings, picks the URL for the request kind, and sets method, timeout,
 * credentials and proxy. The subclass then writes a body and reads the response. Each send or
 * receive method catches any exception, writes it to the log through pST_Log and returns false, so
 * callers get only a boolean and must read the log for details.
 */
namespace PrivOffUpload
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Threading;
    using System.Net;
    using System.Text;
    using System.IO;
    using System.Windows.Forms;
    using Newtonsoft.Json;

    #endregion

    /// <summary>
    /// Stateless helpers reached as a singleton: settings persistence beside the executable, SMS
    /// parameter loading, and flattening of exception chains into text.
    /// </summary>
    class pST_Utils : pSingleton<pST_Utils>
    {
        /// <summary>
        /// <para>Сохраняет параметры в xml-файл.</para>
        /// </summary>
        public void SaveSettings(Settings pSettings)
        {
            string settingsFile = Path.Combine(Application.StartupPath, "PrivOffUpload.xml");
            string backupFile = Path.Combine(Application.StartupPath, "PrivOffUpload.bak");

            // Rotation keeps every earlier save: the current file becomes .bak, and an older .bak
            // moves to the first free numbered name. For example, with .bak, .0.bak and .1.bak
            // present, the loop stops at cnt = 2 and the old .bak becomes PrivOffUpload.2.bak.
            if (File.Exists(settingsFile))
            {
                if (File.Exists(backupFile))
                {
                    int cnt = 0;
                    while (File.Exists(Path.Combine(Application.StartupPath, $"PrivOffUpload.{cnt}.bak"))) cnt++;
                    File.Move(backupFile, Path.Combine(Application.StartupPath, $"PrivOffUpload.{cnt}.bak"));
                }

                // This move must come before the write below, because FileMode.CreateNew throws
                // IOException if the settings file still exists.
                File.Move(settingsFile, backupFile);
            }

            var serializer = new XmlSerializer(typeof(Settings));
            using (var stream = new FileStream(settingsFile, FileMode.CreateNew))
            {
                serializer.Serialize(stream, pSettings);
            }
        }


        /// <summary>
        /// <para>Загружает параметры из xml-файла.</para>
        /// </summary>
        public Settings LoadSettings()
        {
            var serializer = new XmlSerializer(typeof(Settings));
            // External references are resolved through an XmlUrlResolver that authenticates with
            // the current user's default credentials.
            var resolver = new XmlUrlResolver
            {
                Credentials = System.Net.CredentialCache.DefaultCredentials
            };
            var settings = new System.Xml.XmlReaderSettings
            {
                XmlResolver = resolver
            };

            // Throws if the file is missing or does not deserialize as Settings. Nothing here
            // catches it, so the HttpRequest constructor passes it straight to whoever creates a
            // request object.
            using (var reader = XmlReader.Create(Path.Combine(Application.StartupPath, "PrivOffUpload.xml"), settings))
            {
                return (Settings)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Same reader setup as LoadSettings, but for a caller-given path and producing a SendSms;
        /// errors propagate unchanged.
        /// </summary>
        public SendSms LoadSmsParams(string pFilePath)
        {
            var serializer = new XmlSerializer(typeof(SendSms));
            var resolver = new XmlUrlResolver
            {
                Credentials = System.Net.CredentialCache.DefaultCredentials
            };
            var settings = new System.Xml.XmlReaderSettings
            {
                XmlResolver = resolver
            };

            using (var reader = XmlReader.Create(pFilePath, settings))
            {
                return (SendSms)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Walks the InnerException chain, writing message, source and stack for each level, and
        /// indents each deeper level by two more spaces. A null argument yields an empty string.
        /// </summary>
        public string GetErrorMessage(Exception pException)
        {
            var sb = new StringBuilder();
            var prefix = string.Empty;

            while (pException != null)
            {
                // Argument 3 is the indent prefix, placed before each of the three lines of a
                // block, so an inner exception's block starts with two spaces and its inner one
                // with four.
                sb.AppendFormat("{3}Error: {0}\n{3}Source: {1}\n{3}Stack: {2}\n",
                    pException.Message,
                    pException.Source,
                    pException.StackTrace,
                    prefix);

                pException = pException.InnerException;
                prefix += "  ";
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Writes to one log file beside the executable. By default each call replaces the file, so
    /// only the last message survives unless isAppend is true.
    /// </summary>
    class pST_Log : pSingleton<pST_Log>
    {
        private readonly string _fileName = Path.Combine(Application.StartupPath, "PrivOffUpload.log");

        public void Write(string pMessage, bool isAppend = false)
        {
            using (var sw = new StreamWriter(_fileName, isAppend, Encoding.Default))
            {
                // Each entry is a round-trip ("o") timestamp on its own line, followed by the
                // message text.
                sw.WriteLine("{0:o}\r\n{1}", DateTime.Now, pMessage);
            }
        }

        public void Write(Exception pException, bool isAppend = false)
        {
            Write(pSingleton<pST_Utils>.Instance.GetErrorMessage(pException), isAppend);
        }


        /// <summary>
        /// Replaces the whole log file with just the integer, with no timestamp or newline; after a
        /// successful HttpSetMode.SetMode the file holds only 0.
        /// </summary>
        public void WriteResult(int pResult)
        {
            using (var sw = new StreamWriter(_fileName, false, Encoding.Default))
            {
                sw.Write(pResult);
            }
        }
    }

    /// <summary>
    /// Base for all network operations: construction does the whole setup, and subclasses only add
    /// a body and read the response from Request. Each instance wraps one WebRequest, which can be
    /// sent once, so a fresh object is needed per transfer.
    /// </summary>
    internal abstract class HttpRequest
    {
        #region EnumTypeRequest enum

        /// <summary>
        /// Chooses which Settings URL the constructor uses and how the request is configured.
        /// </summary>
        protected enum EnumTypeRequest
        {
            UploadRequest,
            UploadKRequest,
            DownloadRequest,
            SetModeRequest,
            FtpUploadRequest,
            DownloadPlatidoRequest,
            Payments,
            PaymentsGroup
        }

        #endregion

        protected WebRequest Request
        {
            get;
            private set;
        }

        protected Settings Settings
        {
            get;
            private set;
        }

        /// <summary>
        /// pFileName is used for two request kinds. For FTP it is appended to the FTP base URL
        /// after a slash. For the Platido download it fills placeholder {0} of DownloadPlatidoUrl.
        /// </summary>
        protected HttpRequest(EnumTypeRequest typeRequest, string pFileName = "")
        {
            Settings = pSingleton<pST_Utils>.Instance.LoadSettings();

            string url = string.Empty;

            switch (typeRequest)
            {
                case EnumTypeRequest.UploadRequest:
                    url = Settings.UploadUrl;
                    break;
                case EnumTypeRequest.UploadKRequest:
                    url = Settings.UploadKUrl;
                    break;
                case EnumTypeRequest.DownloadRequest:
                    url = Settings.DownloadUrl;
                    break;
                case EnumTypeRequest.SetModeRequest:
                    url = Settings.SetModeUrl;
                    break;
                case EnumTypeRequest.FtpUploadRequest:
                    // For example, an FTP base of X and the name a.txt give X/a.txt.
                    url = $@"{Settings.FtpSettings.Url}/{pFileName}";
                    break;
                case EnumTypeRequest.DownloadPlatidoRequest:
                    // string.Format throws FormatException if the configured URL contains
                    // unbalanced braces.
                    url = string.Format(Settings.DownloadPlatidoUrl, pFileName);
                    break;
                case EnumTypeRequest.Payments:
                    url = Settings.KassaApi.ApiUrl;

                    break;
                case EnumTypeRequest.PaymentsGroup:
                    
                    url = Settings.KassaApi.ApiUrl;

                    // The group URL suffix is appended only when a group token is configured;
                    // otherwise PaymentsGroup uses the plain API URL.
                    if (!string.IsNullOrEmpty(Settings.KassaApi.GroupToken))
                        url += Settings.KassaApi.GroupUrl;
                    break;

            }

            // A null or empty URL, for example an unset setting, stops construction here instead
            // of at WebRequest.Create.
            if (string.IsNullOrEmpty(url))
                throw new Exception("Не указан URL запроса");

            Request = WebRequest.Create(url);
            // Timeout is in milliseconds; a missing value means 300000, five minutes. The POST
            // branch applies the same value to ReadWriteTimeout.
            Request.Timeout = Settings.Timeout ?? 300000;

            // The casts below assume the URL scheme matches the kind. An FTP URL yields
            // FtpWebRequest. The other kinds need an HTTP(S) URL, or the cast throws
            // InvalidCastException.
            if (typeRequest == EnumTypeRequest.FtpUploadRequest)
            {
                Request.Method = WebRequestMethods.Ftp.UploadFile;
                ((FtpWebRequest)Request).UsePassive = Settings.FtpSettings.UsePassive;
                ((FtpWebRequest)Request).KeepAlive = false;
                // Without a configured user name the FTP login is anonymous. Otherwise the stored
                // password is passed through pST_Crypto.Decrypt before use.
                Request.Credentials = string.IsNullOrEmpty(Settings.FtpSettings.UserName)
                    ? new NetworkCredential("anonymous", "janeDoe@contoso.com")
                    : new NetworkCredential(Settings.FtpSettings.UserName, pSingleton<pST_Crypto>.Instance.Decrypt(Settings.FtpSettings.UserPwd, false));
            }
            else if (typeRequest == EnumTypeRequest.DownloadPlatidoRequest)
            {
                // This download is a plain GET with no body, which is why HttpDownloadPlatidoFile
                // calls GetResponse directly.
                Request.Method = WebRequestMethods.Http.Get;
                ((HttpWebRequest)Request).UserAgent = "Ixvivia PrivOff Uploader";
                ((HttpWebRequest)Request).ServicePoint.Expect100Continue = false;
            }
            else
            {
                // All other kinds POST. With Expect100Continue off, the body goes out without
                // waiting for a 100 Continue reply. With auto-redirect off, a 3xx reply is
                // returned as the response instead of being followed.
                Request.Method = WebRequestMethods.Http.Post;
                ((HttpWebRequest) Request).UserAgent = "Ixvivia PrivOff Uploader";
                ((HttpWebRequest) Request).ServicePoint.Expect100Continue = false;
                ((HttpWebRequest) Request).ReadWriteTimeout = Settings.Timeout ?? 300000;

                ((HttpWebRequest) Request).AllowAutoRedirect = false;
            }

            // Если заполнены префс - работаем через прокси
            if (Settings.Proxy != null)
            {
                Request.Proxy = new WebProxy(Settings.Proxy.ProxyServer, Settings.Proxy.ProxyPort);

                // With no Item the proxy is used without credentials. An Item that is not
                // AuthProxyType means the current user's default network credentials.
                if (Settings.Proxy.Item != null)
                {
                    if (Settings.Proxy.Item as AuthProxyType == null)
                    {
                        Request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    }
                    else
                    {
                        var auth = (AuthProxyType) Settings.Proxy.Item;

                        // The Windows type hands the proxy a NetworkCredential built from the user
                        // name and decrypted password.
                        if (auth.AuthType1 == AuthProxyEnum.Windows)
                        {
                            Request.Proxy.Credentials = new NetworkCredential(auth.UserName,
                                pSingleton<pST_Crypto>.Instance.Decrypt(auth.UserPwd, false));
                        }
                        else
                        {
                            // Any other type gets a hand-built Basic header: user:password in the
                            // system default encoding, Base64-encoded. For user u and password p
                            // the header value is Basic dTpw.
                            var authInfo = $@"{auth.UserName}:{pSingleton<pST_Crypto>.Instance.Decrypt(auth.UserPwd, false)}";
                            Request.Headers.Add("Proxy-Authorization", $@"Basic {Convert.ToBase64String(Encoding.Default.GetBytes(authInfo))}");
                        }
                    }

                }

            }


        }
    }

    /// <summary>
    /// Posts a file as a multipart form to UploadUrl, or to UploadKUrl when constructed with
    /// uploadK, and checks the reply in the format that endpoint returns.
    /// </summary>
    internal class HttpUploadFile : HttpRequest
    {
        private readonly bool _uploadK;

        /// <summary>
        /// Filled only in plain mode, with the reply split on '#'. It stays null in K mode or when
        /// the request fails before parsing, and it keeps the split even when the field-count check
        /// throws.
        /// </summary>
        public string[] Result
        {
            get; private set;
        }

        public HttpUploadFile(bool uploadK = false)
            : base(uploadK? EnumTypeRequest.UploadKRequest: EnumTypeRequest.UploadRequest)
        {
            _uploadK = uploadK;
        }

        public bool SendFile(string pFilePath, bool writeResult = true)
        {
            var beginTime = DateTime.Now.Ticks;
            try
            {
                using (var form = new MultiPartForm(Request))
                {
                    // Form fields are method, the decrypted admin password, and the file under the
                    // field name uploadFile.
                    form.AddData("method", "post");
                    form.AddData("pwd", pSingleton<pST_Crypto>.Instance.Decrypt(Settings.AdminPwd, false));
                    form.AddFile("uploadFile", pFilePath);
                }


                // слушаем запрос
                string response;
                using (var hwrResponse = (HttpWebResponse)Request.GetResponse())
                {
                    // A length of exactly 0 is reported as a likely wrong admin password. An
                    // unknown length (-1) passes on to reading.
                    if (hwrResponse.ContentLength == 0)
                    {
                        throw new Exception("Ошибка отправки файла\r\nВозможно указан неправильный пароль администратора");
                    }

                    var stream = hwrResponse.GetResponseStream();
                    if (stream == null) throw new Exception("Ошибка отправки файла\r\nВозможно указан неправильный адрес");

                    var receiveStream = new StreamReader(stream, true);

                    response = receiveStream.ReadToEnd();

                    receiveStream.Close();
                    hwrResponse.Close();
                }

                if (_uploadK)
                {
                    int res;
                    // K mode accepts only a body that parses as the integer 0. Any other text,
                    // including a non-zero code, becomes the exception message and is logged.
                    if (!int.TryParse(response, out res) || res != 0)
                    {
                        throw new Exception(response);
                    }
                }
                else
                {
                    Result = response.Split('#');

                    // Plain mode expects exactly nine fields, that is eight '#' separators. For
                    // example, a#b#c#d#e#f#g#h#i passes, while a reply without '#' gives one field
                    // and is logged as an error.
                    if (Result.Length != 9)
                    {
                        throw new Exception(response);
                    }

                }

                if (writeResult)
                {
                    // The result file name is relative, so it lands in the current working
                    // directory, not in the executable's folder where settings and log live.
                    using (var sw = new StreamWriter("PrivOffUpload.result", false, Encoding.Default))
                    {
                        sw.WriteLine(response);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with isAppend false, so they replace the previous log
                // content.
                pSingleton<pST_Log>.Instance.Write(ex);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Uploads a local file to the FTP folder under the remote name given at construction; the
    /// local path passed to SendFile can differ from that name.
    /// </summary>
    internal class FtpUploadFile : HttpRequest
    {
        public FtpUploadFile(string pFileName)
            : base(EnumTypeRequest.FtpUploadRequest, pFileName)
        {
        }

        public bool SendFile(string pFilePath, bool writeResult = true)
        {
            try
            {
                //Задаем общую длину загружаемых данных (байты файла без перекодировки)
                var data = File.ReadAllBytes(pFilePath);

                // The whole file is read into memory first so its exact length can be set before
                // the stream is opened; a large file needs the same amount of memory.
                Request.ContentLength = data.Length;

                //Записываем данные в поток запроса
                using (var stream = Request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                //Получаем ответ
                var response = (FtpWebResponse)Request.GetResponse();
                response.Close();

                if (writeResult)
                {
                    using (var sw = new StreamWriter("PrivOffUpload.result", false, Encoding.Default))
                    {
                        // The result line records the local path and the server's status text.
                        sw.WriteLine("File {0} uploaded successfuly to ftp. ({1})", pFilePath, response.StatusDescription);
                    }
                }
            }
            catch (Exception ex)
            {
                pSingleton<pST_Log>.Instance.Write(ex);
                return false;
            }

            return true;
        }

    }

    /// <summary>
    /// Sends a mode change for one tsg code and treats the server's numeric reply as the outcome.
    /// </summary>
    internal class HttpSetMode : HttpRequest
    {
        public HttpSetMode()
            : base(EnumTypeRequest.SetModeRequest)
        {
        }

        public bool SetMode(string pTsgCode, int pMode)
        {
            try
            {
                // формируем строку {0,1}
                var sb = new StringBuilder();
                // Fields are escaped with Uri.EscapeDataString, so a password containing & or =
                // cannot split the form, while pMode is written as a plain integer. For password
                // p&1, tsg 42 and mode 1 the body is pwd=p%261&tsg=42&mode=1.
                sb.AppendFormat("pwd={0}&tsg={1}&mode={2}",
                    Uri.EscapeDataString(pSingleton<pST_Crypto>.Instance.Decrypt(Settings.AdminPwd, false)),
                    Uri.EscapeDataString(pTsgCode), pMode);

                var postBytes = Encoding.UTF8.GetBytes(sb.ToString());

                Request.ContentType = "application/x-www-form-urlencoded";
                // The length is the UTF-8 byte count, which equals the character count here
                // because escaping leaves only ASCII.
                Request.ContentLength = postBytes.Length;

                // пишем строку в запрос
                using (Stream requestStream = Request.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }

                // слушаем запрос
                string response;
                using (var hwr = (HttpWebResponse)Request.GetResponse())
                {
                    if (hwr.ContentLength == 0)
                    {
                        throw new Exception("Ошибка установки режима\r\nВозможно указан неправильный пароль администратора");
                    }

                    var stream = hwr.GetResponseStream();
                    if (stream == null) throw new Exception("Ошибка установки режима\r\nВозможно указан неправильный адрес");

                    var receiveStream = new StreamReader(stream, true);

                    response = receiveStream.ReadToEnd();
                    receiveStream.Close();
                    hwr.Close();
                }

                int res;
                // A numeric reply of 0 is success. A non-zero number, or text that is not a
                // number, throws and is logged instead.
                if (int.TryParse(response, out res))
                {
                    if (res != 0)
                    {
                        throw new Exception($@"Ошибка установки режима с кодом возврата {res}");
                    }
                }
                else
                {
                    throw new Exception($"Ошибка установки режима\r\n{response}");
                }

                pSingleton<pST_Log>.Instance.WriteResult(res);

            }
            catch (Exception ex)
            {
                pSingleton<pST_Log>.Instance.Write(ex);
                return false;
            }

            return true;
        }
    }


    /// <summary>
    /// Posts the admin password and a tsg code, then saves the returned body as a file in the given
    /// folder.
    /// </summary>
    internal class HttpDownloadFile : HttpRequest
    {
        public HttpDownloadFile()
            : base(EnumTypeRequest.DownloadRequest)
        {
        }

        public bool ReceiveFile(string pPath, string pTsgCode, string pFileName = null)
        {

            try
            {
                // формируем строку {0,1}
                var sb = new StringBuilder();
                // Same escaped form body as HttpSetMode, without the mode field.
                sb.AppendFormat("pwd={0}&tsg={1}", Uri.EscapeDataString(pSingleton<pST_Crypto>.Instance.Decrypt(Settings.AdminPwd, false)),
                    Uri.EscapeDataString(pTsgCode));

                var postBytes = Encoding.UTF8.GetBytes(sb.ToString());

                Request.ContentType = "application/x-www-form-urlencoded";
                Request.ContentLength = postBytes.Length;

                // пишем строку в запрос
                using (Stream requestStream = Request.GetRequestStream())
                {
                    requestStream.Write(postBytes, 0, postBytes.Length);
                }

                // слушаем запрос
                using (var hwr = (HttpWebResponse)Request.GetResponse())
                {
                    if (hwr.ContentLength == 0)
                    {
                        throw new Exception("Ошибка приема файла\r\nВозможно указан неправильный пароль администратора");
                    }

                    string fileName;
                    if (string.IsNullOrEmpty(pFileName))
                    {
                        // The name is everything after the first '=' in Content-Disposition,
                        // passed through Path.GetFileName to drop any directory part. For
                        // attachment;filename=a.txt this gives a.txt.
                        fileName = hwr.GetResponseHeader("Content-Disposition");
                        fileName = Path.GetFileName(fileName.Substring(fileName.IndexOf("=", StringComparison.Ordinal) + 1));
                    }
                    else
                    {
                        fileName = pFileName;
                    }

                    // если все же не заполнен
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // The fallback name is the tsg code followed by the local time as
                        // yyyy-MM-ddTHH-mm-ss, with hyphens instead of colons, which Windows file
                        // names forbid, plus .txt.
                        fileName = pTsgCode + DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss") + ".txt";
                    }

                    var stream = hwr.GetResponseStream();
                    if (stream == null) throw new Exception("Ошибка приема файла\r\nВозможно указан неправильный адрес");

                    // файл сохраняется байт в байт, без перекодировки
                    using (var fileStream = File.Create(Path.Combine(pPath, fileName)))
                    {
                        stream.CopyTo(fileStream);
                    }
                    hwr.Close();
                }
            }
            catch (Exception ex)
            {
                pSingleton<pST_Log>.Instance.Write(ex);
                return false;
            }
            return true;
        }

    }


    /// <summary>
    /// Fetches a file with a GET to a URL built from the tsg code; no form body or password is
    /// sent.
    /// </summary>
    internal class HttpDownloadPlatidoFile : HttpRequest
    {
        private readonly string _tsgCode;

        public HttpDownloadPlatidoFile(string tsgCode)
            : base(EnumTypeRequest.DownloadPlatidoRequest, tsgCode)
        {
            _tsgCode = tsgCode;
        }

        public bool ReceiveFile(string pPath, string pFileName = null)
        {

            try
            {
                // слушаем запрос
                using (var hwr = (HttpWebResponse)Request.GetResponse())
                {
                    if (hwr.ContentLength == 0)
                    {
                        throw new Exception("Ошибка приема файла\r\nВозможно указан неправильный пароль администратора");
                    }

                    string fileName;
                    if (string.IsNullOrEmpty(pFileName))
                    {
                        fileName = hwr.GetResponseHeader("Content-Disposition");
                        fileName = Path.GetFileName(fileName.Substring(fileName.IndexOf("=", StringComparison.Ordinal) + 1));
                    }
                    else
                    {
                        fileName = pFileName;
                    }

                    // если все же не заполнен
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // Same fallback naming as HttpDownloadFile, but with an .xml extension.
                        fileName = _tsgCode + DateTime.Now.ToString("yyyy-MM-ddTHH-mm-ss") + ".xml";
                    }

                    var stream = hwr.GetResponseStream();
                    if (stream == null) throw new Exception("Ошибка приема файла\r\nВозможно указан неправильный адрес");

                    // файл сохраняется байт в байт, без перекодировки
                    using (var fileStream = File.Create(Path.Combine(pPath, fileName)))
                    {
                        stream.CopyTo(fileStream);
                    }
                    hwr.Close();
                }
            }
            catch (Exception ex)
            {
                pSingleton<pST_Log>.Instance.Write(ex);
                return false;
            }
            return true;
        }

    }

    /// <summary>
    /// XML shape read by LoadSmsParams: a SendSms root element with unqualified child elements.
    /// </summary>
    [XmlRoot(Namespace = "", IsNullable = false)]
    [XmlType(AnonymousType = true)]
    public class SendSms
    {
        /// <summary>
        /// Serialized as a Receivers element holding one Phone element per number.
        /// </summary>
        [XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [XmlArrayItem("Phone", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
        public string[] Receivers
        {
            get;
            set;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Sender
        {
            get;
            set;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Message
        {
            get;
            set;
        }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DateTime DeliveryTime
        {
            get;
            set;
        }

        /// <summary>
        /// Follows XmlSerializer's Specified convention: DeliveryTime is written only when this is
        /// true, and reading sets it true when the element is present. XmlIgnore keeps the flag
        /// itself out of the XML.
        /// </summary>
        [XmlIgnore]
        public bool DeliveryTimeSpecified
        {
            get;
            set;
        }
    }
}
