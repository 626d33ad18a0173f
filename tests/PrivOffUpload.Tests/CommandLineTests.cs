/*
 * Checks command-line handling by running the built program. Unknown or short arguments exit with
 * 255 (-1) and print the usage. makesettings writes PrivOffUpload.xml and keeps earlier settings
 * files as backups. The main window shows the same usage text.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace PrivOffUpload.Tests
{
    public class CommandLineTests : ExeTest
    {
        [Fact]
        public void BadArgumentsPrintTheUsageAndExitMinusOne()
        {
            var run = Exe("unknown");
            Assert.Equal(255, run.Code);
            Assert.Contains("Команда: makesettings", run.Output);
            // Three URLs without the admin password are too few arguments for makesettings.
            Assert.Equal(255, Exe("makesettings", "http://h/u", "http://h/d", "http://h/s").Code);
        }

        private Settings Saved(string pName)
        {
            using (var stream = File.OpenRead(Path.Combine(Dir, pName)))
                return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(stream);
        }

        [Fact]
        public void MakeSettingsWritesTheSettingsAndKeepsTheEarlierOnes()
        {
            // Three runs in a row show the rotation: the newest settings go to the .xml, the
            // previous ones to .bak, and the oldest to .0.bak.
            foreach (var pwd in new[] { "first", "second", "third" })
                Assert.Equal(0, Exe("makesettings", "http://h/upload", "http://h/download", "http://h/setmode", pwd).Code);
            var settings = Saved("PrivOffUpload.xml");
            Assert.Equal("http://h/upload", settings.UploadUrl);
            Assert.Equal("http://h/download", settings.DownloadUrl);
            Assert.Equal("http://h/setmode", settings.SetModeUrl);
            // The admin password is stored encrypted, never as the plain text given on the command
            // line.
            Assert.DoesNotContain("third", settings.AdminPwd);
            Assert.Equal("third", pSingleton<pST_Crypto>.Instance.Decrypt(settings.AdminPwd));
            Assert.Equal("second", pSingleton<pST_Crypto>.Instance.Decrypt(Saved("PrivOffUpload.bak").AdminPwd));
            Assert.Equal("first", pSingleton<pST_Crypto>.Instance.Decrypt(Saved("PrivOffUpload.0.bak").AdminPwd));
        }

        [Fact]
        public void TheWindowShowsTheUsage()
        {
            using (var form = new FrmMain())
            {
                // Usage is compared with CRLF turned to LF and both sides trimmed, because Lines
                // joined by "\n" loses the original endings.
                Assert.Equal(Program.Usage.Replace("\r\n", "\n").Trim(), string.Join("\n", form.txtUsage.Lines).Trim());
                Assert.True(form.txtUsage.ReadOnly);
            }
        }
    }
}
