namespace IPExtract
{
    public class IpModel
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Address { get; set; }
        public string AnonymousType1 { get; set; }
        public string Type1 { get; set; }
        public string Validate1 { get; set; }
    }
}
