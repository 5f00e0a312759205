/*
 * Lists and buys stock items from the cloud shop for one User. GetMerchandize requests a named
 * list and converts each returned item into a Product, handing the list, or null on error, to the
 * caller's callback; Purchase sends the user's id and token to a product's purchase endpoint and
 * hands back the raw reply. Both go through App.Api and need a connection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Norveren.Cloud
{
		public class Shop
		{
				private const string ADRESS_SHOP = "/stock/";

				/// <summary>
				/// Holds one stock item; _OnReceiveThing fills the id, object, title, group,
				/// category, description and the three dictionaries, leaving the rest at their
				/// defaults.
				/// </summary>
				public class Product
				{
						public string id = string.Empty;
						public string idUser = string.Empty;
						public string obj = string.Empty;
						public string title = string.Empty;
						public object group = string.Empty;
						public string category = string.Empty;
						public string description = string.Empty;
						public Dictionary<string, object> reward = new Dictionary<string, object>();
						/// <summary>
						/// Filled from the response key 'withdraw'.
						/// </summary>
						public Dictionary<string, object> withdrow = new Dictionary<string, object>();
						public Dictionary<string, object> need = new Dictionary<string, object>();
						public int count;

						public List<object> options;
						public object updateLast;
						public object updateInterval;
						public object updateStep;
						public object updateMax;


				}

				private Norveren.Cloud.User.User _user;

				public Shop(Norveren.Cloud.User.User user)
				{
						_user = user;
				}

				public void GetMerchandize(string thing, ApiClient.HandlerPostReceive OnGetThing)
				{
						var parameters = new Dictionary<string, object>();

						string url = ApiClient.SERVER_URL + ADRESS_SHOP + thing + "/list/";
						App.Api(url, parameters, _OnReceiveThing, OnGetThing);
				}

				private void _OnReceiveThing(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive)
				{
						string message = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

						if (message != string.Empty) {
								Debug.LogException(new System.Exception(message));
								OnPostReceive(null);
								return;
						}
			
						List<Product> productList = new List<Product>();
		

						List<object> values = (List<object>) result["items"];

						// Each item must carry every mapped key with the expected type; a missing
						// key or another type throws and no callback is made.
						foreach (object value in values) {
								var valueObject = (Dictionary<string, object>) value;

								var product = new Product();
								product.id = (string)valueObject["id"];
								product.obj = (string)valueObject["object"];
								product.title = (string)valueObject["title"];
								product.group =  (string)valueObject["group"];
								product.category = (string)valueObject["category"];	
								product.description = (string)valueObject["description"];
				
								product.reward = (Dictionary<string, object>)valueObject["reward"];
								product.withdrow = (Dictionary<string, object>)valueObject["withdraw"];
								product.need = (Dictionary<string, object>)valueObject["need"];
									
								productList.Add(product);
						}

						OnPostReceive(productList);
				}


				public void Purchase(string productId, ApiClient.HandlerPostReceive OnPurchaseThing)
				{
						var parameters = new Dictionary<string, object>();


						string url = ApiClient.SERVER_URL + ADRESS_SHOP + productId + "/purchase/";

						// The user's id and token go in the query and are covered by the
						// signature.
						parameters.Add("id_user", _user.GetId());
						parameters.Add("token", _user.GetToken());

						App.Api(url, parameters, _OnReceivePurchase, OnPurchaseThing);
				}

				/// <summary>
				/// Logs the 'status' field and passes the whole response on without checking for an
				/// error object.
				/// </summary>
				private void _OnReceivePurchase(Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
				{
						Debug.Log ("STATUS BUY :"+result ["status"].ToString ());
						onPostReceive (result);
				}
		}
}
