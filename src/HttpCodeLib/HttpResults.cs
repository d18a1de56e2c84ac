namespace HttpCodeLib
{
    /// <summary>
    /// 返回参数类
    /// </summary>
    public class HttpResults
    {
        public string Html { get; set; }
    }
}
