namespace PersonalMailer
{
    /// <summary>
    /// The settings of config.xml. SMTPUser, SMTPPass and the registration fields are stored there encrypted.
    /// A new one holds the values that LadeKonfiguration sets when no file can be read.
    /// </summary>
    public class Config_Data
    {
        public string SMTPServer = "";
        public int SMTPPort = 25;
        public int SSLMode = 1;
        public string SMTPUser = "";
        public string SMTPPass = "";
        public string AbsenderName = "";
        public string AbsenderAdresse = "";
        public int Delay = 0;
        public int DelayAfter = 0;
        public string RegName = "";
        public string RegNR1 = "";
        public string RegNR2 = "";
        public string RegNR3 = "";
        public string RegNR4 = "";
    }
}
