// Stand-in for the EltaTo.SNEBS library: the event-bus client, over UTF-8 JSON datagrams on the loopback UDP port SNEBS_PORT.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Alvotor.Logging;

namespace EltaTo.SNEBS
{
    /// <summary>
    /// Listens on 127.0.0.1:SNEBS_PORT (environment, default 47800), announces itself with a
    /// "join" and raises OnJoin, OnUpdate, OnLeave and OnMessage on its receive thread for every
    /// datagram of another service. Stop says "leave" and closes the socket without waiting for
    /// the receive thread, which may be blocked in a handler.
    /// </summary>
    public class SNEBSClient
    {
        public delegate void PeerDelegate(SNEBSPeer record);
        public delegate void MessageDelegate(SNEBSMessage message);

        private readonly string _svcClass;
        private readonly string _svcId;
        private readonly object _locker = new object();
        private UdpClient _udp = null;
        private LogMessageSource _logSource = new LogMessageSource("SNEBS", "SNEBSClient");

        public SNEBSClient(string serviceClass, string serviceId)
        {
            _svcClass = serviceClass;
            _svcId = serviceId;
            NiceName = serviceId;
            LogFilter = LogLevel.Warning;
        }

        public string NiceName { get; set; }

        public LogLevel LogFilter { get; set; }

        private static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("SNEBS_PORT"), out port) ? port : 47800;
            }
        }

        public void Start()
        {
            lock (_locker)
            {
                if (_udp != null)
                {
                    return;
                }
                UdpClient udp = new UdpClient();
                udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, Port));
                _udp = udp;
                Thread thread = new Thread(() => Receive(udp));
                thread.IsBackground = true;
                thread.Name = "SNEBS receiver";
                thread.Start();
            }
            Send("join");
            Log("Started on port " + Port, LogLevel.Informational);
        }

        /// <summary>
        /// Safe to call more than once, and from a thread a handler is waiting for.
        /// </summary>
        public void Stop()
        {
            if (Send("leave"))
            {
                Log("Stopped", LogLevel.Informational);
            }
            lock (_locker)
            {
                if (_udp != null)
                {
                    _udp.Close();
                    _udp = null;
                }
            }
        }

        private bool Send(string kind)
        {
            JsonObject o = new JsonObject { ["kind"] = kind, ["svcClass"] = _svcClass, ["svcId"] = _svcId, ["niceName"] = NiceName, ["ip"] = "127.0.0.1", ["port"] = 0 };
            byte[] data = Encoding.UTF8.GetBytes(o.ToJsonString());
            lock (_locker)
            {
                if (_udp == null)
                {
                    return false;
                }
                try
                {
                    _udp.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, Port));
                }
                catch (Exception e)
                {
                    Log("Unable to send " + kind + " (" + e.Message + ")", LogLevel.Error);
                }
                return true;
            }
        }

        private void Receive(UdpClient udp)
        {
            while (true)
            {
                byte[] data = null;
                try
                {
                    IPEndPoint remote = null;
                    data = udp.Receive(ref remote);
                }
                catch (Exception)
                {
                }
                // Once Stop has closed this socket the thread ends.
                lock (_locker)
                {
                    if (_udp != udp)
                    {
                        return;
                    }
                }
                try
                {
                    if (data != null)
                    {
                        Dispatch(data);
                    }
                }
                catch (Exception e)
                {
                    Log("Datagram not handled (" + e.Message + ")", LogLevel.Warning);
                }
            }
        }

        /// <summary>
        /// Decodes one datagram and raises its event. A malformed datagram throws, and Receive
        /// drops it.
        /// </summary>
        private void Dispatch(byte[] data)
        {
            JsonObject o = JsonNode.Parse(Encoding.UTF8.GetString(data)).AsObject();
            string kind = Text(o, "kind");
            string svcClass = Text(o, "svcClass");
            string svcId = Text(o, "svcId");
            if (kind == null || svcClass == null || svcId == null || (svcClass == _svcClass && svcId == _svcId))
            {
                return;
            }
            JsonNode port = o["port"];
            SNEBSPeer peer = new SNEBSPeer(svcClass, svcId, Text(o, "niceName"), IPAddress.Parse(Text(o, "ip") ?? "127.0.0.1"), port == null ? 0 : port.GetValue<int>());
            Log("Received " + kind + " from " + peer, LogLevel.Informational);
            // Copied under the lock and invoked outside it, so handlers can change subscriptions.
            PeerDelegate onPeer = null;
            MessageDelegate onMessage = null;
            lock (EventLocker)
            {
                if (kind == "join") onPeer = _onJoin;
                else if (kind == "update") onPeer = _onUpdate;
                else if (kind == "leave") onPeer = _onLeave;
                else if (kind == "message") onMessage = _onMessage;
            }
            if (onPeer != null) onPeer(peer);
            if (onMessage != null) onMessage(new SNEBSMessage(Text(o, "uri"), peer, Text(o, "body"), null));
        }

        private static string Text(JsonObject o, string name)
        {
            JsonNode node = o[name];
            if (node == null)
            {
                return null;
            }
            return node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
        }

        private void Log(string message, LogLevel level)
        {
            if (level >= LogFilter) Logger.GetInstance().Log(new LogMessage(_logSource, message, level));
        }

        #region [Support for Events]
        private object _eventLocker = new object();
        protected object EventLocker
        {
            get { return _eventLocker; }
        }
        protected PeerDelegate _onJoin = null;
        protected PeerDelegate _onUpdate = null;
        protected PeerDelegate _onLeave = null;
        protected MessageDelegate _onMessage = null;

        public event PeerDelegate OnJoin
        {
            add { lock (EventLocker) _onJoin += value; }
            // Removing null detaches every handler at once.
            remove { lock (EventLocker) { if (value == null) _onJoin = null; else _onJoin -= value; } }
        }
        public event PeerDelegate OnUpdate
        {
            add { lock (EventLocker) _onUpdate += value; }
            remove { lock (EventLocker) { if (value == null) _onUpdate = null; else _onUpdate -= value; } }
        }
        public event PeerDelegate OnLeave
        {
            add { lock (EventLocker) _onLeave += value; }
            remove { lock (EventLocker) { if (value == null) _onLeave = null; else _onLeave -= value; } }
        }
        public event MessageDelegate OnMessage
        {
            add { lock (EventLocker) _onMessage += value; }
            remove { lock (EventLocker) { if (value == null) _onMessage = null; else _onMessage -= value; } }
        }
        #endregion
    }
}
