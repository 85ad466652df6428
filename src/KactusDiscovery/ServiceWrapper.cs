using System.ServiceModel;

namespace KNmPiegtBD.KactusDiscovery
{
    /// <summary>
    /// Builds the WCF client channel of contract T for the service named serviceName at the
    /// application server's base address (for example net.tcp://localhost:8089/).
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string baseAddress, string serviceName)
        {
            // The contract requires a session, which NetTcpBinding gives.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            Channel = new ChannelFactory<T>(binding, new EndpointAddress(baseAddress + serviceName)).CreateChannel();
        }
    }
}
