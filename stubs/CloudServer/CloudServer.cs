// Stand-in of the game's cloud server: the HTTP API that Norveren.Cloud calls (reached as an
// HTTP proxy, so any host is answered; HTTPS comes through a CONNECT tunnel, with a certificate for
// its host signed by this stand-in's own root, written to cloud-root.pem) and the socket endpoint of
// Norveren.Network.Model.DefaultModel on PORT+1, which sends each "^"-ended message back.
// Everything is kept in memory; the stock and the dictionaries come from data.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace CloudStandIn
{
	public class CloudServer
	{
		public const int INCORRECT_LOGIN = 401; // Norveren.Cloud.ApiError.AUTH_INCORRECT_LOGIN
		public const int NOT_FOUND = 404;
		public const int CONFLICT = 409;        // Norveren.Cloud.User.User.ERROR_CODE_CONFLICT

		class Account
		{
			public string Id, Code, Network, Password, Token;
			public Dictionary<string, object> Profile;
			public List<Account> Friends = new List<Account>();
			public Dictionary<string, Dictionary<string, object>> Storage = new Dictionary<string, Dictionary<string, object>>();
			public List<Dictionary<string, object>> Devices = new List<Dictionary<string, object>>();
		}

		readonly object _lock = new object();
		readonly List<Account> _users = new List<Account>();
		readonly HashSet<string> _sessions = new HashSet<string>();
		string _appId, _appSecret;
		JsonElement _data;
		TcpListener _http, _socket;
		int _nextId = 1;
		X509Certificate2 _root;
		readonly Dictionary<string, X509Certificate2> _certificates = new Dictionary<string, X509Certificate2>();

		public int Port { get; private set; }
		/// <summary>The target of the last HTTP request, as it came; through a tunnel, https://HOST before it.</summary>
		public string LastRequest { get; private set; }
		/// <summary>The root certificate (PEM) that a client trusts, through SSL_CERT_FILE.</summary>
		public string RootCertificateFile { get; private set; }

		public static CloudServer Start(int port, string appId, string appSecret)
		{
			var server = new CloudServer { _appId = appId, _appSecret = appSecret, Port = port };
			string dir = Path.GetDirectoryName(typeof(CloudServer).Assembly.Location);
			server._data = JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "data.json"))).RootElement;
			var rootRequest = new CertificateRequest("CN=Cloud server stand-in", ECDsa.Create(ECCurve.NamedCurves.nistP256), HashAlgorithmName.SHA256);
			rootRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
			rootRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
			server._root = rootRequest.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
			server.RootCertificateFile = Path.GetFullPath("cloud-root.pem");
			File.WriteAllText(server.RootCertificateFile, server._root.ExportCertificatePem());
			server._http = new TcpListener(IPAddress.Loopback, port);
			server._socket = new TcpListener(IPAddress.Loopback, port + 1);
			server._http.Start();
			try { server._socket.Start(); }
			catch { server._http.Stop(); throw; }
			server.Loop(server._http, server.ServeHttp);
			server.Loop(server._socket, server.ServeSocket);
			return server;
		}

		void Loop(TcpListener listener, Action<TcpClient> serve)
		{
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() =>
					{
						try { serve(client); }
						catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException || e is AuthenticationException) { }
						finally { client.Close(); }
					}) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		// The socket model's endpoint: every message ends with "^" and is sent back as it came.
		void ServeSocket(TcpClient client)
		{
			NetworkStream stream = client.GetStream();
			var buffer = new byte[1024];
			string pending = "";
			int n;
			while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
			{
				pending += Encoding.UTF8.GetString(buffer, 0, n);
				int end;
				while ((end = pending.IndexOf('^')) >= 0)
				{
					byte[] echo = Encoding.UTF8.GetBytes(pending.Substring(0, end + 1));
					pending = pending.Substring(end + 1);
					stream.Write(echo, 0, echo.Length);
				}
			}
		}

		static string[] ReadRequestLine(Stream stream)
		{
			var head = new StringBuilder();
			while (!head.ToString().Contains("\r\n\r\n") && head.Length < 65536)
			{
				int b = stream.ReadByte();
				if (b < 0) break;
				head.Append((char)b);
			}
			return head.ToString().Split("\r\n")[0].Split(' ');
		}

		// A certificate for a tunnel's host, signed by the root, made on first use.
		X509Certificate2 Certificate(string host)
		{
			lock (_certificates)
			{
				X509Certificate2 certificate;
				if (_certificates.TryGetValue(host, out certificate)) return certificate;
				ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
				var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
				var names = new SubjectAlternativeNameBuilder();
				IPAddress address;
				if (IPAddress.TryParse(host, out address)) names.AddIpAddress(address);
				else names.AddDnsName(host);
				request.CertificateExtensions.Add(names.Build());
				request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
				certificate = request.Create(_root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30),
					Guid.NewGuid().ToByteArray()).CopyWithPrivateKey(key);
				_certificates[host] = certificate;
				return certificate;
			}
		}

		// One HTTP/1.1 GET per connection. The target is absolute (through a proxy) or a path; a
		// CONNECT first opens a TLS tunnel to HOST:PORT, and the GET comes through it.
		void ServeHttp(TcpClient client)
		{
			Stream stream = client.GetStream();
			string[] requestLine = ReadRequestLine(stream);
			if (requestLine.Length < 2) return;
			string tunnel = "";
			if (requestLine[0] == "CONNECT")
			{
				string host = requestLine[1].Substring(0, requestLine[1].LastIndexOf(':')).Trim('[', ']');
				byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
				stream.Write(established, 0, established.Length);
				var tls = new SslStream(stream);
				tls.AuthenticateAsServer(Certificate(host));
				stream = tls;
				tunnel = "https://" + host;
				requestLine = ReadRequestLine(stream);
				if (requestLine.Length < 2) return;
			}
			string target = requestLine[1];
			LastRequest = tunnel + target;
			int scheme = target.IndexOf("://");
			if (scheme >= 0)
			{
				int slash = target.IndexOf('/', scheme + 3);
				target = slash < 0 ? "/" : target.Substring(slash);
			}
			int q = target.IndexOf('?');
			string path = q < 0 ? target : target.Substring(0, q);
			var parameters = new Dictionary<string, string>();
			if (q >= 0)
			{
				foreach (string pair in target.Substring(q + 1).Split('&'))
				{
					if (pair == "") continue;
					int eq = pair.IndexOf('=');
					string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
					parameters[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1));
				}
			}
			string json;
			lock (_lock) json = JsonSerializer.Serialize(Handle(path.EndsWith("/") ? path : path + "/", parameters));
			byte[] body = Encoding.UTF8.GetBytes(json);
			byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: "
				+ body.Length + "\r\nConnection: close\r\n\r\n");
			stream.Write(header, 0, header.Length);
			stream.Write(body, 0, body.Length);
		}

		static Dictionary<string, object> Error(int code, string message)
		{
			return Reply("error", Reply("code", code, "message", message));
		}

		static Dictionary<string, object> Reply(params object[] keysAndValues)
		{
			var reply = new Dictionary<string, object>();
			for (int i = 0; i < keysAndValues.Length; i += 2) reply[(string)keysAndValues[i]] = keysAndValues[i + 1];
			return reply;
		}

		static string Md5(string text)
		{
			return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
		}

		object Handle(string path, Dictionary<string, string> p)
		{
			string Param(string key) { return p.TryGetValue(key, out string value) ? value : ""; }

			if (path == "/auth/")
			{
				if (Param("id") != _appId || Param("key") != Md5(_appId + "_" + _appSecret))
					return Error(INCORRECT_LOGIN, "Incorrect application id or key");
				string sid = Guid.NewGuid().ToString("N");
				_sessions.Add(sid);
				return Reply("sid", sid);
			}
			if (!_sessions.Contains(Param("sid"))) return Error(INCORRECT_LOGIN, "No session: call /auth/ first");

			string[] s = path.Trim('/').Split('/');
			if (path == "/users/") return SignUp(Param("code"), Param("password"), Param("id_network"));
			if (path == "/login/")
			{
				Account account = _users.Find(u => u.Code == Param("code") && u.Password == Param("password"));
				if (account == null) return Error(INCORRECT_LOGIN, "Incorrect login or password");
				return Reply("user", Reply("id", account.Id, "token", account.Token, "code", account.Code, "id_network", account.Network));
			}
			if (path == "/users/search/") return Search(p);
			if (s.Length == 3 && s[0] == "stock" && s[2] == "list")
			{
				JsonElement items;
				if (!_data.GetProperty("stock").TryGetProperty(s[1], out items)) return Reply("items", new object[0]);
				return Reply("items", items);
			}
			if (s.Length == 3 && s[0] == "dictionary" && s[2] == "values")
			{
				JsonElement values;
				if (!_data.GetProperty("dictionaries").TryGetProperty(s[1], out values)) return Error(NOT_FOUND, "No dictionary " + s[1]);
				return Reply("values", values);
			}

			Account caller = _users.Find(u => u.Token == Param("token"));
			if (caller == null) return Error(INCORRECT_LOGIN, "Incorrect user token");
			if (s.Length == 3 && s[0] == "stock" && s[2] == "purchase")
			{
				if (Param("id_user") != caller.Id) return Error(INCORRECT_LOGIN, "The token is not this user's");
				foreach (JsonProperty thing in _data.GetProperty("stock").EnumerateObject())
					foreach (JsonElement item in thing.Value.EnumerateArray())
						if (item.GetProperty("id").GetString() == s[1])
							return Reply("status", "unpaid", "id", s[1], "message", "Billing is not available"); // the billing stand-in
				return Error(NOT_FOUND, "No product " + s[1]);
			}
			if (s.Length < 3 || s[0] != "user") return Error(NOT_FOUND, "No method " + path);
			Account owner = _users.Find(u => u.Id == s[1]);
			if (owner == null) return Error(NOT_FOUND, "No user " + s[1]);
			string method = string.Join("/", s, 2, s.Length - 2);
			if (method == "profile/get") return Reply("profile", owner.Profile);
			if (owner != caller) return Error(INCORRECT_LOGIN, "The token is not this user's");

			switch (method)
			{
				case "profile":
					foreach (KeyValuePair<string, string> pair in p)
						if (pair.Key.StartsWith("values[") && pair.Key.EndsWith("]"))
							owner.Profile[pair.Key.Substring(7, pair.Key.Length - 8)] = pair.Value;
					return Reply("profile", owner.Profile);
				case "friends":
					var friends = new List<object>();
					foreach (Account f in owner.Friends)
						friends.Add(Reply("id_friend", f.Id, "id_friend_code", f.Code, "name", f.Profile["name"],
							"first_name", f.Profile["first_name"], "last_name", f.Profile["last_name"],
							"avatar", f.Profile["avatar"], "avatar_hesh", f.Profile["avatar_hash"]));
					return Reply("friends", friends);
				case "friends/add":
				case "friends/remove":
					Account friend = _users.Find(u => u.Id == Param("id_friend"));
					if (friend == null || friend == owner) return Error(NOT_FOUND, "No user " + Param("id_friend"));
					owner.Friends.Remove(friend);
					if (method == "friends/add") owner.Friends.Add(friend);
					return Reply("result", true);
				case "storage/add":
				case "storage/update":
					int amount;
					if (!int.TryParse(Param("amount"), out amount) || Param("object") == "") return Error(400, "object and amount are needed");
					Dictionary<string, object> item;
					if (!owner.Storage.TryGetValue(Param("object"), out item))
					{
						item = Reply("id", (_nextId++).ToString(), "id_user", owner.Id, "object", Param("object"), "cnt", 0,
							"update_last", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), "update_interval", 0, "update_step", 0, "update_max", 0, "group", null);
						owner.Storage[Param("object")] = item;
					}
					item["cnt"] = method == "storage/add" ? (int)item["cnt"] + amount : amount;
					item["update_last"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					return Reply("item", item);
				case "storage/get":
					return Reply("item", owner.Storage.TryGetValue(Param("object"), out item) ? item : (object)false);
				case "storage/all":
					return Reply("items", owner.Storage.Count == 0 ? (object)new object[0] : owner.Storage);
				case "device/register":
					if (Param("id") == "") return Error(400, "id is needed");
					if (Param("unique") == "1") owner.Devices.Clear();
					owner.Devices.RemoveAll(d => (string)d["id"] == Param("id"));
					var device = Reply("id", Param("id"), "id_user", owner.Id, "platform", Param("platform"));
					owner.Devices.Add(device);
					return Reply("item", device);
				case "device/unregister":
					if (owner.Devices.RemoveAll(d => (string)d["id"] == Param("id")) == 0) return Error(NOT_FOUND, "No device " + Param("id"));
					return Reply("result", true);
				case "push/add":
					Account recipient = _users.Find(u => u.Id == Param("recipient"));
					if (recipient == null) return Error(NOT_FOUND, "No user " + Param("recipient"));
					var push = Reply("id", (_nextId++).ToString(), "id_user", owner.Id, "recipient", recipient.Id,
						"devices", recipient.Devices.Count, "object", Reply("message", Param("object[message]")));
					Console.WriteLine("CloudServer: push to user " + recipient.Id + " (" + recipient.Devices.Count + " devices): " + Param("object[message]"));
					return Reply("item", push);
			}
			return Error(NOT_FOUND, "No method " + path);
		}

		object SignUp(string code, string password, string network)
		{
			if (code == "" || password == "") return Error(400, "code and password are needed");
			if (_users.Exists(u => u.Code == code)) return Error(CONFLICT, "The login " + code + " is taken");
			var account = new Account { Id = (_nextId++).ToString(), Code = code, Network = network, Password = password,
				Token = Guid.NewGuid().ToString("N") };
			account.Profile = Reply("id", account.Id, "name", code, "first_name", "", "last_name", "", "avatar", null, "avatar_hash", null);
			_users.Add(account);
			return Reply("id", account.Id, "token", account.Token);
		}

		// fields[id_network]=N and fields[code&IN][i]=CODE (any number of codes).
		object Search(Dictionary<string, string> p)
		{
			string network;
			p.TryGetValue("fields[id_network]", out network);
			var codes = new List<string>();
			foreach (KeyValuePair<string, string> pair in p)
				if (pair.Key.StartsWith("fields[code&IN][")) codes.Add(pair.Value);
			var users = new List<object>();
			foreach (Account u in _users)
				if ((network == null || u.Network == network) && (codes.Count == 0 || codes.Contains(u.Code)))
					users.Add(Reply("id", u.Id, "code", u.Code, "id_network", u.Network));
			return Reply("users", users);
		}
	}
}
