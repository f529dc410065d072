namespace PersonalMailer
{
    /// <summary>
    /// A project file (.pmxml). DatenbankTyp: 1 Excel, 2 CSV (Tabelle then holds the separator), 3 Access.
    /// EmailText is the path of the mail document.
    /// </summary>
    public class Projekt
    {
        public string Betreff = "";
        public string Datenbank = "";
        public int DatenbankTyp = 0;
        public string Tabelle = "";
        public int TabelleIndex = 0;
        public string EmailFeld = "";
        public string EmailHTML = "";
        public string EmailText = "";
    }
}
