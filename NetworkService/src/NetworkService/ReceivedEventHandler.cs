namespace NetworkService
{

    /// <summary>
    /// 处理<see cref="ProcessConnect.Received"/> 事件的方法
    /// </summary>
    /// <param name="sender"><see cref="ProcessConnect"/>的对象</param>
    /// <param name="e">表示<see cref="ProcessConnect.Received"/> 事件参数.</param>
    public delegate void ReceivedEventHandler(object sender, ReceivedEventArgs e);
}
