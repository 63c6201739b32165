namespace POCPCLauncher
{
    public class POCpcVersion
    {
        public string ClientUrl { get; set; }

        public string ClientExeFileName { get; set; }

        public string ClientChecksum { get; set; }
    }
}
