/*
 * Builds signed GET requests to the cloud API and hands them to a background Unity component. Get
 * sorts the parameters by key, flattens them into a signing string, hashes appId plus that string
 * plus appSecret with MD5, and, once a session id is set, appends sig and sid before encoding the
 * query. The response later arrives through the HandlerReceive callback, which is expected to pass
 * the HandlerPostReceive callback on to the caller. The error helpers read the server's error
 * object out of a parsed response.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;


namespace Norveren.Cloud
{
		public class ApiClient
		{
				public const string SERVER_URL = "https://api.cloud.example";

				private readonly string _appId;
				private readonly string _appSecret;
				private string _dataResponse;
				/// <summary>
				/// Empty until SetSid is called after authorization; while it is empty, requests
				/// carry neither sig nor sid.
				/// </summary>
				private string _sid = string.Empty;
	
		
				/// <summary>
				/// Receives the parsed response and the post-receive callback given to Get, so one
				/// handler can interpret the packet and then notify the caller.
				/// </summary>
				public delegate void HandlerReceive(Dictionary<string, object> result, ApiClient.HandlerPostReceive OnPostReceive = null);
				public delegate void HandlerPostReceive(object obj = null);

				public ApiClient(string appId, string appSecret)
				{
						_appId = appId;
						_appSecret = appSecret;
				}

				public void SetSid(string sid)
				{
						_sid = sid;
				}

				public void Get(string url, Dictionary<string, object> parameters, HandlerReceive OnReceive = null, HandlerPostReceive OnPostReceive = null)
				{
					
						List<KeyValuePair<string, object>> sortedParameters = _SortDictionaryKeys(parameters);

						string serializedParamsForSIG = _SerializeParametersForSIG(sortedParameters);
						string sig = _GetSIG(serializedParamsForSIG);

						// The signature is computed before these two are added, so sig and sid
						// themselves never enter the signed string.
						if (_IsSidExist())
						{
								sortedParameters.Add(new KeyValuePair<string, object>("sig", sig));
								sortedParameters.Add(new KeyValuePair<string, object>("sid", _sid));
						}

						string serializedParamsForGET = _SerializeParametersForGet(sortedParameters);
						// The serialized parameters start with '&', so the query reads
						// '?&id=7&token=t'; with no parameters and no sid the URL ends in a bare
						// '?'.
						url = url + "?" + serializedParamsForGET;

						// The setters run in the same call as AddComponent, before Unity calls the
						// component's Start, so the URL and handlers are in place when the request
						// begins.
						CloudBuilderComponent.
								AddComponent<CloudBuilderComponent.AsynkRequest>().
								SetUrl(url).
								SetHandlerOnPostReceive(OnPostReceive).
								SetHandlerOnReceive(OnReceive);
				}

				public string GetErrorMessageFromResponce(Dictionary<string, object> result)
				{
						return _GetPacketErrorMessage(result);
				}

				private bool _IsSidExist()
				{
						return !_sid.Equals(string.Empty);
				}

				private static List<KeyValuePair<string, object>> _SortDictionaryKeys(Dictionary<string, object> dictionary)
				{
						List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();

						foreach (KeyValuePair<string, object> pair in dictionary) list.Add(pair);

						list.Sort(_SortByKey);

						return list;
				}

				/// <summary>
				/// Besides ordering by key with CompareTo, sorts any nested parameter list in place
				/// whenever its entry takes part in a comparison, so sub-keys end up ordered in
				/// both serializations.
				/// </summary>
				private static int _SortByKey(KeyValuePair<string, object> first, KeyValuePair<string, object> second)
				{
						if (first.Value is List<KeyValuePair<string, object>>)
						{
								List<KeyValuePair<string, object>> listValueArray = (List<KeyValuePair<string, object>>) first.Value;
								listValueArray.Sort(_SortByKey);
						}

						if (second.Value is List<KeyValuePair<string, object>>)
						{
								List<KeyValuePair<string, object>> listValueArray = (List<KeyValuePair<string, object>>) second.Value;
								listValueArray.Sort(_SortByKey);
						}

						return first.Key.CompareTo(second.Key);
				}


				private string _SerializeParametersForGet(List<KeyValuePair<string, object>> parameters)
				{
						string serializedParamStringKeyByUrl = "";


						foreach (KeyValuePair<string, object> entry in parameters) // Check if key contains parameters List.
						{
								if (entry.Value is List<KeyValuePair<string, object>>)
								{
										var listSubParamStringKeyByUrl = (List<KeyValuePair<string, object>>) entry.Value;
										serializedParamStringKeyByUrl += _SerializeSubParametersForGet(entry.Key, listSubParamStringKeyByUrl);
								}
								else
								{
										// Plain values go through Convert.ToString and are
										// percent-escaped; keys are written as given.
										serializedParamStringKeyByUrl += string.Format("&{0}={1}", entry.Key, Uri.EscapeDataString(Convert.ToString(entry.Value)));
								}
						}

						return serializedParamStringKeyByUrl;
				}


				/// <summary>
				/// Writes each nested entry as prefix[key]=value with the brackets already encoded,
				/// e.g. prefix 'object' and entry message=hi give '&amp;object%5Bmessage%5D=hi'. A
				/// string[] value is read as {subKey, value}, giving prefix[key][subKey]=value; a
				/// deeper list is recursed with the inner key as the new prefix.
				/// </summary>
				private string _SerializeSubParametersForGet(string keyArray, List<KeyValuePair<string, object>> parameters)
				{
						string serializedParamStringKeyByUrl  = string.Empty;

						foreach (KeyValuePair<string, object> entry in parameters) // Get key from Sub Paramameter.
						{
								if (entry.Value is List<KeyValuePair<string, object>>) {
										var listKeyByArray = (List<KeyValuePair<string, object>>) entry.Value;
										serializedParamStringKeyByUrl += _SerializeSubParametersForGet(entry.Key, listKeyByArray);
								}  else

										if (entry.Value is string[])
										{
												var keyValueArray = (string[]) entry.Value;

												serializedParamStringKeyByUrl +=  string.Format("&{0}%5B{1}%5D%5B{2}%5D={3}", 
																        keyArray, 
																		entry.Key, 
																		keyValueArray[0], 
																		Uri.EscapeDataString(keyValueArray[1]));
										} else

												serializedParamStringKeyByUrl += string.Format("&{0}%5B{1}%5D={2}", 
																           keyArray, 
																		   entry.Key,
																		   Uri.EscapeDataString(Convert.ToString(entry.Value)));
						}

						return serializedParamStringKeyByUrl;
				}

				/// <summary>
				/// Joins key=value pairs with no separator and no escaping: for sorted keys object,
				/// recipient, token this yields 'object=message=hirecipient=42token=t', where the
				/// nested list became 'message=hi'.
				/// </summary>
				private string _SerializeParametersForSIG(List<KeyValuePair<string, object>> parameters)
				{
						string serializedParamStringKeyByUrl = "";

						foreach (KeyValuePair<string, object> entry in parameters) 
						{
								if (entry.Value is List<KeyValuePair<string, object>>)
								{
										var listSubParamStringKeyByUrl = (List<KeyValuePair<string, object>>) entry.Value;
										var serializedStringArray = _SerializeSubParametersForSIG(listSubParamStringKeyByUrl);
										serializedParamStringKeyByUrl += string.Format("{0}={1}", entry.Key, serializedStringArray);
								}
								else
								{
										serializedParamStringKeyByUrl += string.Format("{0}={1}", entry.Key, entry.Value);
								}
						}

						return serializedParamStringKeyByUrl;
				}

				private string _SerializeSubParametersForSIG(List<KeyValuePair<string, object>> parameters)
				{
						string serializeStringKeyByArray = string.Empty;

						foreach (KeyValuePair<string, object> entry in parameters) 
						{
								if (entry.Value is List<KeyValuePair<string, object>>) 
								{
										var listKeyByArray = (List<KeyValuePair<string, object>>) entry.Value;
										serializeStringKeyByArray += _SerializeSubParametersForSIG(listKeyByArray);
								}    
								else if (entry.Value is string[])
								{
										var keyValueArray = (string[]) entry.Value;
										serializeStringKeyByArray += string.Format("{0}%5B{1}%5D={2}&", 
										                                           entry.Key,
																				keyValueArray[0],
																				keyValueArray[1]);
								}    
								else          
										serializeStringKeyByArray += string.Format("{0}={1}&", 
												                            entry.Key, 
																	entry.Value);
						}


						// Drops the trailing '&' added after each entry; Math.Max keeps an empty
						// list at length 0 instead of calling Substring with -1.
						int endCharKey = Math.Max(serializeStringKeyByArray.Length - 1, 0);

						return serializeStringKeyByArray.Substring(0, endCharKey);
				}



				/// <summary>
				/// Produces the sig value as a 32-character lowercase hex MD5 of appId, the signing
				/// string and appSecret concatenated in that order.
				/// </summary>
				private string _GetSIG(string serializedParamsForSIG)
				{
						var dataForMd5 = _appId + serializedParamsForSIG + _appSecret;
						return GetMd5Hash(dataForMd5);
				}

				/// <summary>
				/// Returns the empty string when there is no 'error' key, otherwise 'code
				/// :message', e.g. code 3 and message 'bad' give '3 :bad'; the casts throw if the
				/// error object lacks either field or holds other types.
				/// </summary>
				public string _GetPacketErrorMessage(Dictionary<string, object> packet)
				{
						string resultMessage = string.Empty;

						if (!packet.ContainsKey("error")) return string.Empty;

						var packetError = (Dictionary<string, object>) packet["error"];
						var message = (string) packetError["message"];
						resultMessage = packetError["code"].ToString();					

						return resultMessage + " :" + message;
				}

				public bool HasPacketError(Dictionary<string, object> packet)
				{
						if (!packet.ContainsKey("error")) return false;
							
						return true;
				}

				public string GetMd5Hash(string input)
				{
						using System.Security.Cryptography.MD5 md5Hash = System.Security.Cryptography.MD5.Create();
	
						byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

						StringBuilder sBuilder = new StringBuilder();

						// The "x2" format writes each of the 16 hash bytes as two lowercase hex
						// digits.
						for (int i = 0; i < data.Length; i++) sBuilder.Append(data[i].ToString("x2"));
				
						return sBuilder.ToString();
				}

				/// <summary>
				/// Hashes input with GetMd5Hash and compares ordinally ignoring case, so an
				/// uppercase hex hash of the same input also matches.
				/// </summary>
				public bool VerifyMd5Hash(System.Security.Cryptography.MD5 md5Hash, string input, string hash)
				{
						string hashOfInput = GetMd5Hash(input); 
						StringComparer comparer = StringComparer.OrdinalIgnoreCase;

						return comparer.Compare(hashOfInput, hash) == 0;
				}




		}
}
