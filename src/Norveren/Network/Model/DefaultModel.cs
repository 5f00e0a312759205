/*
 * A TCP client that exchanges text messages ending in "^" and reports them as events. Connect
 * resolves the host and connects asynchronously. OnConnect then starts the receive loop, in which
 * OnReceive decodes each chunk, holds back any incomplete message and starts the next receive.
 * Events raised on socket threads are queued and dispatched as "OnConnect" and "OnReceive" by a
 * private MonoBehaviour's Update on the main thread. CloseConnection shuts the socket and destroys
 * that object, after which queued events are no longer dispatched.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Norveren.Event;
using UnityEngine;

namespace Norveren.Network.Model
{
    public class DefaultModel : EventDispatcher
    {
        private const string SEPARATOR = "^";

        private string _host;
        private int _port;

        private Socket _socket;

        /// <summary>
        /// bytesToSend is replaced on each SendMessage. bytesToReceive is the fixed 512-byte buffer
        /// that every receive fills.
        /// </summary>
        private byte[] bytesToSend = new byte[512];
        private byte[] bytesToReceive = new byte[512];

        // A message longer than the buffer comes in pieces; the decoder keeps a character split
        // between two of them.
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();
        private string _receivedText = string.Empty;

        // Socket callbacks run on worker threads; their events wait here for the main thread.
        private readonly Queue<KeyValuePair<string, GameEvent>> _pendingEvents = new Queue<KeyValuePair<string, GameEvent>>();
        private GameObject _dispatchObject;

        public DefaultModel()
        {
            // The socket is created once here and cannot be reused after CloseConnection, so a new
            // connection needs a new DefaultModel.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // The GameObject survives scene loads, so queued events keep being delivered.
            _dispatchObject = new GameObject("DefaultModel");
            GameObject.DontDestroyOnLoad(_dispatchObject);
            _dispatchObject.AddComponent<MainThreadDispatcher>().model = this;
        }

        public void Connect(string host, int port)
        {
            Debug.Log("DefaultModel::Connect");

            _host = host;
            _port = port;

            // The socket is IPv4, so the host's first IPv4 address.
            IPAddress hostIpAddress = Array.Find(Dns.GetHostAddresses(_host), address => address.AddressFamily == AddressFamily.InterNetwork);
            // If the host has no IPv4 address, Array.Find gives null and the IPEndPoint
            // constructor throws.
            IPEndPoint endPoint = new IPEndPoint(hostIpAddress, _port);

            _socket.BeginConnect(endPoint, new AsyncCallback(this.OnConnect), null);
        }

        public virtual void OnConnect(IAsyncResult data)
        {
            Debug.Log("DefaultModel::OnConnect");

            try
            {
                _socket.EndConnect(data);
            }
            catch (SocketException exception)
            {
                // A failed connection is only logged; no event is raised, so listeners hear
                // nothing.
                Debug.Log("DefaultModel: OnConnect Error [" + exception.Message + "]");
                return;
            }

            _StartReceiving();

            GameEvent e = new GameEvent(this);
            _DispatchOnMainThread("OnConnect", e);
        }

        public virtual void OnReceive(IAsyncResult ar)
        {
            // A receive that CloseConnection ends reads nothing, or throws once the socket is closed.
            int count;
            try
            {
                count = _socket.EndReceive(ar);
                if (count == 0)
                {
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }

            // The decoder may hold back the bytes of a split character, so fewer chars than bytes
            // read can come out.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(count)];
            string receiveResult = _receivedText + new string(chars, 0, _decoder.GetChars(bytesToReceive, 0, count, chars, 0));

            if (!receiveResult.Contains(SEPARATOR))
            {
                _receivedText = receiveResult;
                _StartReceiving();
                return;
            }

            // Text after the last separator is the start of the next message.
            int end = receiveResult.LastIndexOf(SEPARATOR, StringComparison.Ordinal) + SEPARATOR.Length;
            // For text "ab^cd^ef" the event gets "ab^cd^", separators included and possibly
            // several messages at once, and "ef" waits for the next chunk.
            _receivedText = receiveResult.Substring(end);
            receiveResult = receiveResult.Substring(0, end);

            Debug.Log("DefaultModel::OnReceive [" + receiveResult + "]");

            // The received text becomes the event's Target, so listeners read it from there.
            GameEvent evt = new GameEvent(receiveResult);
            _DispatchOnMainThread("OnReceive", evt);

            _StartReceiving();
        }

        private bool _IsConnectionActive()
        {
            return _socket.Connected;
        }

        private void _StartReceiving()
        {
            if (!_IsConnectionActive())
            {
                Debug.Log("DefaultModel: _StartReceiving Error");
                return;
            }

            Debug.Log("DefaultModel::_StartReceiving");

            // CloseConnection, on the main thread, may close the socket after the check above.
            try
            {
                _socket.BeginReceive(bytesToReceive, 0, bytesToReceive.Length, SocketFlags.None, this.OnReceive, null);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void SendMessage(string message)
        {
            if (!_IsConnectionActive())
            {
                Debug.Log("DefaultModel [SEND ERROR CONNECT]");
                return;
            }

            // The separator is appended here, so callers pass the message without it.
            bytesToSend = Encoding.UTF8.GetBytes(message + SEPARATOR);
            _socket.BeginSend(bytesToSend, 0, bytesToSend.Length, SocketFlags.None, this._OnSend, null);

            Debug.Log("DefaultModel::SendMessage [" + message + "]");
        }

        private void _OnSend(IAsyncResult ar)
        {
            _socket.EndSend(ar);
        }

        public void CloseConnection()
        {
            Debug.Log("CLOSE CONNECTION");
            if (_IsConnectionActive())
            {
                _socket.Shutdown(SocketShutdown.Both);
            }
            _socket.Close();
            GameObject.Destroy(_dispatchObject);
        }

        private void _DispatchOnMainThread(string type, GameEvent evt)
        {
            // The lock is shared with MainThreadDispatcher.Update, which empties the queue from
            // the main thread.
            lock (_pendingEvents)
            {
                _pendingEvents.Enqueue(new KeyValuePair<string, GameEvent>(type, evt));
            }
        }

        private class MainThreadDispatcher : MonoBehaviour
        {
            public DefaultModel model;

            private void Update()
            {
                // Drains every queued event each frame. The lock is released before Dispatch, so
                // socket threads can keep queuing while listeners run.
                while (true)
                {
                    KeyValuePair<string, GameEvent> next;
                    lock (model._pendingEvents)
                    {
                        if (model._pendingEvents.Count == 0)
                        {
                            return;
                        }
                        next = model._pendingEvents.Dequeue();
                    }
                    model.Dispatch(next.Key, next.Value);
                }
            }
        }
    }
}
