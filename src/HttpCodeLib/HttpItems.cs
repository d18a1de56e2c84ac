/*
 * Carries the settings GetHtml copies onto each request: the URL, the method (null means GET) and
 * the headers.
 */
namespace HttpCodeLib
{
    /// <summary>
    /// 请求参数类
    /// </summary>
    public class HttpItems
    {
        public string URL { get; set; }
        public string Method { get; set; }
        public string Accept { get; set; }
        public string ContentType { get; set; }
        public string Referer { get; set; }
        public string UserAgent { get; set; }
    }
}
