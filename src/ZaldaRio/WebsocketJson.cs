namespace ZaldaRio
{
    /// <summary>
    /// The type of a broker websocket message, read before the message itself is parsed.
    /// </summary>
    public class WebsocketJson
    {
        public string type { get; set; }
    }
}
