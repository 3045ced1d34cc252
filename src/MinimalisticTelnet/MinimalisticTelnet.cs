/*
 * Names the Telnet command bytes and the suppress-go-ahead option number.
 */
using System.Net.Sockets;


namespace MinimalisticTelnet
{
    enum Verbs
    {
        WILL = 251,
        WONT = 252,
        DO = 253,
        DONT = 254,
        IAC = 255
    }

    enum Options
    {
        SGA = 3
    }

}
