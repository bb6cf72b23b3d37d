// Stand-in for the GameSparks game server (accounts, the player info event, matchmaking and the
// real-time relay): plain, not the vendor's code.
//
// Wire protocol: TCP on 127.0.0.1, one JSON object per line both ways, each naming its kind in "@class".
// - Client connection: requests (".DeviceAuthenticationRequest", ".AccountDetailsRequest",
//   ".ChangeUserDetailsRequest", ".LogEventRequest", ".MatchmakingRequest") carry a "requestId"; each
//   gets one response (".AuthenticationResponse", ...) with the same "requestId", and "error": {...}
//   when it failed. ".MatchFoundMessage" comes unasked, with one access token per participant.
// - RT connection (same port): the first line is {"@class":".RTJoin","accessToken":...}; the server
//   answers ".RTJoined" {peerId, activePeers} (or ".RTJoinFailed" and closes), then relays
//   ".RTSend" {opCode, data, targets} as ".RTPacket" {opCode, sender, data} and tells
//   ".RTPeerConnect" / ".RTPeerDisconnect" {peerId} to the other peers.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameSparksServer
{
    /// <summary>
    /// An accept thread hands each TCP client to its own background reader thread, and every parsed
    /// line is handled while holding gate, so the user table, matchmaking queues and seat tokens
    /// change one message at a time and live only as long as the process. A client connection must
    /// send DeviceAuthenticationRequest first: it binds a User, found or made by device id, to that
    /// connection, and every other request without it is answered NOTAUTHORIZED. A matchmaking
    /// request puts a ticket in the queue for its short code and group. Once that queue holds the
    /// short code's player count, the oldest tickets form a match whose seats, numbered from 1,
    /// each get a token. An RT connection that presents a token takes that seat, and when any
    /// connection closes, its tickets are dropped and, if it held a seat, the peers still joined
    /// are told.
    /// </summary>
    public class Server
    {
        private readonly object gate = new object();
        private readonly int requestedPort;
        private readonly Dictionary<string, int> playersPerShortCode;
        private readonly string country;
        private readonly List<Connection> connections = new List<Connection>();
        private readonly Dictionary<string, User> usersByDevice = new Dictionary<string, User>();
        private readonly Dictionary<string, List<Ticket>> queues = new Dictionary<string, List<Ticket>>();
        private readonly Dictionary<string, Seat> seatsByToken = new Dictionary<string, Seat>();
        private TcpListener listener;
        private int port;
        private int userCount;

        public Server(int port, IDictionary<string, int> playersPerShortCode, string country)
        {
            requestedPort = port;
            this.playersPerShortCode = new Dictionary<string, int>
            {
                { "2PlayerMatch", 2 },
                { "3PlayerMatch", 3 },
                { "4PlayerMatch", 4 },
            };
            if (playersPerShortCode != null)
            {
                foreach (KeyValuePair<string, int> pair in playersPerShortCode)
                {
                    this.playersPerShortCode[pair.Key] = pair.Value;
                }
            }
            this.country = country ?? "";
        }

        // Starts listening and returns the port (a free one when the port given was 0).
        public int Start()
        {
            listener = new TcpListener(IPAddress.Loopback, requestedPort);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread accepter = new Thread(AcceptLoop);
            accepter.IsBackground = true;
            accepter.Name = "GameSparksServer accept";
            accepter.Start();
            return port;
        }

        public void Stop()
        {
            listener.Stop();
            List<Connection> open;
            lock (gate)
            {
                open = new List<Connection>(connections);
            }
            foreach (Connection connection in open)
            {
                connection.Close();
            }
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                Connection connection = new Connection(client);
                lock (gate)
                {
                    connections.Add(connection);
                }
                Thread reader = new Thread(() => Serve(connection));
                reader.IsBackground = true;
                reader.Name = "GameSparksServer connection";
                reader.Start();
            }
        }

        private void Serve(Connection connection)
        {
            try
            {
                string line;
                while ((line = connection.Reader.ReadLine()) != null)
                {
                    JObject message;
                    try
                    {
                        message = JObject.Parse(line);
                    }
                    catch (JsonException)
                    {
                        Log("bad line: " + line);
                        continue;
                    }
                    lock (gate)
                    {
                        Handle(connection, message);
                    }
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                Log("connection dropped: " + e);
            }
            lock (gate)
            {
                Closed(connection);
            }
            connection.Close();
        }

        // Everything below runs under the gate.

        private void Handle(Connection connection, JObject message)
        {
            string kind = (string)message["@class"];
            if (kind == ".RTJoin")
            {
                RtJoin(connection, message);
                return;
            }
            if (kind == ".RTSend")
            {
                RtSend(connection, message);
                return;
            }

            Log((kind + " user=" + (connection.User != null ? connection.User.Id : "-") + " " + Details(message)).TrimEnd());
            JObject response = new JObject();
            response["requestId"] = message["requestId"];
            if (kind == ".DeviceAuthenticationRequest")
            {
                response["@class"] = ".AuthenticationResponse";
                DeviceAuthentication(connection, message, response);
                connection.Send(response);
                return;
            }

            response["@class"] = kind != null && kind.EndsWith("Request") ? kind.Substring(0, kind.Length - 7) + "Response" : ".Response";
            if (connection.User == null)
            {
                response["error"] = new JObject { { "authentication", "NOTAUTHORIZED" } };
                connection.Send(response);
                return;
            }
            User user = connection.User;
            switch (kind)
            {
                case ".AccountDetailsRequest":
                    response["displayName"] = user.DisplayName;
                    response["userId"] = user.Id;
                    response["location"] = new JObject { { "country", country } };
                    connection.Send(response);
                    break;
                case ".ChangeUserDetailsRequest":
                    string name = (string)message["displayName"];
                    if (!string.IsNullOrEmpty(name))
                    {
                        user.DisplayName = name;
                    }
                    connection.Send(response);
                    break;
                case ".LogEventRequest":
                    LogEvent(user, message, response);
                    connection.Send(response);
                    break;
                case ".MatchmakingRequest":
                    Matchmaking(connection, message, response);
                    break;
                default:
                    response["error"] = new JObject { { "@class", "UNKNOWN" } };
                    connection.Send(response);
                    break;
            }
        }

        private void DeviceAuthentication(Connection connection, JObject message, JObject response)
        {
            string deviceId = (string)message["deviceId"];
            if (string.IsNullOrEmpty(deviceId))
            {
                response["error"] = new JObject { { "deviceId", "REQUIRED" } };
                return;
            }
            User user;
            bool newPlayer = !usersByDevice.TryGetValue(deviceId, out user);
            if (newPlayer)
            {
                userCount++;
                string name = (string)message["displayName"];
                user = new User
                {
                    Id = Guid.NewGuid().ToString("N").Substring(0, 24),
                    DisplayName = string.IsNullOrEmpty(name) ? "Player" + userCount : name,
                };
                usersByDevice[deviceId] = user;
            }
            connection.User = user;
            response["userId"] = user.Id;
            response["displayName"] = user.DisplayName;
            response["newPlayer"] = newPlayer;
        }

        private void LogEvent(User user, JObject message, JObject response)
        {
            string eventKey = (string)message["eventKey"];
            JObject attributes = message["attributes"] as JObject;
            if (eventKey == "Set_Player_Info")
            {
                JObject info = attributes != null ? attributes["INFO"] as JObject : null;
                if (info == null)
                {
                    response["error"] = new JObject { { "INFO", "REQUIRED" } };
                    return;
                }
                user.Info = info;
            }
            else if (eventKey == "Get_Player_Info")
            {
                response["scriptData"] = new JObject { { "INFO", user.Info != null ? user.Info.DeepClone() : new JObject() } };
            }
            else
            {
                response["error"] = new JObject { { "eventKey", "INVALID" } };
            }
        }

        private void Matchmaking(Connection connection, JObject message, JObject response)
        {
            string shortCode = (string)message["matchShortCode"];
            string group = (string)message["matchGroup"] ?? "";
            // A user waits in one queue at a time: a new request or a cancel drops the earlier one.
            RemoveTickets(t => t.User == connection.User);
            if ((string)message["action"] == "cancel")
            {
                connection.Send(response);
                return;
            }
            int players;
            if (shortCode == null || !playersPerShortCode.TryGetValue(shortCode, out players))
            {
                response["error"] = new JObject { { "matchShortCode", "NOT_FOUND" } };
                connection.Send(response);
                return;
            }
            connection.Send(response);

            string key = shortCode + "\n" + group;
            List<Ticket> queue;
            if (!queues.TryGetValue(key, out queue))
            {
                queue = new List<Ticket>();
                queues[key] = queue;
            }
            queue.Add(new Ticket
            {
                Connection = connection,
                User = connection.User,
                ParticipantData = message["participantData"] as JObject,
            });
            if (queue.Count >= players)
            {
                List<Ticket> found = queue.GetRange(0, players);
                queue.RemoveRange(0, players);
                MatchFound(shortCode, group, found);
            }
        }

        private void MatchFound(string shortCode, string group, List<Ticket> tickets)
        {
            string matchId = Guid.NewGuid().ToString("N");
            List<Seat> seats = new List<Seat>();
            JArray participants = new JArray();
            for (int i = 0; i < tickets.Count; i++)
            {
                Seat seat = new Seat { Seats = seats, PeerId = i + 1, Token = Guid.NewGuid().ToString("N") };
                seats.Add(seat);
                seatsByToken[seat.Token] = seat;
                participants.Add(new JObject
                {
                    { "id", tickets[i].User.Id },
                    { "displayName", tickets[i].User.DisplayName },
                    { "peerId", seat.PeerId },
                    { "participantData", tickets[i].ParticipantData != null ? tickets[i].ParticipantData.DeepClone() : null },
                });
            }
            Log("match " + matchId + " " + shortCode + " group=" + group + " players=" + string.Join(",", tickets.Select(t => t.User.Id)));
            for (int i = 0; i < tickets.Count; i++)
            {
                tickets[i].Connection.Send(new JObject
                {
                    { "@class", ".MatchFoundMessage" },
                    { "matchId", matchId },
                    { "matchShortCode", shortCode },
                    { "matchGroup", group.Length > 0 ? group : null },
                    { "accessToken", seats[i].Token },
                    { "host", "127.0.0.1" },
                    { "port", port },
                    { "participants", participants.DeepClone() },
                });
            }
        }

        private void RtJoin(Connection connection, JObject message)
        {
            Seat seat;
            string token = (string)message["accessToken"];
            if (token == null || !seatsByToken.TryGetValue(token, out seat))
            {
                Log("RT join refused");
                connection.Send(new JObject { { "@class", ".RTJoinFailed" } });
                connection.Close();
                return;
            }
            if (seat.Rt != null)
            {
                seat.Rt.Close(); // a second join with the same token takes the seat over
            }
            seat.Rt = connection;
            connection.Seat = seat;
            Log("RT join peer " + seat.PeerId);
            connection.Send(new JObject
            {
                { "@class", ".RTJoined" },
                { "peerId", seat.PeerId },
                { "activePeers", new JArray(seat.Seats.Where(s => s.Rt != null).Select(s => s.PeerId)) },
            });
            foreach (Seat other in seat.Seats)
            {
                if (other != seat && other.Rt != null)
                {
                    other.Rt.Send(new JObject { { "@class", ".RTPeerConnect" }, { "peerId", seat.PeerId } });
                }
            }
        }

        private void RtSend(Connection connection, JObject message)
        {
            Seat seat = connection.Seat;
            if (seat == null || seat.Rt != connection)
            {
                return;
            }
            JArray targets = message["targets"] as JArray;
            List<int> targetIds = targets != null ? targets.Select(t => (int)t).ToList() : new List<int>();
            Log("RT packet op " + message["opCode"] + " from peer " + seat.PeerId + (targetIds.Count > 0 ? " to " + string.Join(",", targetIds) : ""));
            JObject packet = new JObject
            {
                { "@class", ".RTPacket" },
                { "opCode", message["opCode"] },
                { "sender", seat.PeerId },
                { "data", message["data"] },
            };
            foreach (Seat other in seat.Seats)
            {
                if (other != seat && other.Rt != null && (targetIds.Count == 0 || targetIds.Contains(other.PeerId)))
                {
                    other.Rt.Send(packet);
                }
            }
        }

        private void Closed(Connection connection)
        {
            connections.Remove(connection);
            RemoveTickets(t => t.Connection == connection);
            Seat seat = connection.Seat;
            if (seat != null && seat.Rt == connection)
            {
                seat.Rt = null;
                Log("RT leave peer " + seat.PeerId);
                foreach (Seat other in seat.Seats)
                {
                    if (other.Rt != null)
                    {
                        other.Rt.Send(new JObject { { "@class", ".RTPeerDisconnect" }, { "peerId", seat.PeerId } });
                    }
                }
            }
        }

        private void RemoveTickets(Predicate<Ticket> match)
        {
            foreach (List<Ticket> queue in queues.Values)
            {
                queue.RemoveAll(match);
            }
        }

        private static string Details(JObject message)
        {
            StringBuilder text = new StringBuilder();
            foreach (string name in new[] { "deviceId", "displayName", "eventKey", "matchShortCode", "matchGroup", "action" })
            {
                if (message[name] != null && message[name].Type != JTokenType.Null)
                {
                    text.Append(name).Append('=').Append((string)message[name]).Append(' ');
                }
            }
            return text.ToString().TrimEnd();
        }

        private static void Log(string line)
        {
            Console.Error.WriteLine("[GameSparksServer] " + line);
        }

        private class User
        {
            public string Id;
            public string DisplayName;
            public JObject Info;
        }

        private class Ticket
        {
            public Connection Connection;
            public User User;
            public JObject ParticipantData;
        }

        private class Seat
        {
            public List<Seat> Seats; // every seat of the match, this one included
            public int PeerId;
            public string Token;
            public Connection Rt;
        }

        private class Connection
        {
            private readonly TcpClient client;
            private readonly StreamWriter writer;
            public readonly StreamReader Reader;
            public User User;
            public Seat Seat;

            public Connection(TcpClient client)
            {
                this.client = client;
                NetworkStream stream = client.GetStream();
                Reader = new StreamReader(stream, new UTF8Encoding(false));
                writer = new StreamWriter(stream, new UTF8Encoding(false));
                writer.NewLine = "\n";
                writer.AutoFlush = true;
            }

            public void Send(JObject message)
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
                    // the reader notices the loss
                }
            }

            public void Close()
            {
                client.Close();
            }
        }
    }
}
