// The Norveren library's example: cloud calls against the cloud server stand-in
// (stubs/CloudServer), the Analitic wrapper and the socket model DefaultModel.
// SSL_CERT_FILE=cloud-root.pem https_proxy=http://127.0.0.1:PORT dotnet run --project examples/Cloud -- PORT APP_ID APP_SECRET
// The client runs its requests as coroutines, so after each call this program plays the engine:
// it runs frames until the callback has come.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using MiniJSON;
using Norveren.Cloud;
using Norveren.Cloud.User;
using Norveren.Network.Model;
using UnityEngine;
using CloudUser = Norveren.Cloud.User.User;
using Analytics = Norveren.Analitic.Analitic;

public static class Program
{
	static bool Pump(Func<bool> done)
	{
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Engine.Step();
			Thread.Sleep(5);
		}
		return done();
	}

	// Runs one call that answers through a callback and returns what the callback got.
	static object Call(string what, Action<ApiClient.HandlerPostReceive> call)
	{
		bool done = false;
		object result = null;
		call(o => { result = o; done = true; });
		if (!Pump(() => done)) throw new Exception(what + ": no answer");
		Console.WriteLine(what + " -> " + Show(result));
		return result;
	}

	// Friends.Add/Remove take no callback: run frames until the cloud's requests are over.
	static void Settle(string what)
	{
		Pump(() => !Engine.Objects.Any(o => o.name == "CloudObject" && o.GetComponent<MonoBehaviour>() != null));
		Console.WriteLine(what + " -> sent");
	}

	static string Show(object o)
	{
		if (o is CloudUser) return "user " + ((CloudUser)o).GetId() + " token " + ((CloudUser)o).GetToken();
		var product = o as Shop.Product;
		if (product != null) return product.title != "" ? product.id + " " + product.title : product.obj + " x" + product.count;
		if (o is Friends.InfoFriend) return "friend " + ((Friends.InfoFriend)o).id_friend + " " + ((Friends.InfoFriend)o).id_friend_code;
		if (o is System.Collections.IList && !(o is List<object>))
		{
			var items = new List<string>();
			foreach (object item in (System.Collections.IList)o) items.Add(Show(item));
			return "[" + string.Join(", ", items) + "]";
		}
		return o == null ? "null" : Json.Serialize(o);
	}

	public static int Main(string[] args)
	{
		if (args.Length != 3)
		{
			Console.Error.WriteLine("usage: Cloud PORT APP_ID APP_SECRET (the cloud server stand-in's port and app)");
			return 2;
		}
		int port = int.Parse(args[0]);
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("https_proxy")))
			HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);

		// The app: a session with the signed app key.
		object failure = Call("App.Connect", cb => App.Connect(args[1], args[2], cb));
		if (failure != null) { Console.WriteLine("App.Connect failed with code " + failure); return 1; }
		App.GetInstance().OnCloudFailure += () => Console.WriteLine("OnCloudFailure: the server refused the login or token");

		// Users.
		string login = "player" + Environment.TickCount, friendLogin = login + "-friend";
		var player = (CloudUser)Call("User.SignUp " + login, cb => CloudUser.SignUp(login, "pass", "1", cb));
		Call("User.SignUp " + login + " again (taken)", cb => CloudUser.SignUp(login, "pass", "1", cb));
		var friend = (CloudUser)Call("User.SignUp " + friendLogin, cb => CloudUser.SignUp(friendLogin, "word", "1", cb));
		Call("User.LogIn with a wrong password", cb => CloudUser.LogIn(login, "wrong", "1", cb));
		player = (CloudUser)Call("User.LogIn", cb => CloudUser.LogIn(login, "pass", "1", cb));

		// Profile.
		var profile = new Profile(player);
		var values = new List<KeyValuePair<string, object>>();
		values.Add(new KeyValuePair<string, object>("first_name", "Paula"));
		values.Add(new KeyValuePair<string, object>("last_name", "Post"));
		values.Add(new KeyValuePair<string, object>("name", "PaulaPost"));
		Call("Profile.Set", cb => profile.Set(values, cb));
		Call("Profile.Get (own)", cb => profile.Get("", cb));
		Console.WriteLine("  name " + profile.GetName() + ", first " + profile.GetFirstName() + ", last " + profile.GetLastName());
		Call("Profile.Get (the friend's)", cb => profile.Get(friend.GetId(), cb));

		// Storage.
		var storage = new Storage(player);
		Call("Storage.GetAllThings (none yet)", cb => storage.GetAllThings(cb));
		Call("Storage.Add coins 10", cb => storage.Add("coins", 10, cb));
		var products = new List<Shop.Product> { new Shop.Product { obj = "magnet", count = 1 }, new Shop.Product { obj = "coins", count = 5 } };
		Call("Storage.Add magnet 1, coins 5", cb => storage.Add(products, cb));
		Call("Storage.Update coins 100", cb => storage.Update("coins", 100, cb));
		products = new List<Shop.Product> { new Shop.Product { obj = "magnet", count = 3 } };
		Call("Storage.Update magnet 3", cb => storage.Update(products, cb));
		Call("Storage.Get coins", cb => storage.Get("coins", cb));
		Call("Storage.Get gems (never added)", cb => storage.Get("gems", cb));
		Call("Storage.GetAllThings", cb => storage.GetAllThings(cb));

		// Friends.
		Friends.Add(player, int.Parse(friend.GetId()));
		Settle("Friends.Add " + friend.GetId());
		Call("Friends.Load", cb => Friends.Load(player, cb));
		Friends.Remove(player, int.Parse(friend.GetId()));
		Settle("Friends.Remove " + friend.GetId());
		Call("Friends.Load", cb => Friends.Load(player, cb));

		// Search.
		Call("Search.SearchUser network 1, both logins", cb => new Search().SearchUser(1, cb, new List<string> { login, friendLogin }));

		// Device and push.
		var device = new Device(player);
		Call("Device.Register", cb => device.Register("phone-1", cb));
		Call("Device.PushMessage to the friend", cb => device.PushMessage(friend.GetId(), "Come and throw papers!", cb));
		Call("Device.UnRegister", cb => device.UnRegister("phone-1", cb));

		// Shop.
		var shop = new Shop(player);
		var stock = (List<Shop.Product>)Call("Shop.GetMerchandize coins", cb => shop.GetMerchandize("coins", cb));
		foreach (Shop.Product p in stock) Console.WriteLine("  " + p.title + ": " + Json.Serialize(p.reward) + " for " + Json.Serialize(p.withdrow));
		var purchase = (Dictionary<string, object>)Call("Shop.Purchase " + stock[0].id, cb => shop.Purchase(stock[0].id, cb));
		Console.WriteLine("  purchase status: " + purchase["status"]);

		// Dictionaries.
		Norveren.Cloud.Dictionary levels = null;
		Call("Dictionary levels", cb => levels = new Norveren.Cloud.Dictionary("levels", cb));
		Console.WriteLine("  GetDictionaryById 2 -> " + Json.Serialize(levels.GetDictionaryById("2")));
		Dictionary<string, object> third = null;
		Call("LoadDictionaryById levels 3", cb => third = levels.LoadDictionaryById("levels", "3", cb));
		Console.WriteLine("  LoadDictionaryById 3 -> " + Json.Serialize(third));

		// Analytics: the wrapper reaches the GoogleAnalyticsV4 plug-in's stand-in.
		new GameObject("GAv4").AddComponent<GoogleAnalyticsV4>();
		Analytics analytics = Analytics.GetInstance();
		analytics.LogEvent("Cloud", "Example", "Run", 1);
		analytics.LogScreen("Cloud example");
		analytics.LogView("Facebook", "View", "Cloud example");
		analytics.LogSocial("Facebook", "Share", "Cloud example");
		analytics.LogTransaction("T1", "Shop", 0.99, 0, 0, "USD");
		analytics.LogItem("T1", "100 coins", "coins-100", "currency", 0.99, 1, "USD");
		analytics.LogTiming("Cloud", 120, "Connect", "Example");
		analytics.DispatchHits();

		// The socket model: each "^"-ended message comes back.
		var model = new DefaultModel();
		bool connected = false;
		string received = null;
		model.AddListener("OnConnect", e => connected = true);
		model.AddListener("OnReceive", e => received = (string)e.Target);
		model.Connect("127.0.0.1", port + 1);
		Pump(() => connected);
		foreach (string message in new[] { "hello from the van", "hi" })
		{
			received = null;
			model.SendMessage(message);
			Pump(() => received != null);
			Console.WriteLine("DefaultModel received -> " + received);
		}
		model.RemoveAllListener("OnReceive");
		model.CloseConnection();
		return 0;
	}
}
