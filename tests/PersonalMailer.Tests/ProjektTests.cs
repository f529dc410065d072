/*
 * Checks that a Projekt survives a round trip through XmlSerializer: it is written to a string and
 * read back, then every property is compared one by one. The values include text that XML has to
 * escape, such as & and <, and paths with backslashes, so the test also shows that the escaping is
 * undone on reading.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace PersonalMailer.Tests
{
    public class ProjektTests
    {
        /// <summary>A .pmxml as SaveProject_Click writes it comes back whole as LoadProject_Click reads it.</summary>
        [Fact]
        public void ProjectSavedComesBackWhole()
        {
            Projekt saved = new Projekt
            {
                Betreff = "Angebot für [Vorname] [Name]",
                Datenbank = @"C:\Daten\Kunden.csv",
                DatenbankTyp = 2,
                Tabelle = ";",
                TabelleIndex = 0,
                EmailFeld = "[E-Mail]",
                EmailHTML = "<p>Hallo [Vorname] &amp; Co</p>",
                EmailText = @"C:\Daten\Mail.htm"
            };
            // The XML is kept in memory, so the test needs no file and leaves nothing on disk.
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(Projekt)).Serialize(writer, saved);

            Projekt d = (Projekt)new XmlSerializer(typeof(Projekt)).Deserialize(new StringReader(writer.ToString()));

            // Each property has its own assertion, so a failure names the exact property that did
            // not survive.
            Assert.Equal(saved.Betreff, d.Betreff);
            Assert.Equal(saved.Datenbank, d.Datenbank);
            Assert.Equal(saved.DatenbankTyp, d.DatenbankTyp);
            Assert.Equal(saved.Tabelle, d.Tabelle);
            Assert.Equal(saved.TabelleIndex, d.TabelleIndex);
            Assert.Equal(saved.EmailFeld, d.EmailFeld);
            Assert.Equal(saved.EmailHTML, d.EmailHTML);
            Assert.Equal(saved.EmailText, d.EmailText);
        }
    }
}
