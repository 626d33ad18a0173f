/*
 * Tests the downloadplatido and ftpupload commands against servers started for each test. One is a
 * stub HTTP server for Platido files, the other a pyftpdlib FTP server on a temporary folder. Each
 * test runs makesettings first, then checks that the file arrives byte-for-byte. A missing code or
 * a wrong password must make the command exit with 254.
 */
using System.IO;
using Xunit;

namespace PrivOffUpload.Tests
{
    public class PlatidoFtpTests : ExeTest
    {
        [Fact]
        public void DownloadPlatidoReceivesTheCodesFile()
        {
            var data = Path.Combine(Dir, "platido");
            var port = StartServer($"--data \"{data}\"");
            File.WriteAllText(Path.Combine(data, "s007.xml"), "<Payments><Sum>12.50</Sum></Payments>");
            // The "{0}" in the URL template takes the code given to downloadplatido, so code s007
            // fetches s007.xml.
            Assert.Equal(0, Exe("makesettings", "http://h/u", "http://h/d", "http://h/s", "pwd",
                "platido", $"http://127.0.0.1:{port}/platido/{{0}}.xml").Code);
            Assert.Equal(0, Exe("downloadplatido", "s007", "p.xml").Code);
            Assert.Equal("<Payments><Sum>12.50</Sum></Payments>", Text("p.xml"));
            // A code with no file on the server fails with 254.
            Assert.Equal(254, Exe("downloadplatido", "s404", "none.xml").Code);
        }

        [Fact]
        public void FtpUploadSendsTheFileUnderItsName()
        {
            var folder = Directory.CreateDirectory(Path.Combine(Dir, "ftp")).FullName;
            // pyftpdlib runs with write access (-w), the shared folder, and one user and password.
            var port = StartServer($"-w -d \"{folder}\" -u fuser -P fpwd", "pyftpdlib");
            var file = Path.Combine(Dir, "s001.txt");
            // These bytes must arrive unchanged, which shows the upload is binary and not
            // re-encoded.
            var bytes = new byte[] { 0xEF, 0xBB, 0xBF, 0xCB, 0xF1, (byte)';', 0x00, 0xFF, (byte)'\n' };
            File.WriteAllBytes(file, bytes);
            void MakeSettings(string pPwd) => Assert.Equal(0, Exe("makesettings", "http://h/u", "http://h/d", "http://h/s",
                "pwd", "-f", $"ftp://127.0.0.1:{port}", "1", "fuser", pPwd).Code);
            MakeSettings("fpwd");
            Assert.Equal(0, Exe("ftpupload", file).Code);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "s001.txt")));
            Assert.Contains("uploaded", Text("PrivOffUpload.result"));

            MakeSettings("wrong");
            // With the wrong password the FTP login fails and the command exits with 254.
            Assert.Equal(254, Exe("ftpupload", file).Code);
        }
    }
}
