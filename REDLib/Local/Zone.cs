/*
 * Records a zone's number, address, port and the Client connection it uses.
 */
using REDLib.Networking;

namespace REDLib.Local
{
    public class Zone
    {
        public Client Client { get; set; }
        public byte Number { get; set; }
        public string IPAddress { get; set; }
        public int Port { get; set; }
    }
}
