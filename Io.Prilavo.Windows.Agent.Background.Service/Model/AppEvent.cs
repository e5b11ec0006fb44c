namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// An app open or close event. eventDateTime holds Unix time in milliseconds as text.
    /// </summary>
    public class AppEvent
    {
        public int eventID { get; set; }
        public string eventType { get; set; }
        public string relatedApp { get; set; }
        public string eventDateTime { get; set; }
    }
}
