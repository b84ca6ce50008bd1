using Windows.Devices.Enumeration;

namespace BlueToothService
{
    /// <summary>
    /// 配对结果：Status 为配对状态（20 为参数错误），Message 为说明
    /// </summary>
    public class PairResult
    {
        public int Status { get; set; }

        public string Message { get; set; }
    }

    public partial class PairService
    {
        /// <summary>
        /// 设备要求的配对方式不需要输入时（确认、显示 PIN、核对 PIN）直接接受；
        /// 需要输入 PIN 或密码的请求不作答，配对因此失败
        /// </summary>
        private void Custom_OnPairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Only these three kinds get an Accept call; there is no default branch, so every
            // other kind returns without an answer.
            switch (args.PairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                case DevicePairingKinds.DisplayPin:
                case DevicePairingKinds.ConfirmPinMatch:
                    // None of these kinds asks the local side to supply a PIN, so Accept is called
                    // without one.
                    args.Accept();
                    break;
            }
        }
    }
}
