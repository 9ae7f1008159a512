namespace OpalisSCCMExtension
{
    /// <summary>
    /// Connection settings of the SCCM server
    /// </summary>
    public class ConnectionCredentials
    {
        public string SCCMSERVER { get; set; }
        /// <summary>
        /// The example and tests set only SCCMSERVER, leaving these null.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
