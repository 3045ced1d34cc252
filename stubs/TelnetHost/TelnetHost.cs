// Stand-in telnet host for a networked 5030: not a real synthesizer. It serves one simulated unit
// (Simulated5030.cs) on 127.0.0.1, port 23, one connection at a time, with no telnet option
// negotiation. Port 23 needs root.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

public static class TelnetHost
{
    public static void Main()
    {
        TcpListener listener = Listen();
        Console.WriteLine("Simulated 5030 listening on 127.0.0.1 port 23; Ctrl+C ends it.");
        Serve(listener, new Simulated5030("DZ5030-NET"));
    }

    public static TcpListener Listen()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 23);
        listener.Start();
        return listener;
    }

    /// <summary>
    /// Hands each connection's bytes to the unit and sends back its answer, until the listener
    /// is stopped.
    /// </summary>
    public static void Serve(TcpListener listener, Simulated5030 unit)
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] buffer = new byte[1024];
                    int n;
                    while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        byte[] reply = Encoding.ASCII.GetBytes(unit.Receive(Encoding.ASCII.GetString(buffer, 0, n)));
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException) { }
            }
        }
    }
}
