using System.Net.NetworkInformation;

namespace Brametra.DataAccess.EWS
{
    /// <summary>
    /// Bytes received over the network since this counter was created, read from the statistics
    /// of the machine's network interfaces (so it counts all traffic of the machine, not only
    /// this process).
    /// </summary>
    internal class NetworkingPerformanceCounter
    {
        private long startBytesReceived_;

        internal NetworkingPerformanceCounter()
        {
            startBytesReceived_ = GetInterfacesBytesReceived();
        }

        internal long GetBytesReceived()
        {
            return GetInterfacesBytesReceived() - startBytesReceived_;
        }

        private static long GetInterfacesBytesReceived()
        {
            long bytesReceived = 0;
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                bytesReceived += networkInterface.GetIPv4Statistics().BytesReceived;
            }
            return bytesReceived;
        }
    }
}
