/*
 * Wraps a GoogleAnalyticsV4 tracker in a lazily created singleton: the first GetInstance call
 * fetches the tracker and starts its session, and later calls reuse it. Event, screen, social and
 * item logging forward to the tracker and then dispatch queued hits at once, while LogTransaction
 * and LogTiming only queue the hit and leave sending to a later DispatchHits call.
 */
using UnityEngine;

namespace Norveren.Analitic 
{
		public class Analitic
		{
				private static Analitic _instance;

				private static GoogleAnalyticsV4 _googleAnalitic;

				/// <summary>
				/// Runs once, from the first GetInstance call, so the session is started only once
				/// per singleton even though the tracker is kept in a static field.
				/// </summary>
				private Analitic()
				{
						_googleAnalitic = GoogleAnalyticsV4.getInstance();
						_googleAnalitic.StartSession();
				}		

				public static Analitic GetInstance()
				{
						if(_instance == null) {
								_instance = new Analitic();
								return _instance;
						}

						return _instance;
				}

				public void DispatchHits()
				{
						_googleAnalitic.DispatchHits();
				}

				public void Dispose()
				{
						_googleAnalitic.Dispose();
				}

				

				public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
				{
					Debug.Log("Analitic::LogEvent  [" + eventCategory + "]");
						_googleAnalitic.LogEvent(eventCategory, eventAction, eventLabel, value);
						DispatchHits();
				}

				public void LogScreen(string title) {
						_googleAnalitic.LogScreen(title);
						DispatchHits();
				}

				/// <summary>
				/// Sends the same social hit as LogSocial and dispatches it at once.
				/// </summary>
				public void LogView(string socialNetwork, string socialAction, string socialTarget) 
				{
						_googleAnalitic.LogSocial(socialNetwork, socialAction, socialTarget);
						DispatchHits();
				}



				public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
				{
					Debug.Log("Analitic::LogTransaction  [" + affiliation + "]");
						// Skipped entirely when currencyCode is the empty string; a null code is
						// not equal to string.Empty and is passed through.
						if (currencyCode != string.Empty) _googleAnalitic.LogTransaction(transID, affiliation, revenue, tax, shipping, currencyCode);
				}

				public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
				{
					Debug.Log("Analitic::LogItem  [" + name + "]");
						_googleAnalitic.LogItem(transID, name, sku, category, price, quantity, currencyCode);
						DispatchHits();

				}



				public void LogTiming(string timingCategory, long timingInterval, string timingName,string timingLabel)
				{
						_googleAnalitic.LogTiming(timingCategory, timingInterval, timingName, timingLabel);
				}


				public void LogSocial(string socialNetwork, string socialAction, string socialTarget)
				{
						_googleAnalitic.LogSocial(socialNetwork, socialAction, socialTarget); 
						DispatchHits();
				}




		}
}
