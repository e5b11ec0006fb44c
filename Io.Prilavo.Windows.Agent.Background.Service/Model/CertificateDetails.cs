namespace Io.Prilavo.Windows.Agent.Background.Service.Model
{
    /// <summary>
    /// The enrollment request body: csr is the DER-encoded PKCS#10 request in base64.
    /// </summary>
    public class CertificateDetails
    {
        public string csr { get; set; }
    }
}
