namespace PersonalMailer
{
    /// <summary>
    /// A picture sent inline: its file and the content ID that the HTML points to with cid:.
    /// </summary>
    public class Bilddatei
    {
        public string Dateiname = "";
        public string ContentId = "";
    }
}
