namespace PrivOffUpload.ePochta {
  using System;
  using System.Collections.Generic;
  using System.Net;
  using System.IO;
  using System.Reflection;
  using System.Security.Cryptography;
  using System.Text;
  using System.Text.RegularExpressions;

  /// <summary>
  /// Отправка HTTP запросов в sms шлюз
  /// </summary>
  abstract class HttpPochtaRequest {
    #region Fields

    /// <summary>
    /// Секретный ключ
    /// </summary>
    private readonly String _privateKey;

    /// <summary>
    /// Интерфейс, с помощью которого будут создаваться запросы
    /// </summary>
    private readonly WebRequest _request;

    /// <summary>
    /// Параметры запроса
    /// </summary>
    protected SortedDictionary<String, String> RequestParams;

    #endregion

    #region Enums

    /// <summary>
    /// Методы работы с API ePochta
    /// </summary>
    protected enum EnumApiMethod {
      /// <summary>
      /// Отправка сообщения на номер мобильного телефона.
      /// Отправка платных СМС - сообщений.
      /// </summary>
      [Method("sendSMS")]
      SendSms,

      /// <summary>
      /// Отправка сообщения на список номеров мобильных телефонов
      /// </summary>
      [Method("sendsmsgroup")]
      SendSmsGroup
    }

    /// <summary>
    /// Получение имени метода для данного значения перечислителя
    /// </summary>
    /// <param name="pApiMethod">Метод</param>
    /// <returns>Возвращает имя метода</returns>
    private static string GetMethod(EnumApiMethod pApiMethod)
    {
      FieldInfo fInfo = pApiMethod.GetType().GetField(pApiMethod.ToString());
      MethodAttribute[] attributes = (MethodAttribute[])fInfo.GetCustomAttributes(typeof(MethodAttribute), false);
      // A member without a Method attribute yields an empty name, giving a URL ending in "/".
      return (attributes.Length > 0) ? attributes[0].Method : String.Empty;
    }

    #endregion

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="pMethod">Вызываемый метод</param>
    /// <param name="isTest">Тестовая отправка</param>
    protected HttpPochtaRequest(EnumApiMethod pMethod, bool isTest) {
      var settings = pSingleton<pST_Utils>.Instance.LoadSettings();
      if (settings.SmsSettings == null || String.IsNullOrEmpty(settings.SmsSettings.SmsUrl))
        throw new Exception("Не указан URL запроса");
      _privateKey = pSingleton<pST_Crypto>.Instance.Decrypt(settings.SmsSettings.PrivateKey, false);
      // The method name from the Method attribute becomes the last URL path segment and is also
      // sent as the action parameter.
      _request = WebRequest.Create(settings.SmsSettings.SmsUrl + "/" + GetMethod(pMethod));
      _request.Method = "POST";
      ((HttpWebRequest)_request).ServicePoint.Expect100Continue = false;
      // Установка прокси сервера
      if (settings.Proxy != null) {
        _request.Proxy = new WebProxy(settings.Proxy.ProxyServer, settings.Proxy.ProxyPort);
        if (settings.Proxy.Item != null) {
          // Any proxy item other than AuthProxyType falls back to the current Windows user's
          // credentials.
          if (settings.Proxy.Item as AuthProxyType == null) {
            _request.Proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
          } else {
            var authProxyType = settings.Proxy.Item as AuthProxyType;
            if (authProxyType.AuthType1 == AuthProxyEnum.Windows) {
              _request.Proxy.Credentials = new NetworkCredential(authProxyType.UserName,
                                                                 pSingleton<pST_Crypto>.Instance.
                                                                   Decrypt(authProxyType.UserPwd, false));

            } else {
              // Basic proxy login is sent as a header built by hand from "user:password" in the
              // system default encoding, not through Proxy.Credentials.
              var basicAuthorization = String.Format("{0}:{1}",authProxyType.UserName, pSingleton<pST_Crypto>.Instance.
                                                                   Decrypt(authProxyType.UserPwd, false));
                    _request.Headers.Add("Proxy-Authorization", string.Format("Basic {0}",
                                 Convert.ToBase64String(Encoding.Default.GetBytes(basicAuthorization))));
            }
          }
        }
      }

      var sender = settings.SmsSettings.Sender;
      // Only the first 11 characters of the sender name are sent, so "ABCDEFGHIJKLM" is posted as
      // "ABCDEFGHIJK".
      if (sender.Length > 11)
        sender = sender.Remove(11);

      RequestParams = new SortedDictionary<string, string> {
        {"version", "3.0"},
        {"action", GetMethod(pMethod)},
        {"key", pSingleton<pST_Crypto>.Instance.Decrypt(settings.SmsSettings.PublicKey, false)},
        {"sender", sender}
      };
      // Тестовый запрос
      if (isTest) RequestParams.Add("test", "1");
      
    }

    /// <summary>
    /// Отправка запроса
    /// </summary>
    /// <returns>Возвращает ответ сервера</returns>
    public String SendRequest() {
      var strParams = new StringBuilder();
      try {
        // Формирование запроса
        foreach (var param in RequestParams) {
          // Values are URL-encoded in the body; the checksum is computed over the plain values.
          strParams.AppendFormat("{0}={1}&", param.Key, Uri.EscapeDataString(param.Value));
        }

        // The checksum is computed over the values only, concatenated in key order because
        // RequestParams is a SortedDictionary, then the private key is appended; the sum pair
        // itself is excluded from the hash, so it must be added after the loop.
        strParams.AppendFormat("sum={0}&userapp=ixvivia", MakeMd5(RequestParams));
        var data = Encoding.UTF8.GetBytes(strParams.ToString());

        // Отправка запроса
        _request.ContentType = "application/x-www-form-urlencoded";
        _request.ContentLength = data.Length;
        using (var requestStream = _request.GetRequestStream()) {
          requestStream.Write(data, 0, data.Length);
        }

        // Обработка ответа
        using (var response = (HttpWebResponse) _request.GetResponse()) {
          var stream = response.GetResponseStream();
          if (stream == null)
            throw new Exception(@"Ошибка работы с СМС шлюзом
Возможно указан неправильный адрес");
          var reader = new StreamReader(stream, true);
          var strResponse = reader.ReadToEnd();

          // Очистка буферов
          reader.Close();
          response.Close();

          return strResponse;
        }
      } catch (Exception exception) {
        // The wrapping message contains the whole request body, including the public key and the
        // checksum.
        throw new Exception(String.Format("Ошибка отправки запроса ({0})", strParams), exception);
      }
    }

    /// <summary>
    /// Очистка телефонных номеров <c>pPhoneNumbers</c> от не числовых символов
    /// </summary>
    /// <param name="pPhoneNumbers">Телефонные номера</param>
    protected void ClearPhoneNumbers(ref List<String> pPhoneNumbers)
    {
      // Letters, both Latin and Cyrillic, along with dots, commas, dashes, brackets, whitespace
      // and '+' are removed; other symbols such as '#' or '/' remain.
      var rx = new Regex(@"([a-z]*[а-я]*[\.\,\-\(\)\s\+]*)+", RegexOptions.IgnoreCase);
      for (var i = 0; i < pPhoneNumbers.Count; i++) {
        pPhoneNumbers[i] = rx.Replace(pPhoneNumbers[i], String.Empty);
      }
    }

    /// <summary>
    /// Очистка телефонных номеров <c>pPhoneNumber</c> от не числовых символов
    /// </summary>
    /// <param name="pPhoneNumber">Телефонный номер</param>
    protected void ClearPhoneNumber(ref String pPhoneNumber)
    {
      var rx = new Regex(@"([a-z]*[а-я]*[\.\,\-\(\)\s\+]*)+", RegexOptions.IgnoreCase);
      pPhoneNumber = rx.Replace(pPhoneNumber, String.Empty);
    }


    /// <summary>
    /// Вычисление строкового представления контрольной суммы
    /// </summary>
    /// <param name="pArgs">Параметры запроса</param>
    /// <returns>Контрольная сумма в шестнадцатеричном формате</returns>
    private string MakeMd5(SortedDictionary<String, String> pArgs)
    {
      var vals = new String[pArgs.Values.Count];
      pArgs.Values.CopyTo(vals, 0);
      // Keys take no part in the hash, so reordering or renaming parameters changes only which
      // value comes first; the gateway must join values in the same key order.
      var inStr = new StringBuilder(String.Join("", vals));
      inStr.Append(_privateKey);

      // вычисление хеша
      var hash = MD5.Create();
      byte[] md5Hash = hash.ComputeHash(Encoding.UTF8.GetBytes(inStr.ToString()));
      inStr = new StringBuilder();
      // Each byte becomes two lowercase hex digits, giving a 32-character string for the 16-byte
      // MD5 hash.
      foreach (byte b in md5Hash)
        inStr.Append(b.ToString("x2"));

      return inStr.ToString();
    }
  }
}
