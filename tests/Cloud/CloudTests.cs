using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using CloudStandIn;
using Norveren.Cloud;
using Norveren.Cloud.User;
using Norveren.Network.Model;
using UnityEngine;
using Xunit;
using Analytics = Norveren.Analitic.Analitic;
using CloudUser = Norveren.Cloud.User.User;

/// <summary>The Norveren library against the cloud server stand-in, started here on a
/// free loopback port and reached as the proxy (HTTPS through its tunnel, its root certificate
/// trusted through SSL_CERT_FILE), with the engine stand-in running the frames.</summary>
public class CloudTests : IDisposable
{
	const string AppId = "test-app", Secret = "test-secret";
	static CloudServer _server;
	static int _logins;

	public CloudTests()
	{
		if (_server == null)
		{
			for (int i = 0; _server == null; i++)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				try { _server = CloudServer.Start(port, AppId, Secret); }
				catch (SocketException) { if (i == 20) throw; }
			}
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + _server.Port);
			Environment.SetEnvironmentVariable("SSL_CERT_FILE", _server.RootCertificateFile);
		}
		Engine.Reset();
		GoogleAnalyticsV4.SentHits.Clear();
		App.GetInstance()?.Reset();
	}

	public void Dispose() { App.GetInstance()?.Reset(); }

	static bool Pump(Func<bool> done)
	{
		for (int i = 0; i < 2000 && !done(); i++)
		{
			Engine.Step();
			Thread.Sleep(2);
		}
		return done();
	}

	static object Call(Action<ApiClient.HandlerPostReceive> call)
	{
		bool done = false;
		object result = null;
		call(o => { result = o; done = true; });
		Assert.True(Pump(() => done), "the callback never came");
		return result;
	}

	// Friends.Add/Remove take no callback: run frames until the cloud's requests are over.
	static void Settle()
	{
		Assert.True(Pump(() => !Engine.Objects.Any(o => o.name == "CloudObject" && o.GetComponent<MonoBehaviour>() != null)));
	}

	static void Connect()
	{
		Assert.Null(Call(cb => App.Connect(AppId, Secret, cb)));
	}

	static CloudUser NewUser(out string login)
	{
		login = "user" + (++_logins);
		string code = login;
		var user = (CloudUser)Call(cb => CloudUser.SignUp(code, "pass", "1", cb));
		Assert.NotNull(user);
		return user;
	}

	static CloudUser NewUser() { string login; return NewUser(out login); }

	static KeyValuePair<string, object> Pair(string key, object value) { return new KeyValuePair<string, object>(key, value); }

	[Fact]
	public void AppConnectsWithTheSignedKeyAndSignsEveryCall()
	{
		Assert.Throws<Exception>(() => App.Api(ApiClient.SERVER_URL + "/dictionary/levels/values/", new Dictionary<string, object>()));
		Assert.Equal((int)ApiError.AUTH_INCORRECT_LOGIN, Call(cb => App.Connect(AppId, "wrong secret", cb)));
		App.GetInstance().Reset();
		Connect();

		// Nobody listens to OnCloudFailure yet: the answer still comes.
		var answer = (Dictionary<string, object>)Call(cb => App.Api(ApiClient.SERVER_URL + "/user/1/storage/all/",
			new Dictionary<string, object> { { "token", "bad" } }, (result, post) => post(result), cb));
		Assert.Equal((long)ApiError.AUTH_INCORRECT_LOGIN, ((Dictionary<string, object>)answer["error"])["code"]);
		bool failed = false;
		App.GetInstance().OnCloudFailure += () => failed = true;
		Call(cb => App.Api(ApiClient.SERVER_URL + "/user/1/storage/all/",
			new Dictionary<string, object> { { "token", "bad" } }, (result, post) => post(result), cb));
		Assert.True(failed);
		Assert.StartsWith("https://", _server.LastRequest);
		string sig = App.GetInstance().GetApiClient().GetMd5Hash(AppId + "token=bad" + Secret);
		Assert.Contains("/user/1/storage/all/?&token=bad&sig=" + sig + "&sid=", _server.LastRequest);
	}

	[Fact]
	public void UsersSignUpOnceAndLogInWithTheirPassword()
	{
		Connect();
		string login;
		CloudUser user = NewUser(out login);
		Assert.Null(Call(cb => CloudUser.SignUp(login, "other", "1", cb)));
		Assert.Null(Call(cb => CloudUser.LogIn(login, "wrong", "1", cb)));
		Assert.StartsWith("https://", _server.LastRequest);
		var again = (CloudUser)Call(cb => CloudUser.LogIn(login, "pass", "1", cb));
		Assert.Equal(user.GetId(), again.GetId());
		Assert.Equal(user.GetToken(), again.GetToken());
	}

	[Fact]
	public void ProfileIsSetAndReadForOneselfAndOthers()
	{
		Connect();
		string otherLogin;
		CloudUser other = NewUser(out otherLogin);
		var profile = new Profile(NewUser());
		Call(cb => profile.Set(new List<KeyValuePair<string, object>> { Pair("first_name", "Paula"), Pair("last_name", "Post"), Pair("name", "Paula & Co") }, cb));
		Assert.Equal("Paula & Co", profile.GetName());
		var own = (Dictionary<string, object>)Call(cb => profile.Get("", cb));
		Assert.Equal("Paula", own["first_name"]);
		Assert.Equal("Post", profile.GetLastName());
		var theirs = (Dictionary<string, object>)Call(cb => profile.Get(other.GetId(), cb));
		Assert.Equal(otherLogin, theirs["name"]);
		// Without a callback.
		profile.Set(new List<KeyValuePair<string, object>> { Pair("last_name", "Parcel") });
		Settle();
		profile.Get();
		Settle();
		Assert.Equal("Parcel", profile.GetLastName());
	}

	[Fact]
	public void FriendsAreAddedLoadedAndRemoved()
	{
		Connect();
		CloudUser user = NewUser();
		string friendLogin;
		CloudUser friend = NewUser(out friendLogin);
		Friends.Add(user, int.Parse(friend.GetId()));
		Settle();
		var friends = (List<Friends.InfoFriend>)Call(cb => Friends.Load(user, cb));
		Assert.Equal(friend.GetId(), friends.Single().id_friend);
		Assert.Equal(friendLogin, friends.Single().id_friend_code);
		Friends.Remove(user, int.Parse(friend.GetId()));
		Settle();
		Assert.Empty((List<Friends.InfoFriend>)Call(cb => Friends.Load(user, cb)));
		Friends.Load(user);
		Settle();
	}

	[Fact]
	public void SearchFindsUsersByNetworkAndCodes()
	{
		Connect();
		string first, second;
		NewUser(out first);
		CloudUser found = NewUser(out second);
		var one = (List<Dictionary<string, object>>)Call(cb => new Search().SearchUser(1, cb, new List<string> { second }));
		Assert.Equal(found.GetId(), one.Single()["id"]);
		var both = (List<Dictionary<string, object>>)Call(cb => new Search().SearchUser(1, cb, new List<string> { first, second }));
		Assert.Equal(2, both.Count);
		Assert.Empty((List<Dictionary<string, object>>)Call(cb => new Search().SearchUser(2, cb, new List<string> { first })));
	}

	[Fact]
	public void StorageAddsUpdatesAndReadsThings()
	{
		Connect();
		var storage = new Storage(NewUser());
		Assert.Null(Call(cb => storage.GetAllThings(cb)));
		Assert.Equal(10L, ((Dictionary<string, object>)Call(cb => storage.Add("coins", 10, cb)))["cnt"]);
		Call(cb => storage.Add(new List<Shop.Product> { new Shop.Product { obj = "coins", count = 5 }, new Shop.Product { obj = "magnet", count = 1 } }, cb));
		Assert.Equal(15, ((Shop.Product)Call(cb => storage.Get("coins", cb))).count);
		Call(cb => storage.Update("coins", 100, cb));
		Call(cb => storage.Update(new List<Shop.Product> { new Shop.Product { obj = "magnet", count = 3 } }, cb));
		Assert.Equal(100, ((Shop.Product)Call(cb => storage.Get("coins", cb))).count);
		Assert.Null(Call(cb => storage.Get("gems", cb)));
		Assert.StartsWith("https://", _server.LastRequest);
		var all = (List<Shop.Product>)Call(cb => storage.GetAllThings(cb));
		Assert.Equal("coins:100 magnet:3", string.Join(" ", all.OrderBy(p => p.obj).Select(p => p.obj + ":" + p.count)));
		// A batch with a product the server refuses fails as a whole.
		var refused = new List<Shop.Product> { new Shop.Product { obj = "coins", count = 1 }, new Shop.Product { count = 1 } };
		Assert.Null(Call(cb => storage.Add(refused, cb)));
		Assert.Null(Call(cb => storage.Update(refused, cb)));
	}

	[Fact]
	public void ShopListsTheStockAndAPurchaseIsUnpaid()
	{
		Connect();
		var shop = new Shop(NewUser());
		var stock = (List<Shop.Product>)Call(cb => shop.GetMerchandize("coins", cb));
		Assert.Equal(new[] { "100 coins", "500 coins" }, stock.Select(p => p.title));
		Assert.Equal(100L, stock[0].reward["coins"]);
		var purchase = (Dictionary<string, object>)Call(cb => shop.Purchase(stock[0].id, cb));
		Assert.Equal("unpaid", purchase["status"]);
	}

	[Fact]
	public void DeviceRegistersPushesAndUnregisters()
	{
		Connect();
		CloudUser recipient = NewUser();
		var device = new Device(NewUser());
		Assert.Equal("phone-1", ((Dictionary<string, object>)Call(cb => device.Register("phone-1", cb)))["id"]);
		var push = (Dictionary<string, object>)((Dictionary<string, object>)Call(cb => device.PushMessage(recipient.GetId(), "Come & play, 100%!", cb)))["item"];
		Assert.Equal("Come & play, 100%!", ((Dictionary<string, object>)push["object"])["message"]);
		Assert.Equal(recipient.GetId(), push["recipient"]);
		Assert.NotNull(Call(cb => device.UnRegister("phone-1", cb)));
		Assert.Null(Call(cb => device.UnRegister("phone-1", cb)));
	}

	[Fact]
	public void DictionariesAreLoadedAndReadById()
	{
		Connect();
		Norveren.Cloud.Dictionary levels = null;
		var values = (List<Dictionary<string, object>>)Call(cb => levels = new Norveren.Cloud.Dictionary("levels", cb));
		Assert.Equal(3, values.Count);
		Assert.Equal("Busy street", levels.GetDictionaryById("2")["title"]);
		Dictionary<string, object> third = null;
		Call(cb => third = levels.LoadDictionaryById("levels", "3", cb));
		Assert.Equal("Three lanes", third["title"]);
		var loaded = new Norveren.Cloud.Dictionary(new List<Dictionary<string, object>>());
		Assert.Equal("Three lanes", ((Dictionary<string, object>)Call(cb => loaded.LoadDictionaryById("levels", "3", cb)))["title"]);
		loaded = new Norveren.Cloud.Dictionary("levels");
		Settle();
		Assert.Equal("Busy street", loaded.GetDictionaryById("2")["title"]);
	}

	[Fact]
	public void SocketModelGetsItsMessageBack()
	{
		var model = new DefaultModel();
		bool connected = false, offMainThread = false;
		string received = null;
		int mainThread = Environment.CurrentManagedThreadId;
		model.AddListener("OnConnect", e => connected = true);
		model.AddListener("OnReceive", e => { received = (string)e.Target; offMainThread |= Environment.CurrentManagedThreadId != mainThread; });
		model.Connect("127.0.0.1", _server.Port + 1);
		Assert.True(Pump(() => connected));
		model.SendMessage("a longer first message");
		Assert.True(Pump(() => received != null));
		Assert.Equal("a longer first message^", received);
		received = null;
		model.SendMessage("short");
		Assert.True(Pump(() => received != null));
		Assert.Equal("short^", received);
		// Longer than the receive buffer, with a two-byte character across its end.
		string longMessage = string.Concat(Enumerable.Repeat("für die Post, ", 40));
		received = null;
		model.SendMessage(longMessage);
		Assert.True(Pump(() => received != null));
		Assert.Equal(longMessage + "^", received);
		Assert.False(offMainThread);
		model.CloseConnection();
		Thread.Sleep(100);

		// A chunk that ends inside the next message: that message's start waits for its end.
		var peer = new TcpListener(IPAddress.Loopback, 0);
		peer.Start();
		var split = new DefaultModel();
		var texts = new List<string>();
		split.AddListener("OnReceive", e => texts.Add((string)e.Target));
		split.Connect("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
		using (TcpClient client = peer.AcceptTcpClient())
		{
			client.GetStream().Write(System.Text.Encoding.UTF8.GetBytes("first^sec"));
			Assert.True(Pump(() => texts.Count == 1));
			client.GetStream().Write(System.Text.Encoding.UTF8.GetBytes("ond^"));
			Assert.True(Pump(() => texts.Count == 2));
		}
		Assert.Equal(new[] { "first^", "second^" }, texts);
		split.CloseConnection();
		peer.Stop();

		var refused = new DefaultModel();
		bool refusedConnected = false;
		refused.AddListener("OnConnect", e => refusedConnected = true);
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int closedPort = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		refused.Connect("127.0.0.1", closedPort);
		Thread.Sleep(300);
		Engine.Step();
		Assert.False(refusedConnected);
		refused.CloseConnection();
	}

	[Fact]
	public void AnaliticReachesTheAnalyticsPlugIn()
	{
		new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
		Analytics analytics = Analytics.GetInstance();
		analytics.LogEvent("Cloud", "Test", "Run", 7);
		analytics.LogScreen("CloudTests");
		analytics.LogView("Facebook", "View", "CloudTests");
		analytics.LogSocial("Facebook", "Share", "CloudTests");
		analytics.LogTransaction("T7", "Shop", 0.99, 0, 0, "USD");
		analytics.LogItem("T7", "100 coins", "coins-100", "currency", 0.99, 1, "USD");
		analytics.LogTiming("Cloud", 120, "Connect", "CloudTests");
		analytics.DispatchHits();
		foreach (string hit in new[] { "event category=Cloud action=Test label=Run value=7", "screen CloudTests",
			"social network=Facebook action=View target=CloudTests", "social network=Facebook action=Share target=CloudTests",
			"transaction id=T7", "item id=T7 name=100 coins", "timing category=Cloud interval=120 name=Connect label=CloudTests" })
		{
			Assert.Contains(GoogleAnalyticsV4.SentHits, h => h.StartsWith(hit));
		}
	}
}
