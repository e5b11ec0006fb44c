namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// A pending operation as the gateway sends it, and as it is sent back. payLoad is kept as it
    /// came, so it goes back unchanged.
    /// </summary>
    public class Operation
    {
        public int id { get; set; }
        public string code { get; set; }
        public object payLoad { get; set; }
        public string status { get; set; }
        public string operationResponse { get; set; }
    }
}
