// Stand-in for the maker's USB driver DLL, which drives a real amplifier. It simulates one device
// from the text file that the environment variable FUTEK_DEVICE names: line 1 the serial number,
// lines 2 to 6 offset value, fullscale value, fullscale load, decimal point and unit code, then raw
// counts, returned one after another and the last one again once they run out.
using System;
using System.IO;

namespace Futek_USB_DLL
{
    public class USB_DLL
    {
        private string[] lines;
        private int nextCount = 6;

        public string DeviceStatus { get; private set; } = "not connected";
        public string DeviceHandle { get; private set; } = "0";

        public void Open_Device_Connection(int serialNumber)
        {
            string path = Environment.GetEnvironmentVariable("FUTEK_DEVICE");
            if (path == null || !File.Exists(path))
            {
                DeviceStatus = "no device file";
                return;
            }
            string[] device = File.ReadAllLines(path);
            if (!device[0].Trim().Equals(serialNumber.ToString()))
            {
                DeviceStatus = "no device with s/n " + serialNumber;
                return;
            }
            lines = device;
            DeviceStatus = "connected";
            DeviceHandle = "1";
        }

        private bool isOpen(string handle)
        {
            return lines != null && handle.Equals(DeviceHandle);
        }

        private string reply(string handle, int line)
        {
            return isOpen(handle) ? lines[line].Trim() : "Error";
        }

        public string Reset_Board(string handle)
        {
            return isOpen(handle) ? "0" : "Error";
        }

        public string Get_Offset_Value(string handle) { return reply(handle, 1); }
        public string Get_Fullscale_Value(string handle) { return reply(handle, 2); }
        public string Get_Fullscale_Load(string handle) { return reply(handle, 3); }
        public string Get_Decimal_Point(string handle) { return reply(handle, 4); }
        public string Get_Unit_Code(string handle) { return reply(handle, 5); }

        public string Normal_Data_Request(string handle)
        {
            string count = reply(handle, nextCount);
            if (isOpen(handle) && nextCount < lines.Length - 1)
            {
                nextCount++;
            }
            return count;
        }
    }
}
