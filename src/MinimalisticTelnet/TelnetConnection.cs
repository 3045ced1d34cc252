using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MinimalisticTelnet
{
    class TelnetConnection
    {
        /// <summary>
        /// Telnet protocol bytes: IAC starts a command, the four verbs negotiate options, and SGA
        /// is the suppress-go-ahead option.
        /// </summary>
        const int IAC = 255;
        const int WILL = 251;
        const int WONT = 252;
        const int DO = 253;
        const int DONT = 254;
        const int SGA = 3;

        public char endOfBuffer;
        TcpClient tcpSocket;
        /// <summary>
        /// Pause between polls while waiting for a reply.
        /// </summary>
        int TimeOutMs = 200;
        /// <summary>
        /// Polls in a row that bring no data before Read gives up on the prompt: 2 s, about as
        /// long as a USB read waits for a quiet unit.
        /// </summary>
        int QuietPollLimit = 10;

        public TelnetConnection(string Hostname, int Port)
        {
            try
            {
                // If the connection fails tcpSocket stays null and IsConnected returns false.
                tcpSocket = new TcpClient(Hostname, Port);
            }
            catch
            {
                mainProgram.reportError("Telnet connection failed");
            }
        }

        public void WriteLine(string cmd)
        {
            Write(cmd + "\r");
        }

        public void Write(string cmd)
        {
            if (!tcpSocket.Connected)
                return;
            // A data byte 255 is doubled so it isn't taken for IAC; chars go out as single bytes,
            // as ParseTelnet reads them.
            byte[] buf = Encoding.GetEncoding(28591).GetBytes(cmd.Replace("\xFF", "\xFF\xFF"));
            try
            {
                tcpSocket.GetStream().Write(buf, 0, buf.Length);
            }
            catch (System.IO.IOException)
            {
                // The device has closed the connection: nothing is sent, and Connected is false
                // from now on, as when the check above finds it closed.
            }
        }

        public string Read()
        {
            // A closed connection gives an empty reply, as a device that has stopped sending does.
            if (!tcpSocket.Connected)
                return "";
            StringBuilder sb = new StringBuilder();
            int quietPolls = 0;
            // Polls until no bytes are waiting and the last byte read was the prompt '>', or until
            // a device that has stopped sending (or closed the connection) stays quiet too long.
            do
            {
                int before = sb.Length;
                endOfBuffer = ParseTelnet(sb);
                quietPolls = sb.Length > before ? 0 : quietPolls + 1;
                Thread.Sleep(TimeOutMs);
            } while (tcpSocket.Available > 0 || (endOfBuffer != '>' && quietPolls < QuietPollLimit));
            return sb.ToString();
        }

        public void Close()
        {
            tcpSocket.Close();
        }

        public bool IsConnected
        {
            get
            {
                if (tcpSocket == null)
                    return false;
                return tcpSocket.Connected;
            }
        }

        /// <summary>
        /// Drains the bytes now waiting, answers option negotiation and appends data bytes to sb;
        /// returns the last byte read, or 0 when none was waiting.
        /// </summary>
        char ParseTelnet(StringBuilder sb)
        {
            int input = 0;
            while (tcpSocket.Available > 0)
            {
                input = tcpSocket.GetStream().ReadByte();
                switch (input)
                {
                    case -1:
                        break;
                    case IAC:
                        int verb = tcpSocket.GetStream().ReadByte();
                        if (verb == -1)
                            break;
                        switch (verb)
                        {
                            case IAC:
                                // An escaped data byte 255.
                                sb.Append((char)verb);
                                break;
                            case WILL:
                            case WONT:
                            case DO:
                            case DONT:
                                int option = tcpSocket.GetStream().ReadByte();
                                if (option == -1)
                                    break;
                                // Only suppress-go-ahead is accepted; DO is answered WILL and
                                // other verbs DO. Every other option is refused with WONT or DONT.
                                tcpSocket.GetStream().WriteByte((byte)IAC);
                                if (option == SGA)
                                    tcpSocket.GetStream().WriteByte(verb == DO ? (byte)WILL : (byte)DO);
                                else
                                    tcpSocket.GetStream().WriteByte(verb == DO ? (byte)WONT : (byte)DONT);
                                tcpSocket.GetStream().WriteByte((byte)option);
                                break;
                        }
                        break;
                    default:
                        sb.Append((char)input);
                        break;
                }
            }
            return (char)input;
        }
    }
}
