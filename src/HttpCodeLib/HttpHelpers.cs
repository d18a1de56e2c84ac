/*
 * Sends one web request built from an HttpItems and returns the body, decoded as text, in an
 * HttpResults. The request is filled from the settings, sent, and its response body is copied into
 * memory and then decoded. The charset comes from the response's Content-Type header, or UTF-8 if
 * there is none. A failing request still returns a result: an error response's body is read like
 * any other, and a failure with no response at all gives the exception message as Html.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HttpCodeLib
{
    public class HttpHelpers
    {
        /// <summary>
        /// 发送请求并返回页面内容。请求失败时不抛出异常：Html 为错误响应的内容，没有响应时为错误信息。
        /// </summary>
        public HttpResults GetHtml(HttpItems objHttpItems)
        {
            HttpRequest hr = new HttpRequest();
            hr.objHttpCodeItem = objHttpItems;
            hr.request = (HttpWebRequest)WebRequest.Create(objHttpItems.URL);
            // A null Method falls back to GET; any other value is passed through unchanged.
            hr.request.Method = objHttpItems.Method ?? "GET";
            hr.request.Accept = objHttpItems.Accept;
            hr.request.ContentType = objHttpItems.ContentType;
            hr.request.Referer = objHttpItems.Referer;
            hr.request.UserAgent = objHttpItems.UserAgent;
            hr.request.Timeout = HttpRequest.DefaultTimeOutSpan;
            hr.request.ReadWriteTimeout = HttpRequest.DefaultTimeOutSpan;
            try
            {
                hr.response = (HttpWebResponse)hr.request.GetResponse();
            }
            catch (WebException ex)
            {
                // For an error status such as 404, the WebException still carries the server's
                // response, so its body is read below like a normal page.
                hr.response = ex.Response as HttpWebResponse;
                // With no response at all (for example, a refused connection), only the exception
                // message can be returned, and there is nothing to close.
                if (hr.response == null)
                {
                    hr.result.Html = ex.Message;
                    return hr.result;
                }
            }
            try
            {
                //响应头未指明编码时按 UTF-8 解码
                string contentType = hr.response.ContentType ?? "";
                int index = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                // Takes the text after "charset=" up to the next ';', without spaces or quotes.
                // For example, "text/html; charset=\"utf-8\"; x" gives "utf-8".
                hr.encoding = index < 0 ? Encoding.UTF8 : Encoding.GetEncoding(contentType.Substring(index + 8).Split(';')[0].Trim(' ', '"'));
                hr.streamResponse = hr.response.GetResponseStream();
                // The whole body is buffered before decoding, so a multi-byte character is never
                // split between two reads.
                hr.streamResponse.CopyTo(hr.MemoryStream);
                hr.result.Html = hr.encoding.GetString(hr.MemoryStream.ToArray());
            }
            catch (Exception ex) when (ex is IOException || ex is WebException)
            {
                hr.result.Html = ex.Message;
            }
            finally
            {
                // The response is closed on every path after it was obtained, whether reading
                // succeeded or failed.
                hr.response.Close();
            }
            return hr.result;
        }
    }
}
