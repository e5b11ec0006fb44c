namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// TitleName is the process name an event carries, and DisplayName the name reported for it.
    /// </summary>
    public class ManagedApp
    {
        public string TitleName { get; set; }
        public string DisplayName { get; set; }
    }
}
