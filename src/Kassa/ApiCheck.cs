using System;

namespace PrivOffUpload.Kassa
{
	/// <summary>
	/// Оператор яндекс.кассы
	/// </summary>
	public class ApiCheck
	{
		/// <summary>
		/// Every request gets a fresh random id, so a new ApiCheck never reuses an earlier one.
		/// </summary>
		public ApiCheck(string pMethod)
		{
			// Takes 13 hex characters of a GUID with its dashes removed (32 hex in all).
			// SendPayments replaces this with the caller's id or a full 32-character GUID.
			requestId = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 13);
			// The method has a private setter, so it can only be set here and stays fixed for the
			// object's lifetime.
			method = pMethod;
		}
		/// <summary>
		/// Идентификатор запроса. Уникальная строка символов
		/// </summary>
		public string requestId { get; set; }
		/// <summary>
		/// Токен идентификации в группе касс
		/// </summary>
		public string groupToken { get; set; }
		/// <summary>
		/// Метод
		/// </summary>
		public string method { get; private set; }
		/// <summary>
		/// параметры
		/// </summary>
		public paramsClass @params { get; set; }
	}
	/// <summary>
	/// Информация о покупателе
	/// </summary>
	public class PersonaClass
	{
		/// <summary>
		/// Лицевой счет
		/// </summary>
		public string Account { get; set; }
		/// <summary>
		/// ФИО
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Адрес электронной почты для отправки чека
		/// </summary>
		public string Email { get; set; }
		/// <summary>
		/// Телефон для отправки чека
		/// </summary>
		public string Phone { get; set; }
	}
	/// <summary>
	/// Информация о товаре
	/// </summary>
	public class DocItemClass
	{
		/// <summary>
		/// Количество
		/// </summary>
		public int Qty { get; set; }
		/// <summary>
		/// Сумма
		/// </summary>
		public int Price { get; set; }
		/// <summary>
		/// Описание
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Тип предмета платежа
		/// </summary>
		public int PaymentItem { get; set; }
		/// <summary>
		/// Способ платежа
		/// </summary>
		public int PaymentType { get; set; }
		/// <summary>
		/// Ставка НДС
		/// </summary>
		public int Tax { get; set; }
	}
	/// <summary>
	/// Параметры
	/// </summary>
	public class paramsClass
	{
		/// <summary>
		/// Информация о покупателе
		/// </summary>
		public PersonaClass Persona { get; set; }
		/// <summary>
		/// Способ доставки фискального чека
		/// </summary>
		public string SendCheck { get; set; }
		/// <summary>
		/// дата платежа
		/// </summary>
		public string DatePayment { get; set; }
		/// <summary>
		/// Массив с позициями
		/// </summary>
		public DocItemClass[] DocItems { get; set; }
		/// <summary>
		/// Тип итоговой суммы
		/// </summary>
		public int SumTypePayment { get; set; }
	}
	/// <summary>
	/// Результат операции
	/// </summary>
	public class PayResponse
	{
		/// <summary>
		/// Идентификатор платежа в системе Яндекс.Касса
		/// </summary>
		public int transaction_id { get; set; }
	}
}
