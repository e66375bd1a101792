using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Nec_Boss
{
    // TCP server of both services: NEC 78K0 on necPort, modem on modemPort
    public static class AsynchronousSocketListener
    {
        public static int necPort = 7878;
        public static int modemPort = 2323;
        static Socket necListener = null;
        static Socket modemListener = null;
        // open connections of each remote IP, over both ports
        static Dictionary<string, int> clients = new Dictionary<string, int>();

        public static void StartListening()
        {
            Program.status = "Started";
            try
            {
                necListener = Listen(necPort);
                modemListener = Listen(modemPort);
            }
            catch (SocketException e)
            {
                Program.AddLog(e.Message);
                StopListening();
                return;
            }
            Program.listening = true;
            Program.status = "Listening";
        }

        public static void StopListening()
        {
            if (necListener != null) necListener.Close();
            if (modemListener != null) modemListener.Close();
            necListener = null;
            modemListener = null;
            Program.listening = false;
            Program.status = "Stopped";
        }

        static Socket Listen(int port)
        {
            Socket listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(new IPEndPoint(IPAddress.Any, port));
            listener.Listen(100);
            listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
            return listener;
        }

        public static void AcceptCallback(IAsyncResult ar)
        {
            Socket listener = (Socket)ar.AsyncState;
            Socket handler;
            try
            {
                handler = listener.EndAccept(ar);
                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
            }
            catch (ObjectDisposedException)
            {
                return; //stopped
            }
            catch (SocketException)
            {
                listener.BeginAccept(new AsyncCallback(AcceptCallback), listener); //reset before the accept completed
                return;
            }

            StateObject state = new StateObject();
            state.workSocket = handler;
            try
            {
                state.myIP = ((IPEndPoint)handler.RemoteEndPoint).Address.ToString();
            }
            catch (SocketException)
            {
                handler.Close(); //reset at once
                return;
            }
            lock (clients)
            {
                int count;
                clients.TryGetValue(state.myIP, out count);
                if (count >= Program.clientsPerIP)
                {
                    Program.AddLog(state.myIP + " refused: " + count + " connection(s) open");
                    handler.Close();
                    return;
                }
                clients[state.myIP] = count + 1;
            }
            int port = ((IPEndPoint)handler.LocalEndPoint).Port;
            Program.AddLog(state.myIP + " connected to port " + port);
            try
            {
                if (port == modemPort) Send(handler, "Enter password: ");
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
            }
            catch (SocketException)
            {
                Close(state);
            }
        }

        public static void ReadCallback(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;
            try
            {
                int bytesRead = handler.EndReceive(ar);
                if (bytesRead > 0)
                {
                    bool next;
                    if (((IPEndPoint)handler.LocalEndPoint).Port == modemPort)
                        next = ModemLogic.Process(state, bytesRead);
                    else
                        next = Logic.Process(state, bytesRead);
                    if (next)
                    {
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Program.AddLog(state.myIP + ": " + e.Message);
            }
            Close(state);
        }

        static void Close(StateObject state)
        {
            lock (clients)
            {
                clients[state.myIP]--;
            }
            Program.AddLog(state.myIP + " disconnected");
            state.workSocket.Close();
        }

        public static void Send(Socket handler, String data)
        {
            Send(handler, Encoding.ASCII.GetBytes(data));
        }

        // sent before Process returns, so that a connection closes after its answer
        public static void Send(Socket handler, byte[] byteData)
        {
            handler.Send(byteData);
        }
    }
}
