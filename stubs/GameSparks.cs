// Stand-in for the GameSparks Unity SDK (GS, requests and responses, match messages, the real-time
// session): plain, not the vendor's code. It talks to the server stand-in in stubs/GameSparksServer.
//
// - GS connects when it (or a request) is first used: TCP to GAMESPARKS_ADDRESS (host:port), by
//   default 127.0.0.1:7240, retried every 2 s while down; GS.Reconnect drops the link and connects
//   again at once. One JSON object per line both ways; Server.cs names the messages.
// - RT: each GameSparksRTUnity session opens its own TCP connection to the match's Host/Port (the
//   same server) and joins with the participant's AccessToken. Disconnect (or destroying the
//   component) ends it quietly; only a session lost otherwise reports onReady(false).
// - Every callback (request answers, message listeners, GS events, RT callbacks) runs on the main
//   thread: the network threads queue them and UnityEngine.EngineHost.FrameStarted drains the queue.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GameSparks.Api.Messages;
using GameSparks.Api.Responses;
using GameSparks.Core;
using GameSparks.RT;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparks.Core
{
    public static class GS
    {
        static GS()
        {
            GSClient.Start();
        }

        public static bool Available { get; private set; }
        public static bool Authenticated { get; private set; }

        public static event Action<bool> GameSparksAvailable;
        public static event Action<string> GameSparksAuthenticated;

        public static void Reconnect()
        {
            GSClient.Reconnect();
        }

        // Main thread only, from GSClient.
        internal static void SetAvailable(bool available)
        {
            if (!available)
            {
                Authenticated = false;
            }
            if (Available == available)
            {
                return;
            }
            Available = available;
            if (GameSparksAvailable != null)
            {
                GameSparksAvailable(available);
            }
        }

        internal static void SetAuthenticated(string userId)
        {
            Authenticated = true;
            if (GameSparksAuthenticated != null)
            {
                GameSparksAuthenticated(userId);
            }
        }
    }

    public class GSData
    {
        internal readonly JObject data;

        public GSData(JObject data)
        {
            this.data = data ?? new JObject();
        }

        public string JSON
        {
            get { return data.ToString(Formatting.None); }
        }

        public GSData GetGSData(string key)
        {
            JObject value = data[key] as JObject;
            return value != null ? new GSData(value) : null;
        }

        public int? GetInt(string key)
        {
            JToken value = data[key];
            if (value == null || (value.Type != JTokenType.Integer && value.Type != JTokenType.Float))
            {
                return null;
            }
            return (int)value;
        }

        public string GetString(string key)
        {
            JToken value = data[key];
            return value != null && value.Type == JTokenType.String ? (string)value : null;
        }

        public override string ToString()
        {
            return JSON;
        }
    }

    public class GSRequestData : GSData
    {
        public GSRequestData() : base(new JObject())
        {
        }

        public GSRequestData AddNumber(string key, long value)
        {
            data[key] = value;
            return this;
        }
    }

    // One TCP connection carrying JSON lines.
    internal class Link
    {
        private readonly TcpClient client;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        private Link(TcpClient client)
        {
            this.client = client;
            NetworkStream stream = client.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
            writer = new StreamWriter(stream, new UTF8Encoding(false));
            writer.NewLine = "\n";
            writer.AutoFlush = true;
        }

        // Null when the server cannot be reached.
        internal static Link Open(string host, int port)
        {
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(host, port).Wait(5000))
                {
                    client.Close();
                    return null;
                }
                return new Link(client);
            }
            catch (Exception)
            {
                client.Close();
                return null;
            }
        }

        // Null at the end of the connection.
        internal JObject Read()
        {
            while (true)
            {
                string line;
                try
                {
                    line = reader.ReadLine();
                }
                catch (Exception)
                {
                    return null;
                }
                if (line == null)
                {
                    return null;
                }
                try
                {
                    return JObject.Parse(line);
                }
                catch (JsonException)
                {
                    UnityEngine.Debug.LogError("GameSparks: bad line from the server: " + line);
                }
            }
        }

        internal void Write(JObject message)
        {
            try
            {
                lock (writer)
                {
                    writer.WriteLine(message.ToString(Formatting.None));
                }
            }
            catch (Exception)
            {
                // the reading side notices the loss
            }
        }

        internal void Close()
        {
            client.Close();
        }
    }

    // The connection to the server, the pending requests and the main-thread queue.
    internal static class GSClient
    {
        private const int RequestTimeoutMs = 10000;
        private const int RetryMs = 2000;

        private class Pending
        {
            public long Deadline;
            public Action<JObject> Answer;
        }

        private static readonly object gate = new object();
        private static readonly List<Action> queue = new List<Action>();
        private static readonly Dictionary<string, Pending> pending = new Dictionary<string, Pending>();
        private static readonly AutoResetEvent wake = new AutoResetEvent(false);
        private static bool started, pumping;
        private static Link link;
        private static int nextRequestId;

        internal static void Start()
        {
            lock (gate)
            {
                if (started)
                {
                    return;
                }
                started = true;
            }
            EnsurePump();
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "GameSparks";
            thread.Start();
        }

        internal static void EnsurePump()
        {
            lock (gate)
            {
                if (pumping)
                {
                    return;
                }
                pumping = true;
            }
            UnityEngine.EngineHost.FrameStarted += Pump;
        }

        internal static void Post(Action action)
        {
            lock (gate)
            {
                queue.Add(action);
            }
        }

        internal static void Reconnect()
        {
            Start();
            Link current;
            lock (gate)
            {
                current = link;
            }
            if (current != null)
            {
                current.Close();
            }
            wake.Set();
        }

        internal static void Send<T>(JObject body, Func<JObject, T> make, Action<T> callback) where T : GSTypedResponse
        {
            Start();
            Pending request = new Pending();
            request.Deadline = Environment.TickCount64 + RequestTimeoutMs;
            request.Answer = json =>
            {
                T response = make(json);
                AuthenticationResponse authentication = response as AuthenticationResponse;
                if (authentication != null && !authentication.HasErrors)
                {
                    GS.SetAuthenticated(authentication.UserId);
                }
                if (callback != null)
                {
                    callback(response);
                }
            };
            Link current;
            lock (gate)
            {
                nextRequestId++;
                body["requestId"] = nextRequestId.ToString();
                current = link;
                if (current != null)
                {
                    pending[nextRequestId.ToString()] = request;
                }
                else
                {
                    queue.Add(() => request.Answer(Error("not connected")));
                }
            }
            if (current != null)
            {
                current.Write(body);
            }
        }

        private static JObject Error(string text)
        {
            return new JObject { { "error", new JObject { { "error", text } } } };
        }

        private static string[] Address()
        {
            string address = Environment.GetEnvironmentVariable("GAMESPARKS_ADDRESS");
            int colon = string.IsNullOrEmpty(address) ? -1 : address.LastIndexOf(':');
            int port;
            if (colon <= 0 || !int.TryParse(address.Substring(colon + 1), out port))
            {
                return new[] { "127.0.0.1", "7240" };
            }
            return new[] { address.Substring(0, colon), port.ToString() };
        }

        // The network thread: keeps one connection up and reads from it.
        private static void Run()
        {
            while (true)
            {
                string[] address = Address();
                Link current = Link.Open(address[0], int.Parse(address[1]));
                if (current != null)
                {
                    lock (gate)
                    {
                        link = current;
                        queue.Add(() => GS.SetAvailable(true));
                    }
                    JObject message;
                    while ((message = current.Read()) != null)
                    {
                        Received(message);
                    }
                    current.Close();
                    lock (gate)
                    {
                        link = null;
                        foreach (Pending request in pending.Values)
                        {
                            Pending lost = request;
                            queue.Add(() => lost.Answer(Error("connection lost")));
                        }
                        pending.Clear();
                        queue.Add(() => GS.SetAvailable(false));
                    }
                }
                wake.WaitOne(RetryMs);
            }
        }

        private static void Received(JObject message)
        {
            string requestId = (string)message["requestId"];
            string kind = (string)message["@class"];
            lock (gate)
            {
                Pending request;
                if (requestId != null)
                {
                    if (pending.TryGetValue(requestId, out request))
                    {
                        pending.Remove(requestId);
                        queue.Add(() => request.Answer(message));
                    }
                }
                else if (kind == ".MatchFoundMessage")
                {
                    queue.Add(() =>
                    {
                        if (MatchFoundMessage.Listener != null)
                        {
                            MatchFoundMessage.Listener(new MatchFoundMessage(message));
                        }
                    });
                }
            }
        }

        // Main thread, at the start of every frame.
        private static void Pump()
        {
            List<Action> todo;
            lock (gate)
            {
                todo = new List<Action>(queue);
                queue.Clear();
                long now = Environment.TickCount64;
                foreach (string id in new List<string>(pending.Keys))
                {
                    Pending request = pending[id];
                    if (request.Deadline <= now)
                    {
                        pending.Remove(id);
                        todo.Add(() => request.Answer(Error("timeout")));
                    }
                }
            }
            foreach (Action action in todo)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e.ToString());
                }
            }
        }
    }
}

namespace GameSparks.Api.Responses
{
    public class GSTypedResponse
    {
        internal GSTypedResponse(JObject json)
        {
            JObject error = json["error"] as JObject;
            Errors = error != null ? new GSData(error) : null;
            ScriptData = new GSData(json["scriptData"] as JObject);
        }

        public bool HasErrors
        {
            get { return Errors != null; }
        }

        public GSData Errors { get; private set; }
        public GSData ScriptData { get; private set; }
    }

    public class AuthenticationResponse : GSTypedResponse
    {
        internal AuthenticationResponse(JObject json) : base(json)
        {
            UserId = (string)json["userId"];
            DisplayName = (string)json["displayName"];
        }

        public string UserId { get; private set; }
        public string DisplayName { get; private set; }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        internal AccountDetailsResponse(JObject json) : base(json)
        {
            DisplayName = (string)json["displayName"];
            UserId = (string)json["userId"];
            JObject location = json["location"] as JObject;
            Location = new _Location(location != null ? (string)location["country"] : null);
        }

        public string DisplayName { get; private set; }
        public string UserId { get; private set; }
        public _Location Location { get; private set; }

        public class _Location
        {
            internal _Location(string country)
            {
                Country = country;
            }

            public string Country { get; private set; }
        }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse
    {
        internal ChangeUserDetailsResponse(JObject json) : base(json)
        {
        }
    }

    public class LogEventResponse : GSTypedResponse
    {
        internal LogEventResponse(JObject json) : base(json)
        {
        }
    }

    public class MatchmakingResponse : GSTypedResponse
    {
        internal MatchmakingResponse(JObject json) : base(json)
        {
        }
    }
}

namespace GameSparks.Api.Requests
{
    public class DeviceAuthenticationRequest
    {
        private const string DeviceIdKey = "gamesparks.deviceid";
        private readonly JObject body = new JObject { { "@class", ".DeviceAuthenticationRequest" } };

        public DeviceAuthenticationRequest SetDisplayName(string displayName)
        {
            body["displayName"] = displayName;
            return this;
        }

        public void Send(Action<AuthenticationResponse> callback)
        {
            // Each PlayerPrefs file is one device.
            string deviceId = UnityEngine.PlayerPrefs.GetString(DeviceIdKey, "");
            if (deviceId.Length == 0)
            {
                deviceId = Guid.NewGuid().ToString();
                UnityEngine.PlayerPrefs.SetString(DeviceIdKey, deviceId);
            }
            body["deviceId"] = deviceId;
            GSClient.Send(body, json => new AuthenticationResponse(json), callback);
        }
    }

    public class AccountDetailsRequest
    {
        private readonly JObject body = new JObject { { "@class", ".AccountDetailsRequest" } };

        public void Send(Action<AccountDetailsResponse> callback)
        {
            GSClient.Send(body, json => new AccountDetailsResponse(json), callback);
        }
    }

    public class ChangeUserDetailsRequest
    {
        private readonly JObject body = new JObject { { "@class", ".ChangeUserDetailsRequest" } };

        public ChangeUserDetailsRequest SetDisplayName(string displayName)
        {
            body["displayName"] = displayName;
            return this;
        }

        public void Send(Action<ChangeUserDetailsResponse> callback)
        {
            GSClient.Send(body, json => new ChangeUserDetailsResponse(json), callback);
        }
    }

    public class LogEventRequest
    {
        private readonly JObject body = new JObject { { "@class", ".LogEventRequest" }, { "attributes", new JObject() } };

        public LogEventRequest SetEventKey(string eventKey)
        {
            body["eventKey"] = eventKey;
            return this;
        }

        public LogEventRequest SetEventAttribute(string name, GSRequestData value)
        {
            body["attributes"][name] = value != null ? value.data.DeepClone() : null;
            return this;
        }

        public void Send(Action<LogEventResponse> callback)
        {
            GSClient.Send(body, json => new LogEventResponse(json), callback);
        }
    }

    public class MatchmakingRequest
    {
        private readonly JObject body = new JObject { { "@class", ".MatchmakingRequest" } };

        public MatchmakingRequest SetMatchShortCode(string matchShortCode)
        {
            body["matchShortCode"] = matchShortCode;
            return this;
        }

        public MatchmakingRequest SetSkill(int skill)
        {
            body["skill"] = skill;
            return this;
        }

        public MatchmakingRequest SetMatchGroup(string matchGroup)
        {
            body["matchGroup"] = matchGroup;
            return this;
        }

        public MatchmakingRequest SetParticipantData(GSRequestData participantData)
        {
            body["participantData"] = participantData != null ? participantData.data.DeepClone() : null;
            return this;
        }

        // "cancel" takes the player's waiting request away.
        public MatchmakingRequest SetAction(string action)
        {
            body["action"] = action;
            return this;
        }

        public void Send(Action<MatchmakingResponse> callback)
        {
            GSClient.Send(body, json => new MatchmakingResponse(json), callback);
        }
    }
}

namespace GameSparks.Api.Messages
{
    public class MatchFoundMessage
    {
        public static Action<MatchFoundMessage> Listener { get; set; }

        internal MatchFoundMessage(JObject json)
        {
            MatchId = (string)json["matchId"];
            MatchShortCode = (string)json["matchShortCode"];
            MatchGroup = (string)json["matchGroup"];
            AccessToken = (string)json["accessToken"];
            Host = (string)json["host"];
            Port = (int?)json["port"];
            Participants = new List<_Participant>();
            JArray participants = json["participants"] as JArray;
            if (participants != null)
            {
                foreach (JToken participant in participants)
                {
                    Participants.Add(new _Participant((JObject)participant));
                }
            }
        }

        public string MatchId { get; private set; }
        public string MatchShortCode { get; private set; }
        public string MatchGroup { get; private set; }
        public string AccessToken { get; private set; }
        public string Host { get; private set; }
        public int? Port { get; private set; }
        public List<_Participant> Participants { get; private set; }

        public class _Participant
        {
            internal _Participant(JObject json)
            {
                Id = (string)json["id"];
                DisplayName = (string)json["displayName"];
                PeerId = (int?)json["peerId"];
                ParticipantData = new GSData(json["participantData"] as JObject);
            }

            public string Id { get; private set; }
            public string DisplayName { get; private set; }
            public int? PeerId { get; private set; }
            public GSData ParticipantData { get; private set; }
        }
    }
}

namespace GameSparks.RT
{
    public class GameSparksRT
    {
        // Every packet goes over TCP, so the intent makes no difference here.
        public enum DeliveryIntent
        {
            /// <summary>
            /// The GameSparks SDK also offers unreliable delivery intents, which go over UDP. This
            /// stub defines RELIABLE only.
            /// </summary>
            RELIABLE
        }
    }

    public class RTData : IDisposable
    {
        private readonly Dictionary<uint, int> ints = new Dictionary<uint, int>();

        private RTData()
        {
        }

        /// <summary>
        /// In this stub, Get always builds a new object and Dispose does nothing, whereas the
        /// GameSparks SDK hands out pooled RTData instances and returns them to the pool on
        /// Dispose.
        /// </summary>
        public static RTData Get()
        {
            return new RTData();
        }

        public RTData SetInt(uint index, int value)
        {
            ints[index] = value;
            return this;
        }

        public RTData SetInt(int index, int value)
        {
            return SetInt((uint)index, value);
        }

        public int? GetInt(uint index)
        {
            int value;
            return ints.TryGetValue(index, out value) ? value : (int?)null;
        }

        public int? GetInt(int index)
        {
            return GetInt((uint)index);
        }

        public void Dispose()
        {
        }

        internal JObject ToJson()
        {
            JObject json = new JObject();
            foreach (KeyValuePair<uint, int> pair in ints)
            {
                json[pair.Key.ToString()] = pair.Value;
            }
            return json;
        }

        internal static RTData FromJson(JObject json)
        {
            RTData data = new RTData();
            if (json != null)
            {
                foreach (KeyValuePair<string, JToken> pair in json)
                {
                    data.ints[uint.Parse(pair.Key)] = (int)pair.Value;
                }
            }
            return data;
        }
    }

    public class RTPacket
    {
        internal RTPacket(int opCode, int sender, RTData data)
        {
            OpCode = opCode;
            Sender = sender;
            Data = data;
        }

        public int OpCode { get; private set; }
        public int Sender { get; private set; }
        public RTData Data { get; private set; } // empty, never null, when sent without data
    }
}

public class GameSparksRTUnity : UnityEngine.MonoBehaviour
{
    // The component from Connect until Disconnect (a lost session keeps it, with no peers).
    public static GameSparksRTUnity Instance { get; private set; }

    private readonly object sync = new object();
    private List<int> activePeers = new List<int>();
    private MatchFoundMessage match;
    private Action<int> onPlayerConnect, onPlayerDisconnect;
    private Action<bool> onReady;
    private Action<RTPacket> onPacket;
    private object session; // the running connection attempt; callbacks of older ones are dropped
    private Link link;

    public List<int> ActivePeers
    {
        get { return activePeers; }
    }

    public int? PeerId { get; private set; }

    public void Configure(MatchFoundMessage message, Action<int> onPlayerConnect, Action<int> onPlayerDisconnect, Action<bool> onReady, Action<RTPacket> onPacket)
    {
        match = message;
        this.onPlayerConnect = onPlayerConnect;
        this.onPlayerDisconnect = onPlayerDisconnect;
        this.onReady = onReady;
        this.onPacket = onPacket;
    }

    public void Connect()
    {
        Disconnect();
        Instance = this;
        GSClient.EnsurePump();
        object current = new object();
        lock (sync)
        {
            session = current;
        }
        string host = match != null && match.Host != null ? match.Host : "127.0.0.1";
        int port = match != null && match.Port.HasValue ? match.Port.Value : 7240;
        string token = match != null ? match.AccessToken : null;
        Thread thread = new Thread(() => Run(current, host, port, token));
        thread.IsBackground = true;
        thread.Name = "GameSparks RT";
        thread.Start();
    }

    public void Disconnect()
    {
        Link current;
        lock (sync)
        {
            session = null;
            current = link;
            link = null;
        }
        if (current != null)
        {
            current.Close();
        }
        activePeers.Clear();
        PeerId = null;
        if (ReferenceEquals(Instance, this))
        {
            Instance = null;
        }
    }

    public void SendData(int opCode, GameSparksRT.DeliveryIntent intent, RTData data, params int[] targetPlayers)
    {
        Link current;
        lock (sync)
        {
            current = link;
        }
        if (current == null)
        {
            return;
        }
        JObject message = new JObject { { "@class", ".RTSend" }, { "opCode", opCode } };
        message["data"] = data != null ? data.ToJson() : null;
        if (targetPlayers != null && targetPlayers.Length > 0)
        {
            message["targets"] = new JArray(targetPlayers);
        }
        current.Write(message);
    }

    private void OnDestroy()
    {
        Disconnect();
    }

    // Network thread of one session.
    private void Run(object current, string host, int port, string token)
    {
        Link opened = Link.Open(host, port);
        if (opened != null)
        {
            opened.Write(new JObject { { "@class", ".RTJoin" }, { "accessToken", token } });
        }
        lock (sync)
        {
            if (session != current)
            {
                if (opened != null)
                {
                    opened.Close();
                }
                return;
            }
            link = opened;
        }
        if (opened != null)
        {
            JObject message;
            while ((message = opened.Read()) != null)
            {
                JObject received = message;
                Post(current, () => Received(received));
            }
            opened.Close();
        }
        Post(current, Lost);
    }

    private void Post(object current, Action action)
    {
        GSClient.Post(() =>
        {
            bool live;
            lock (sync)
            {
                live = session == current;
            }
            if (live)
            {
                action();
            }
        });
    }

    // Main thread.
    private void Received(JObject message)
    {
        switch ((string)message["@class"])
        {
            case ".RTJoined":
                PeerId = (int)message["peerId"];
                activePeers.Clear();
                foreach (JToken peer in (JArray)message["activePeers"])
                {
                    activePeers.Add((int)peer);
                }
                if (onReady != null)
                {
                    onReady(true);
                }
                foreach (int peer in activePeers.ToArray())
                {
                    if (peer != PeerId && onPlayerConnect != null)
                    {
                        onPlayerConnect(peer);
                    }
                }
                break;
            case ".RTPeerConnect":
                int joined = (int)message["peerId"];
                if (!activePeers.Contains(joined))
                {
                    activePeers.Add(joined);
                }
                if (onPlayerConnect != null)
                {
                    onPlayerConnect(joined);
                }
                break;
            case ".RTPeerDisconnect":
                int left = (int)message["peerId"];
                activePeers.Remove(left);
                if (onPlayerDisconnect != null)
                {
                    onPlayerDisconnect(left);
                }
                break;
            case ".RTPacket":
                RTPacket packet = new RTPacket((int)message["opCode"], (int)message["sender"], RTData.FromJson(message["data"] as JObject));
                if (onPacket != null)
                {
                    onPacket(packet);
                }
                break;
        }
    }

    private void Lost()
    {
        lock (sync)
        {
            session = null;
            link = null;
        }
        activePeers.Clear();
        PeerId = null;
        if (onReady != null)
        {
            onReady(false);
        }
    }
}
