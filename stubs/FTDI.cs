// Stand-in for the rest of the FTDI D2XX driver wrapper (FTD2XX_NET.FTDI): not the real driver.
// It reports one simulated 5030 (Simulated5030.cs) for each serial number listed, separated by
// commas, in the environment variable V5030_SIM_UNITS, and none when that is unset. A unit keeps
// its settings for the life of the process, as a real one does across closing and reopening.
using System;
using System.Collections.Generic;
using System.Text;

namespace FTD2XX_NET
{
    public partial class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_OTHER_ERROR = 18
        }

        public class FT_DEVICE_INFO_NODE
        {
            public UInt32 Flags;
            public UInt32 Type;
            public UInt32 ID;
            public UInt32 LocId;
            public string SerialNumber;
            public string Description;
        }

        static Dictionary<string, Simulated5030> units = new Dictionary<string, Simulated5030>();
        Simulated5030 unit = null;
        StringBuilder received = new StringBuilder();

        static string[] Attached()
        {
            string list = Environment.GetEnvironmentVariable("V5030_SIM_UNITS") ?? "";
            return list.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        FT_STATUS OpenStatus()
        {
            return unit != null ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
        {
            devcount = (UInt32)Attached().Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            string[] serials = Attached();
            if (devicelist.Length < serials.Length)
                return FT_STATUS.FT_OTHER_ERROR;
            for (int i = 0; i < serials.Length; i++)
                devicelist[i] = new FT_DEVICE_INFO_NODE { Flags = 2, Type = 5, ID = 0x04036001, LocId = (UInt32)(i + 1),
                    SerialNumber = serials[i], Description = "5030 Synthesizer (simulated)" };
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (Array.IndexOf(Attached(), serialnumber) < 0)
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            lock (units)
            {
                if (!units.TryGetValue(serialnumber, out unit))
                    units[serialnumber] = unit = new Simulated5030(serialnumber);
            }
            received.Length = 0;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Both timeouts are ignored in this stub, unlike the D2XX wrapper, which sets them on the
        /// device; only whether a unit is open decides the status.
        /// </summary>
        public FT_STATUS SetTimeouts(UInt32 ReadTimeout, UInt32 WriteTimeout)
        {
            return OpenStatus();
        }

        public virtual FT_STATUS SetBaudRate(UInt32 BaudRate)
        {
            return OpenStatus();
        }

        public FT_STATUS GetRxBytesAvailable(ref UInt32 RxQueue)
        {
            RxQueue = (UInt32)received.Length;
            return OpenStatus();
        }

        /// <summary>
        /// The stub returns at once with only the bytes already queued, while the D2XX Read waits
        /// for the requested count until the read timeout.
        /// </summary>
        public FT_STATUS Read(out string dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead)
        {
            int n = (int)Math.Min(numBytesToRead, (UInt32)received.Length);
            dataBuffer = received.ToString(0, n);
            received.Remove(0, n);
            numBytesRead = (UInt32)n;
            return OpenStatus();
        }

        public FT_STATUS Write(string dataBuffer, Int32 numBytesToWrite, ref UInt32 numBytesWritten)
        {
            if (unit == null)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            string data = dataBuffer.Substring(0, numBytesToWrite);
            received.Append(unit.Receive(data));
            numBytesWritten = (UInt32)data.Length;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            unit = null;
            received.Length = 0;
            return FT_STATUS.FT_OK;
        }

        public bool IsOpen
        {
            get { return unit != null; }
        }
    }
}
