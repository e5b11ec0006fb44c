/*
 * Names four flow choices for a sequence: REPEAT, NO_REPEAT, PAUSE_SEQUENCE and STOP_SEQUENCE.
 */
namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    public enum Control
    {
        REPEAT,
        NO_REPEAT,
        PAUSE_SEQUENCE,
        STOP_SEQUENCE
    }
}
