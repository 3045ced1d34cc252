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
            byte[] buf = Encoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
            tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }

        public string Read()
        {
            if (!tcpSocket.Connected)
                return null;
            StringBuilder sb = new StringBuilder();
            // Polls until no bytes are waiting and the last byte read was the prompt '>', so a
            // device that never sends '>' keeps this loop running.
            do
            {
                endOfBuffer = ParseTelnet(sb);
                Thread.Sleep(TimeOutMs);
            } while (tcpSocket.Available > 0 || endOfBuffer != '>');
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
                                // Appends the number 255 as text, not a character.
                                sb.Append(verb);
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
