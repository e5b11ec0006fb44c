using System.Collections.Generic;

namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// The body of every pending-operations request.
    /// </summary>
    public class AgentResponse
    {
        public string requestType { get; set; }
        public string windowsEventPayload { get; set; }
        public List<Operation> operationPayload { get; set; }
    }
}
