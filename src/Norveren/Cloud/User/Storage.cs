/*
 * Reads and changes one user's item storage on the server. Each public method posts the object
 * name, amount and the user's token to a "/user/{id}/storage/…/" address through App.Api. It pairs
 * the request with a private handler that checks the server's error message and shapes the reply
 * for the caller's callback. The list overloads of Add and Update send one request per product and
 * share one counting closure, so the callback fires once, after the last reply. The Add and Update
 * handlers report failure as null, while Get and GetAllThings report it as an Exception.
 */
using Norveren.Event;
using Product = Norveren.Cloud.Shop.Product;
using MiniJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Norveren.Cloud.User
{
    public class Storage
    {
        /// <summary>
        /// Supplies the id for every address and the token for every request.
        /// </summary>
        private readonly User _user;

        public Storage(User user)
        {
            _user = user;
        }

        public void Add(string obj, int value, ApiClient.HandlerPostReceive OnAdd)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressAddToStorage = "/user/" + _user.GetId() + "/storage/add/";
            targetUrl += adressAddToStorage;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("object", obj);
            parameters.Add("amount", value);
            parameters.Add("token", _user.GetToken());

            App.Api(targetUrl, parameters, new ApiClient.HandlerReceive(this.OnReceiveAdd), OnAdd);
        }

        /// <summary>
        /// Passes only the "item" dictionary of a successful reply onward. onPostReceive is called
        /// without a null check, so Add needs a callback.
        /// </summary>
        private void OnReceiveAdd(Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                onPostReceive(null);
                return;
            }

            result = (Dictionary<string, object>)result["item"];
            onPostReceive(result);
        }

        /// <summary>
        /// With an empty list no request is sent and OnAdd is never called.
        /// </summary>
        public void Add(List<Product> products, ApiClient.HandlerPostReceive OnAdd)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressAddToStorage = "/user/" + _user.GetId() + "/storage/add/";
            targetUrl += adressAddToStorage;

            // These locals are captured by the delegate below, so all replies of this call update
            // the same counter and failure flag.
            int countTotalRequestsAdd = products.Count;
            int countCompletedRequestsAdd = 0;
            bool isAnyRequestAddFailed = false;

            ApiClient.HandlerReceive customHandlerReceive =
                delegate (Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
                {
                    string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

                    if (errorMessage != string.Empty)
                    {
                        Debug.LogException(new Exception(errorMessage));
                        isAnyRequestAddFailed = true;
                    }

                    // Failed replies are counted too, so the total is still reached when a request
                    // fails. With three products the callback runs on the third reply, whichever
                    // order the replies arrive in.
                    countCompletedRequestsAdd = countCompletedRequestsAdd + 1;

                    if (this._IsAllRequestCompleted(countTotalRequestsAdd, countCompletedRequestsAdd))
                    {
                        // Only the last reply to arrive is passed on. If any reply carried an
                        // error, the callback gets null instead.
                        onPostReceive(isAnyRequestAddFailed ? null : result);
                    }
                };

            foreach (Product product in products)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                parameters.Add("object", product.obj);
                parameters.Add("amount", product.count);
                parameters.Add("token", _user.GetToken());

                App.Api(targetUrl, parameters, customHandlerReceive, OnAdd);
            }
        }

        /// <summary>
        /// Uses equality, not greater-or-equal, so the callback fires exactly once, on the reply
        /// that makes the count match.
        /// </summary>
        private bool _IsAllRequestCompleted(int countTotalRequest, int countCompletedRequest)
        {
            return countTotalRequest == countCompletedRequest;
        }

        // обновлениe
        public void Update(string obj, int value, ApiClient.HandlerPostReceive OnUpdate = null)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressUpdateStorage = "/user/" + _user.GetId() + "/storage/update/";
            targetUrl += adressUpdateStorage;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("object", obj);
            // Here the amount goes as a string, while Add and the list overload of Update send it
            // as an int.
            parameters.Add("amount", value.ToString());
            parameters.Add("token", _user.GetToken());

            // Without a callback the request is sent with no handler, so its reply is not checked
            // or logged.
            if (OnUpdate == null)
            {
                App.Api(targetUrl, parameters, null, null);
            }
            else
            {
                App.Api(targetUrl, parameters,
                    new ApiClient.HandlerReceive(this.OnReceiveUpdate), OnUpdate);
            }
        }

        private void OnReceiveUpdate(Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                onPostReceive(null);
                return;
            }

            onPostReceive(result);
        }

        /// <summary>
        /// Works like the list overload of Add but uses the update address. It sends one request
        /// per product, calls the callback once after the last reply, passes null if any reply
        /// failed, and never calls back for an empty list.
        /// </summary>
        public void Update(List<Product> products, ApiClient.HandlerPostReceive OnUpdate)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressUpdateStorage = "/user/" + _user.GetId() + "/storage/update/";
            targetUrl += adressUpdateStorage;

            int countTotalRequestsUpdate = products.Count;
            int countCompletedRequestsUpdate = 0;
            bool isAnyRequestUpdateFailed = false;

            ApiClient.HandlerReceive customHandlerReceive =
                delegate (Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
                {
                    string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

                    if (errorMessage != string.Empty)
                    {
                        Debug.LogException(new Exception(errorMessage));
                        isAnyRequestUpdateFailed = true;
                    }

                    countCompletedRequestsUpdate = countCompletedRequestsUpdate + 1;

                    if (this._IsAllRequestCompleted(countTotalRequestsUpdate, countCompletedRequestsUpdate))
                    {
                        onPostReceive(isAnyRequestUpdateFailed ? null : result);
                    }
                };

            foreach (Product product in products)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                parameters.Add("object", product.obj);
                parameters.Add("amount", product.count);
                parameters.Add("token", _user.GetToken());

                App.Api(targetUrl, parameters, customHandlerReceive, OnUpdate);
            }
        }

        // Получения конкретного обекта инвентаря пользователя
        public void Get(string obj, ApiClient.HandlerPostReceive OnGet)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressGetFromStorage = "/user/" + _user.GetId() + "/storage/get/";
            targetUrl += adressGetFromStorage;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("object", obj);
            parameters.Add("token", _user.GetToken());

            App.Api(targetUrl, parameters, new ApiClient.HandlerReceive(this.OnReceiveGet), OnGet);
        }

        private void OnReceiveGet(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnGet)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);
            
            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                OnGet(new Exception(errorMessage));
                return;
            }

            // A boolean "item" means the server has no such object. The callback then gets null,
            // which a caller must tell apart from the Exception sent on error.
            if (result["item"] is bool)
            {
                OnGet(null);
                return;
            }

            result = (Dictionary<string, object>)result["item"];

            Product product = new Product();
            product.obj = result["object"].ToString();
            // Convert.ToInt32 accepts the number whether MiniJSON decoded it as a long or a
            // double. A double is rounded to even, so 2.5 becomes 2 and 3.5 becomes 4. Only obj
            // and count are set on this Product.
            product.count = Convert.ToInt32(result["cnt"]);
            OnGet(product);
        }

        // Получение списка всех обектов в инвентаре
        public void GetAllThings(ApiClient.HandlerPostReceive OnGet)
        {
            string targetUrl = ApiClient.SERVER_URL;
            string adressGetFromStorage = "/user/" + _user.GetId() + "/storage/all/";
            targetUrl += adressGetFromStorage;

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add("token", _user.GetToken());

            App.Api(targetUrl, parameters, new ApiClient.HandlerReceive(this.OnReceiveAllItems), OnGet);
        }

        private void OnReceiveAllItems(Dictionary<string, object> result, ApiClient.HandlerPostReceive onPostReceive)
        {
            string errorMessage = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

            if (errorMessage != string.Empty)
            {
                Debug.LogException(new Exception(errorMessage));
                onPostReceive(new Exception(errorMessage));
                return;
            }

            // A JSON array for "items", which MiniJSON decodes as List<object>, is treated as an
            // empty storage and reported as null rather than as an empty list. A filled storage
            // arrives as an object keyed by item.
            if (result["items"] is List<object>)
            {
                onPostReceive(null);
                return;
            }

            List<Product> productList = new List<Product>();

            Dictionary<string, object> items = (Dictionary<string, object>)result["items"];

            // Products are added in the key order of the decoded dictionary.
            foreach (string key in items.Keys)
            {
                Dictionary<string, object> item = (Dictionary<string, object>)items[key];

                Product product = new Product();
                product.id = item["id"].ToString();
                product.idUser = item["id_user"].ToString();
                product.obj = item["object"].ToString();

                // The count goes through decimal and a cast, which drops any fraction: 4.9 becomes
                // 4, unlike the rounding in OnReceiveGet.
                product.count = (int)Convert.ToDecimal(item["cnt"]);

                // The update_* and group values are kept as raw decoded JSON objects.
                product.updateLast = item["update_last"];
                product.updateInterval = item["update_interval"];
                product.updateStep = item["update_step"];
                product.updateMax = item["update_max"];
                product.group = item["group"];

                productList.Add(product);
            }

            onPostReceive(productList);
        }
    }
}
