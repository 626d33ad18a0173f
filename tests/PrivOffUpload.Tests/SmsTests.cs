/*
 * Runs sendsms against a stub SMS gateway that checks a public key and a private key. The stub
 * keeps each message as a numbered JSON file, and the tests read those files back. They show the
 * text and sender arrive unchanged, the phones and time are normalised, and a "-t" prefix marks a
 * test send. A wrong private key fails with the gateway's error.
 */
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PrivOffUpload.Tests
{
    /// <summary>sendsms against stubs/servers.py as the SMS gateway.</summary>
    public class SmsTests : ExeTest
    {
        /// <summary>
        /// The message mixes Cyrillic, &amp;, +, % and = so that any mangling in encoding or
        /// escaping shows up.
        /// </summary>
        private const string Message = "Оплата за 12.2026 & пени: 100 + 5 руб. (50%=ok)";
        private readonly string _data;
        private readonly int _port;

        public SmsTests()
        {
            _data = Path.Combine(Dir, "sms");
            _port = StartServer($"--data \"{_data}\" --sms-public pub --sms-private priv");
            // The & is escaped for the XML file only. The phones are written with spaces, brackets
            // and dashes.
            Write("sms.xml", $@"<SendSms><Receivers><Phone>+7 (900) 123-45-67</Phone><Phone>+7 900 765-43-21</Phone></Receivers>
<Sender>TSJ</Sender><Message>{Message.Replace("&", "&amp;")}</Message><DeliveryTime>2026-12-14T10:00:00</DeliveryTime></SendSms>");
        }

        /// <summary>
        /// After "-s" come the gateway URL, the private key, the public key and a sender. The
        /// sender in sms.xml overrides that default sender.
        /// </summary>
        private void MakeSettings(string pPrivateKey) => Assert.Equal(0, Exe("makesettings", "http://h/u", "http://h/d",
            "http://h/s", "pwd", "-s", $"http://127.0.0.1:{_port}/sms", pPrivateKey, "pub", "Sender").Code);

        /// <summary>
        /// The stub numbers the kept messages from 1 in arrival order.
        /// </summary>
        private JObject Kept(int pId) => JObject.Parse(File.ReadAllText(Path.Combine(_data, "sms", pId + ".json")));

        [Fact]
        public void SendSmsReachesTheGatewayUnchanged()
        {
            MakeSettings("priv");
            Assert.Equal(0, Exe("sendsms", "sms.xml").Code);
            Assert.Equal("Ok", Text("PrivOffUpload.result"));
            var sms = Kept(1);
            // Each phone reaches the gateway as digits only, in a bracketed list of its own.
            Assert.Equal("[[79001234567],[79007654321]]", (string)sms["phones"]);
            Assert.Equal(Message, (string)sms["text"]);
            Assert.Equal("TSJ", (string)sms["sender"]);
            // The T between date and time in DeliveryTime becomes a space.
            Assert.Equal("2026-12-14 10:00:00", (string)sms["datetime"]);
            Assert.False((bool)sms["test"]);

            // "-t" written directly before the file name marks a test send. The second kept
            // message shows test set to true.
            Assert.Equal(0, Exe("sendsms", "-tsms.xml").Code);
            Assert.True((bool)Kept(2)["test"]);
        }

        [Fact]
        public void AWrongPrivateKeyFailsWithTheGatewaysError()
        {
            MakeSettings("other");
            Assert.Equal(254, Exe("sendsms", "sms.xml").Code);
            // The gateway rejects the checksum built with the wrong key. Its message goes to the
            // log, and the exit code is 254.
            Assert.Contains("wrong checksum", Text("PrivOffUpload.log"));
        }
    }
}
