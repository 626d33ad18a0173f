namespace PrivOffUpload.Kassa {
  using System;
  using System.Xml.Serialization;

  /// <summary>
  /// Методы операции
  /// </summary>
  [Serializable]
  [XmlType(AnonymousType = true)]
  public enum PaymentsMethod {
    /// <summary>
    /// приход
    /// </summary>
    income,

    /// <summary>
    /// возврат прихода
    /// </summary>
    income_return,

    /// <summary>
    /// расход
    /// </summary>
    outcome,

    /// <summary>
    /// возврат расхода
    /// </summary>
    outcome_return
  }
}
