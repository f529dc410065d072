/*
 * Checks the config.xml round trip with the same password that the write side uses. Write encrypts
 * four fields in the object it is given, before serializing: SMTPUser, SMTPPass, RegName and
 * RegNR1. All other fields are stored as plain XML. The first test shows that no plain text of the
 * four encrypted fields appears in the XML, and that each field comes back by decrypting it or,
 * for the plain fields, by reading it directly. The second test shows the ways decryption can fail
 * by throwing, so a caller must be ready to catch them.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace PersonalMailer.Tests
{
    /// <summary>
    /// config.xml as MetroWindow_Closed writes it (credentials and registration encrypted, XmlSerializer) and
    /// LadeKonfiguration reads it.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Both Write and the decryption calls must use this same value, or the round trip fails,
        /// as the second test shows with another password.
        /// </summary>
        private const string Password = "PersonalMailer";

        /// <summary>
        /// Write changes the object passed in, because it replaces the four fields with their
        /// encrypted forms, so the caller must not reuse that object expecting plain text.
        /// </summary>
        private static string Write(Config_Data settings)
        {
            settings.SMTPUser = Encryption.EncryptString(settings.SMTPUser, Password);
            settings.SMTPPass = Encryption.EncryptString(settings.SMTPPass, Password);
            settings.RegName = Encryption.EncryptString(settings.RegName, Password);
            settings.RegNR1 = Encryption.EncryptString(settings.RegNR1, Password);
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(Config_Data)).Serialize(writer, settings);
            return writer.ToString();
        }

        private static Config_Data Read(string xml)
        {
            return (Config_Data)new XmlSerializer(typeof(Config_Data)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void SettingsWrittenOnCloseComeBackOnStart()
        {
            string xml = Write(new Config_Data
            {
                SMTPServer = "smtp.example.org",
                SMTPPort = 587,
                SSLMode = 2,
                SMTPUser = "mailer@example.org",
                SMTPPass = "Geheim: äöü ß",
                AbsenderName = "Müller GmbH",
                AbsenderAdresse = "info@example.org",
                Delay = 30,
                DelayAfter = 50,
                RegName = "Erika Mustermann",
                RegNR1 = "1234"
            });

            // These checks only make sense because Write encrypted the fields first; a plain
            // serialize would put these strings into the XML as they are.
            Assert.DoesNotContain("Geheim", xml);
            Assert.DoesNotContain("mailer@example.org", xml);
            Assert.DoesNotContain("Erika", xml);

            Config_Data d = Read(xml);
            // The four encrypted fields come back still encrypted after Read, and only
            // DecryptString with the same password gives the original text. This includes
            // non-ASCII text such as äöü ß.
            Assert.Equal("mailer@example.org", Encryption.DecryptString(d.SMTPUser, Password));
            Assert.Equal("Geheim: äöü ß", Encryption.DecryptString(d.SMTPPass, Password));
            Assert.Equal("Erika Mustermann", Encryption.DecryptString(d.RegName, Password));
            Assert.Equal("1234", Encryption.DecryptString(d.RegNR1, Password));
            // The plain fields are compared as they are, since Write does not encrypt them.
            Assert.Equal("smtp.example.org", d.SMTPServer);
            Assert.Equal(587, d.SMTPPort);
            Assert.Equal(2, d.SSLMode);
            Assert.Equal("Müller GmbH", d.AbsenderName);
            Assert.Equal("info@example.org", d.AbsenderAdresse);
            Assert.Equal(30, d.Delay);
            Assert.Equal(50, d.DelayAfter);
        }

        [Fact]
        public void FieldThatCannotBeDecryptedThrowsForLadeKonfigurationToCatch()
        {
            // This is a real encrypted value taken from a written and re-read config, so each case
            // below changes only one thing.
            string encrypted = Read(Write(new Config_Data { SMTPPass = "Geheim" })).SMTPPass;
            // FromBase64String returns a new array, so flipping a bit in damaged leaves encrypted
            // itself unchanged for the other cases.
            byte[] damaged = Convert.FromBase64String(encrypted);
            // This flips the lowest bit of the middle byte; for example, with 32 bytes, byte 16 is
            // changed.
            damaged[damaged.Length / 2] ^= 1;

            // ThrowsAny accepts any exception type, so these cases check only that a failure is
            // raised and not which kind. The four cases are a wrong password, a single corrupted
            // bit, truncated data and text that is not Base64.
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString(encrypted, "AnderesPasswort"));
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString(Convert.ToBase64String(damaged), Password));
            // Twenty Base64 characters decode to exactly 15 bytes, so this input is well-formed
            // Base64 that has been cut short, not malformed text.
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString(encrypted.Substring(0, 20), Password));
            Assert.ThrowsAny<Exception>(() => Encryption.DecryptString("kein Base64!", Password));
        }
    }
}
