namespace brireria.Core.Device.Discovery
{
    /// <summary>
    /// Checks over HTTPS that an address found by the UDP search is a reachable device.
    /// </summary>
    public interface IDeviceUdpValidator
    {
        bool TryGetCachedValidation(string ipAddress, out bool isValid);

        void InvalidateCachedValidation(string ipAddress);

        void ClearCachedValidation();

        Task<bool> ValidateDeviceAsync(string ipAddress, int port = 0);
    }
}
