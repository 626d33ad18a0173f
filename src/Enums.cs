namespace PrivOffUpload {
  using System;
  using System.Xml.Serialization;
  #region Enum
  /// <summary>
  /// Тип аутентификации прокси
  /// </summary>
  [Serializable]
  [XmlType(Namespace = "http://ixviviaspb.ru/private/office/upload")]
  public enum AuthProxyEnum
  {
    /// <summary>
    /// Базовая
    /// </summary>
    Basic,

    /// <summary>
    /// Windows
    /// </summary>
    Windows
  }

  /// <summary>
  /// Команды программы
  /// </summary>
  public enum Commands
  {
    /// <summary>
    /// The order follows pST_ProcessArgs._commands: a command's index there is its value here.
    /// </summary>
    MakeSettings,
    Upload,
    Download,
    SetMode,
    FtpUpload,
    SendSms,
    DownloadPlatido,
    UploadReceipt,
    Payments,
    Statuses,
    /// <summary>
    /// Undefined comes last, so adding a command before it moves its numeric value.
    /// </summary>
    Undefined
  }
  #endregion
}
