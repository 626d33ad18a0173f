/*
 * Runs upload, uploadK, download and setmode against a stub portal server, and checks both the
 * files the stub keeps and the program's result file. Every test writes its settings first through
 * MakeSettings. That helper can point the portal URLs at an unresolvable host and add options such
 * as a proxy. Failures such as a wrong admin password or wrong proxy credentials must exit with
 * 254.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace PrivOffUpload.Tests
{
    /// <summary>upload, uploadK, download and setmode against stubs/servers.py as the web portal.</summary>
    public class PortalTests : ExeTest
    {
        /// <summary>
        /// The password holds &amp;, +, = and %, which have meaning in URL-encoded data. It only
        /// matches the stub's password if it arrives intact.
        /// </summary>
        private const string AdminPwd = "se&cr+et=1%";
        private readonly string _data;
        private readonly int _port;

        public PortalTests()
        {
            _data = Path.Combine(Dir, "portal");
            // The stub also checks proxy Basic credentials, which are used by the proxy test.
            _port = StartServer($"--data \"{_data}\" --admin-pwd \"{AdminPwd}\" --proxy-user puser --proxy-pwd ppwd");
        }

        private void MakeSettings(string pAdminPwd, string pHost = "127.0.0.1", params string[] pOptions)
        {
            var url = $"http://{pHost}:{_port}/";
            Assert.Equal(0, Exe(new[] { "makesettings", url + "upload", url + "download", url + "setmode", pAdminPwd,
                "uploadKurl", url + "uploadk" }.Concat(pOptions).ToArray()).Code);
        }

        private int[] Upload(params string[] pFiles)
        {
            Assert.Equal(0, Exe(new[] { "upload" }.Concat(pFiles).ToArray()).Code);
            // PrivOffUpload.result holds the server's numbers separated by '#'. They are parsed
            // into one int each.
            return Text("PrivOffUpload.result").Split('#').Select(int.Parse).ToArray();
        }

        [Fact]
        public void UploadSumsTheAnswersOrTellsOfTheAdminPassword()
        {
            var first = Write("s001.txt", "л/с;сумма\r\n100;12,50\r\n\r\n");
            Write("s002.txt", "200;7\n300;8\n");
            MakeSettings(AdminPwd);
            // Uploading each file alone and then both together must give element-wise sums. Zip
            // adds the two answers pair by pair.
            var sums = Upload("s001.txt").Zip(Upload("s002.txt"), (a, b) => a + b).ToArray();
            Assert.Equal(sums, Upload(first, "s002.txt"));
            // The stored file matches byte-for-byte, including CRLF and the trailing empty line.
            Assert.Equal(File.ReadAllBytes(first), File.ReadAllBytes(Path.Combine(_data, "s001.txt")));
            // LF endings are kept as well, not converted.
            Assert.Equal("200;7\n300;8\n", File.ReadAllText(Path.Combine(_data, "s002.txt")));

            MakeSettings("wrong");
            Assert.Equal(254, Exe("upload", "s001.txt").Code);
            // With a wrong password the log names the admin password as the cause.
            Assert.Contains("пароль администратора", Text("PrivOffUpload.log"));
        }

        [Fact]
        public void UploadKSendsTheReceipts()
        {
            Write("k001.txt", "receipt 1");
            Write("k002.txt", "receipt 2");
            MakeSettings(AdminPwd);
            Assert.Equal(0, Exe("uploadK", "k001.txt", "k002.txt").Code);
            Assert.Equal("0", Text("PrivOffUpload.result"));
            Assert.Equal("receipt 2", File.ReadAllText(Path.Combine(_data, "k002.txt")));
        }

        [Fact]
        public void DownloadReceivesTheCodesFile()
        {
            var bytes = new byte[] { 0xF1, 0xF2, 0xF0, 0xEE, 0xEA, 0xE0, (byte)'\n', 0xFF };
            File.WriteAllBytes(Path.Combine(Dir, "s003.txt"), bytes);
            MakeSettings(AdminPwd);
            // The file is uploaded first so the portal holds the s003 code. download must return
            // those exact bytes.
            Upload("s003.txt");
            Assert.Equal(0, Exe("download", "s003", "out.txt").Code);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Dir, "out.txt")));
            Assert.Equal(254, Exe("download", "s404", "none.txt").Code);
        }

        [Fact]
        public void SetModeRecordsTheModeOfAHeldCode()
        {
            Write("s005.txt", "data");
            MakeSettings(AdminPwd);
            Upload("s005.txt");
            // setmode works only for a code the portal already holds. The mode is stored under
            // modes/<code>.
            Assert.Equal(0, Exe("setmode", "s005", "3").Code);
            Assert.Equal("3", File.ReadAllText(Path.Combine(_data, "modes", "s005")));
            Assert.Equal(254, Exe("setmode", "s404", "3").Code);
        }

        [Fact]
        public void UploadGoesThroughTheProxyWithBasicCredentials()
        {
            Write("s001.txt", "through the proxy");
            // Names under .invalid never resolve, so the request can only succeed through the
            // proxy at 127.0.0.1. The "0" picks Basic proxy authentication.
            MakeSettings(AdminPwd, "portal.invalid", "-p", "127.0.0.1", _port.ToString(), "0", "puser", "ppwd");
            Upload("s001.txt");
            Assert.Equal("through the proxy", File.ReadAllText(Path.Combine(_data, "s001.txt")));

            MakeSettings(AdminPwd, "portal.invalid", "-p", "127.0.0.1", _port.ToString(), "0", "puser", "wrong");
            // The wrong proxy password is rejected and the upload exits with 254.
            Assert.Equal(254, Exe("upload", "s001.txt").Code);
        }
    }
}
