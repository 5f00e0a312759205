// Stand-in for the Google Analytics v4 plug-in: each Log* queues a hit (a line of text);
// DispatchHits prints the queued hits, adds them to SentHits and clears the queue.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    public enum DebugMode { ERROR, WARNING, INFO, VERBOSE }

    public static GoogleAnalyticsV4 instance;
    /// <summary>Every hit dispatched in this run, oldest first.</summary>
    public static readonly List<string> SentHits = new List<string>();

    public string androidTrackingCode, IOSTrackingCode, otherTrackingCode;
    public string productName, bundleIdentifier, bundleVersion;
    public DebugMode logLevel = DebugMode.WARNING;
    List<string> _queue;

    void Awake() { instance = this; }
    public static GoogleAnalyticsV4 getInstance() { return instance; }

    void Queue(string hit) { (_queue ?? (_queue = new List<string>())).Add(hit); }

    public void StartSession() { Queue("session start"); }
    public void LogScreen(string title) { Queue("screen " + title); }
    public void LogEvent(string category, string action, string label, long value)
    { Queue("event category=" + category + " action=" + action + " label=" + label + " value=" + value); }
    public void LogSocial(string network, string action, string target)
    { Queue("social network=" + network + " action=" + action + " target=" + target); }
    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Queue("transaction id=" + transID + " affiliation=" + affiliation + " revenue=" + revenue + " tax=" + tax
            + " shipping=" + shipping + " currency=" + currencyCode);
    }
    public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
    {
        Queue("item id=" + transID + " name=" + name + " sku=" + sku + " category=" + category + " price=" + price
            + " quantity=" + quantity + " currency=" + currencyCode);
    }
    public void LogTiming(string category, long interval, string name, string label)
    { Queue("timing category=" + category + " interval=" + interval + " name=" + name + " label=" + label); }

    /// <summary>
    /// Queued hits leave only when this is called, while the real plug-in also dispatches on its
    /// own after each dispatch period.
    /// </summary>
    public void DispatchHits()
    {
        if (_queue == null) return;
        foreach (string hit in _queue)
        {
            Debug.Log("GoogleAnalyticsV4 hit: " + hit);
            SentHits.Add(hit);
        }
        _queue.Clear();
    }

    public void Dispose() { Debug.Log("GoogleAnalyticsV4: session disposed"); }
}
