/*
 * Lists eight states, numbered from 0 in declaration order, from IN_PROGRESS to CONFIRMED.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service.Model    
{
    public enum Status
    {
        IN_PROGRESS,
        PENDING,
        COMPLETED,
        ERROR,
        REPEATED,
        NOTNOW,
        REQUIRED_CONFIRMATION,
        CONFIRMED
    }
}
