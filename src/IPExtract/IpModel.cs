/*
 * Holds one proxy entry's fields, all as plain strings, from Ip and Port to ValidateTime.
 */
namespace IPExtract
{
    public class IpModel
    {
        public string Ip { get; set; }
        public string Port { get; set; }
        public string Address { get; set; }
        public string Anonymity { get; set; }
        public string Type { get; set; }
        public string ValidateTime { get; set; }
    }
}
