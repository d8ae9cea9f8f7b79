// Stand-in for the EltaTo.SNEBS library: a message sent on the event bus.
namespace EltaTo.SNEBS
{
    /// <summary>
    /// A message: its URI (one of SNEBSURI), its sender (null for a message made locally)
    /// and its body as text.
    /// </summary>
    public class SNEBSMessage
    {
        private readonly string _body;

        public SNEBSMessage(string uri, SNEBSPeer from, string body, string extra)
        {
            URI = uri;
            From = from;
            // The extra text is not carried by the stand-in transport.
            _body = body;
        }

        public string URI { get; private set; }

        public SNEBSPeer From { get; private set; }

        public string BodyAsString
        {
            get { return _body ?? ""; }
        }
    }
}
