// Stand-in for the EltaTo.SNEBS library: a service seen on the event bus.
using System;
using System.Net;

namespace EltaTo.SNEBS
{
    /// <summary>
    /// A service as it announced itself: class, id, name, address and service port.
    /// </summary>
    public class SNEBSPeer
    {
        private readonly string _svcClass;
        private readonly string _svcId;
        private readonly string _niceName;

        internal SNEBSPeer(string svcClass, string svcId, string niceName, IPAddress ipAddress, int svcPort)
        {
            _svcClass = svcClass;
            _svcId = svcId;
            _niceName = niceName;
            IPAddress = ipAddress;
            SvcPort = svcPort;
        }

        public IPAddress IPAddress { get; private set; }

        public int SvcPort { get; private set; }

        public bool IsSvcClassSameAs(string svcClass)
        {
            return string.Equals(_svcClass, svcClass, StringComparison.Ordinal);
        }

        public bool IsSvcIDSameAs(string svcId)
        {
            return string.Equals(_svcId, svcId, StringComparison.Ordinal);
        }

        public override string ToString()
        {
            return _svcClass + "/" + _svcId + " \"" + _niceName + "\" at " + IPAddress + ":" + SvcPort;
        }
    }
}
