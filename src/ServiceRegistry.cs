namespace Torritix.SupportAssist.Client.ServiceRegistry
{
    /// <summary>
    /// The array is empty, so any match against it fails and loops over it never run.
    /// </summary>
    public static class PluginsInformation
    {
        /// <summary>
        /// Holds the thumbprints of the certificates that sign the product's plugins; none ship here
        /// </summary>
        public static readonly string[] CertificateHash = [];
    }
}
