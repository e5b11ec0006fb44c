namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    public class EnrollmentInfo
    {
        public enum Status
        {
            ACTIVE
        }

        public string DeviceId { get; set; }
        /// <summary>
        /// Holds a Status as its int, so ACTIVE is stored as 0.
        /// </summary>
        public int EnrollmentStatus { get; set; }
        public string CertThumbprint { get; set; }
        public string GatewayBaseUri { get; set; }
    }
}
