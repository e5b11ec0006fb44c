namespace Io.Prilavo.Windows.Agent.Background.Service
{
    /// <summary>
    /// The class has no members, so an instance carries no state.
    /// </summary>
    class AccessConfigurationToken
    {
    }
}
