/*
 * Holds the state of one HTTP exchange as public fields: the request and response objects, the
 * response stream, a memory buffer, an encoding, the request settings, a callback that takes
 * HttpResults, and a result object.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace HttpCodeLib
{
    class HttpRequest
    {
        //默认请求访问超时时间
        public const int DefaultTimeOutSpan = 3000;
        public HttpRequest()
        {

        }
        public int m_semaphore =0;
      public  Stream streamResponse;
      public Action<HttpResults> callBack;
        public HttpItems objHttpCodeItem;
        /// <summary>
        /// The buffer and the result are created with each instance, so every HttpRequest starts
        /// with its own empty ones.
        /// </summary>
        public MemoryStream MemoryStream=new MemoryStream();
        public Encoding encoding;
        /// <summary>
        /// 返回参数类
        /// </summary>
        public HttpResults result = new HttpResults();
        /// <summary>
        /// http request
        /// </summary>
        public HttpWebRequest request = null;
        /// <summary>
        /// response
        /// </summary>
        public HttpWebResponse response = null;
    }
}
