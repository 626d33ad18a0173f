/*
 * Builds a multipart/form-data request body in memory and sends it only when disposed. The
 * constructor sets the request's content type with a boundary. AddData and AddFile then append
 * parts to the buffer in call order. Dispose closes the body, sets the length and copies the
 * buffer into the request stream. So every part must be added before Dispose, and the request must
 * still be able to accept a body at that point.
 */
namespace PrivOffUpload
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Net;
    using System.Text;

    #endregion

    /// <summary>
    /// <para>Формирует тело запроса multipart/form-data и отправляет его при Dispose.</para>
    /// </summary>
    internal class MultiPartForm : IDisposable
    {
        private readonly WebRequest _request;
        /// <summary>
        /// The boundary is four dashes plus the 32 hex digits of a new GUID. It changes with each
        /// form.
        /// </summary>
        private readonly string _boundary = "----" + Guid.NewGuid().ToString("N");
        private readonly MemoryStream _body = new MemoryStream();

        public MultiPartForm(WebRequest pRequest)
        {
            _request = pRequest;
            // The content type has to name the same boundary that Write puts between the parts, or
            // the server cannot split the body.
            _request.ContentType = "multipart/form-data; boundary=" + _boundary;
        }

        /// <summary>
        /// <para>Добавляет текстовое поле формы.</para>
        /// </summary>
        public void AddData(string pName, string pValue)
        {
            Write($"--{_boundary}\r\nContent-Disposition: form-data; name=\"{pName}\"\r\n\r\n{pValue}\r\n");
        }

        /// <summary>
        /// <para>Добавляет файл: его имя и содержимое без изменений.</para>
        /// </summary>
        public void AddFile(string pName, string pFilePath)
        {
            var data = File.ReadAllBytes(pFilePath);
            Write($"--{_boundary}\r\nContent-Disposition: form-data; name=\"{pName}\"; filename=\"{Path.GetFileName(pFilePath)}\"\r\n" +
                  "Content-Type: application/octet-stream\r\n\r\n");
            // File bytes go in raw. Only the part headers pass through UTF-8 encoding.
            _body.Write(data, 0, data.Length);
            Write("\r\n");
        }

        /// <summary>
        /// <para>Закрывает тело и пишет его в поток запроса.</para>
        /// </summary>
        public void Dispose()
        {
            // A boundary followed by "--" ends the body. Without it the last part is left open.
            Write($"--{_boundary}--\r\n");
            // ContentLength is set from the finished buffer before GetRequestStream, since a web
            // request's length cannot be set once its stream is open.
            _request.ContentLength = _body.Length;
            using (var stream = _request.GetRequestStream())
            {
                _body.WriteTo(stream);
            }
            _body.Dispose();
        }

        private void Write(string pText)
        {
            var bytes = Encoding.UTF8.GetBytes(pText);
            _body.Write(bytes, 0, bytes.Length);
        }
    }
}
