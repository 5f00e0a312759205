using System;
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

        private byte[] bytesToSend = new byte[512];
        private byte[] bytesToReceive = new byte[512];


        public DefaultModel()
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        }

        public void Connect(string host, int port)
        {
            Debug.Log("DefaultModel::Connect");

            _host = host;
            _port = port;

            IPAddress hostIpAddress = Dns.GetHostAddresses(_host)[0];
            IPEndPoint endPoint = new IPEndPoint(hostIpAddress, _port);

            _socket.BeginConnect(endPoint, new AsyncCallback(this.OnConnect), null);
        }

        public virtual void OnConnect(IAsyncResult data)
        {
            Debug.Log("DefaultModel::OnConnect");

            _StartReceiving();

            GameEvent e = new GameEvent(this);
            Dispatch("OnConnect", e);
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

            string receiveResult = Encoding.UTF8.GetString(bytesToReceive, 0, count);

            if (!receiveResult.Contains(SEPARATOR))
            {
                return;
            }

            Debug.Log("DefaultModel::OnReceive [" + receiveResult + "]");

            GameEvent evt = new GameEvent(receiveResult);
            Dispatch("OnReceive", evt);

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

            _socket.BeginReceive(bytesToReceive, 0, bytesToReceive.Length, SocketFlags.None, this.OnReceive, null);
        }

        public void SendMessage(string message)
        {
            if (!_IsConnectionActive())
            {
                Debug.Log("DefaultModel [SEND ERROR CONNECT]");
                return;
            }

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
            _socket.Shutdown(SocketShutdown.Both);
            _socket.Close();
        }
    }
}
