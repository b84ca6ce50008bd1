namespace NetworkService.Business
{
    /// <summary>
    /// 按机型上存在的网卡选择网卡守护
    /// </summary>
    public static class NetworkAdapterGuardProvider
    {
        public static bool TryGetNetworkAdapterGuard(out Api.INetworkAdapterGuard networkAdapterGuard)
        {
            // Y3 的 USB MQTT 网卡存在时由 Y3 守护，X5 守护此时认为自己的网卡不存在
            if (Y3NetworkAdapterGuard.GetInstance().IsAdapterExists())
            {
                networkAdapterGuard = Y3NetworkAdapterGuard.GetInstance();
                return true;
            }

            if (X5NetworkAdapterGuard.GetInstance().IsAdapterExists())
            {
                networkAdapterGuard = X5NetworkAdapterGuard.GetInstance();
                return true;
            }

            // Neither adapter was found, so the out value is null and no guard runs.
            networkAdapterGuard = null;
            return false;
        }
    }
}
