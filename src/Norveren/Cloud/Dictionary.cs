/*
 * Loads and caches the value list of a named server dictionary, then looks entries up by their
 * 'id' field. Loading goes through App.Api, so the first constructor needs an established
 * connection; the reply replaces the cached list and is handed to the optional callback, or an
 * Exception is handed over when the server reports an error. Lookups read only the cached list and
 * throw while it is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Norveren.Cloud
{
		public class Dictionary
		{
				/// <summary>
				/// The field initializer runs before this body, so the cache exists before the
				/// request is sent.
				/// </summary>
				public Dictionary(string nameDictionaryForLoad,  ApiClient.HandlerPostReceive OnLoadListDictionaries = null) {

						LoadListDictionaries(nameDictionaryForLoad, OnLoadListDictionaries);
				}
			
				public Dictionary(List<Dictionary<string, object>> listDictionaries) {
						
						_listDictionaries = listDictionaries;
				}


				private List<Dictionary<string, object>> _listDictionaries = new List<Dictionary<string, object>>();
						

				public void  LoadListDictionaries(string nameDictionary, ApiClient.HandlerPostReceive OnLoadListDictionaries)
				{
						var parameters = new Dictionary<string, object>();

						string url = ApiClient.SERVER_URL + "/dictionary/" + nameDictionary + "/values/";
						App.Api(url, parameters, OnReceiveListDictionaries, OnLoadListDictionaries);
				}

				private void OnReceiveListDictionaries(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnLoadListDictionaries)
				{
						string message = App.GetInstance().GetApiClient().GetErrorMessageFromResponce(result);

						// On error the previous cache is kept, since the return comes before it is
						// cleared.
						if (message != string.Empty) {


								Debug.LogException(new Exception(message));
								if (OnLoadListDictionaries != null) OnLoadListDictionaries(new Exception(message));
								return;
						}

						_listDictionaries.Clear();
						List<Dictionary<string, object>>listDictionaries = new List<Dictionary<string, object>>();

						List<object> values = (List<object>) result["values"];

						foreach (object value in values){
								var valueDictionary = (Dictionary<string, object>) value;
								listDictionaries.Add(valueDictionary);
						}

						_listDictionaries = listDictionaries;

						if (OnLoadListDictionaries != null) OnLoadListDictionaries(listDictionaries);
				}



				public Dictionary<string, object> GetDictionaryById(string idDictionary)
				{
						// Throws when nothing has loaded yet, which includes a load still in
						// flight; a loaded list with no match returns null instead.
						if (_IsEmptyLoadedDictionary()) {
								throw new Exception("Try Load Dictionary");
						}
			

						return _FindDictionaryById(_listDictionaries, idDictionary);
				}

				private Dictionary<string, object> _FindDictionaryById(List<Dictionary<string, object>> dictionaryList, string idDictionary)
				{

						foreach (Dictionary<string, object> page in dictionaryList) {
								// Uses Equals on the stored object, so only an id stored as the
								// same string matches; an entry without 'id' throws.
								if (page["id"].Equals(idDictionary)) {
										return page;
								}
						}

						return null;
				}

				private bool _IsEmptyLoadedDictionary()
				{
						return (_listDictionaries == null || _listDictionaries.Count == 0);
				}


				/// <summary>
				/// The callback gets the entry found in the freshly loaded list (or the load's exception);
				/// the returned entry comes from the list loaded before.
				/// </summary>
				public Dictionary<string, object> LoadDictionaryById(string nameDictionary, string idDictionary, ApiClient.HandlerPostReceive OnLoadListDictionaries)
				{
						LoadListDictionaries(nameDictionary, delegate(object loaded) {
								OnLoadListDictionaries(loaded is Exception ? loaded : _FindDictionaryById(_listDictionaries, idDictionary));
						});

						return _FindDictionaryById(_listDictionaries, idDictionary);
				}
		}		      
           
}
