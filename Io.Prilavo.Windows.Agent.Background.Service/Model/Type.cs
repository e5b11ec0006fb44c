/*
 * Lists six kinds, CONFIG through POLICY, numbered from 0 in declaration order.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service.Model    
{
    public enum Type
    {
        CONFIG,
        MESSAGE,
        INFO,
        COMMAND,
        PROFILE,
        POLICY
    }
}
