namespace CyroRen
{
    /// <summary>
    /// Handler of HttpConnection.MessageReceived.
    /// </summary>
    public delegate void HttpConnectionEventHandler(object sender, HttpConnectionEventArgs e);
}
