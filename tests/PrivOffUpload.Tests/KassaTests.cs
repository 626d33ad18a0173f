/*
 * Runs the payments and statuses commands against a stub server that plays the cloud cash-register
 * API. The stub stores each received check as JSON under its data folder. Each test first points
 * the settings at the stub, with a right or wrong API token. The result.ids and transaction.ids
 * files written by payments are read back and compared. A statuses run then takes the request ids
 * from one payments run and turns them into statuses.xml.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;
using PrivOffUpload.Kassa;
using Xunit;

namespace PrivOffUpload.Tests
{
    /// <summary>payments and statuses against stubs/servers.py as the cloud cash-register API.</summary>
    public class KassaTests : ExeTest
    {
        private readonly string _data;
        private readonly int _port;

        public KassaTests()
        {
            _data = Path.Combine(Dir, "kassa");
            // The stub is started with the API token and group token it accepts. MakeSettings
            // passes either the matching token or a wrong one.
            _port = StartServer($"--data \"{_data}\" --kassa-token tok --group-token gtok");
            // The first payment has no RequestId, so the program makes one. The second payment
            // brings its own RequestId. Each Qty points by DocId at a DocItem, which supplies the
            // description, payment type and tax of that line.
            Write("pay.xml", @"<Payments><method>income</method><Payments>
  <Payment><Account>1001</Account><Name>Иванов И.И.</Name><Email>ivanov@mail.test</Email><SumTypePayment>1</SumTypePayment>
    <Qty DocId=""1"" Price=""150000"">1</Qty><Qty DocId=""2"" Price=""30000"">2</Qty></Payment>
  <Payment><RequestId>req2</RequestId><Account>1002</Account><Phone>79001234567</Phone><SumTypePayment>2</SumTypePayment>
    <Qty DocId=""1"" Price=""70000"">3</Qty><Qty DocId=""2"" Price=""10000"">1</Qty></Payment>
</Payments><DatePayment>2026-12-13</DatePayment><DocItems>
  <DocItem DocId=""1""><Description>Содержание жилья</Description><PaymentItem>4</PaymentItem><PaymentType>4</PaymentType><Tax>6</Tax></DocItem>
  <DocItem DocId=""2""><Description>Вода</Description><PaymentItem>4</PaymentItem><PaymentType>3</PaymentType><Tax>1</Tax></DocItem>
</DocItems></Payments>");
        }

        /// <summary>
        /// After "-ka" come the API URL and token, then the group URL and group token.
        /// </summary>
        private void MakeSettings(string pToken) => Assert.Equal(0, Exe("makesettings", "http://h/u", "http://h/d", "http://h/s",
            "pwd", "-ka", $"http://127.0.0.1:{_port}/kassa", pToken, "/group", "gtok").Code);

        /// <summary>
        /// Each line is trimmed, so a trailing CR from CRLF files does not break comparisons.
        /// </summary>
        private static string[] Lines(string pText) => pText.Split('\n').Select(l => l.Trim()).ToArray();

        [Fact]
        public void PaymentsSendsTheChecksToTheGroup()
        {
            MakeSettings("tok");
            Assert.Equal(0, Exe("payments", "pay.xml").Code);
            // result.ids holds one request id per payment, in input order, so index 1 is the
            // second payment's own RequestId.
            var requestIds = Lines(Text("result.ids"));
            Assert.Equal(new[] { "1", "2" }, Lines(Text("transaction.ids")));
            Assert.Equal("req2", requestIds[1]);

            // The stub saves each check as kassa/<request id>.json inside its data folder.
            var check = JObject.Parse(File.ReadAllText(Path.Combine(_data, "kassa", requestIds[0] + ".json")));
            Assert.Equal("gtok", (string)check["groupToken"]);
            Assert.Equal("income", (string)check["method"]);
            // The year-month-day date from pay.xml reaches the API in day.month.year order.
            Assert.Equal("13.12.2026", (string)check["params"]["DatePayment"]);
            // SendCheck is Email here because the first payment gives an email address. The second
            // payment gives a phone instead.
            Assert.Equal("Email", (string)check["params"]["SendCheck"]);
            Assert.Equal("Иванов И.И.", (string)check["params"]["Persona"]["Name"]);
            Assert.Equal(1, (int)check["params"]["SumTypePayment"]);
            var items = check["params"]["DocItems"];
            // Each Qty becomes one DocItems entry in its original order. The element text becomes
            // Qty, and the Price attribute passes through unchanged.
            Assert.Equal(new[] { 1, 2 }, items.Select(i => (int)i["Qty"]));
            Assert.Equal(new[] { 150000, 30000 }, items.Select(i => (int)i["Price"]));
            Assert.Equal(new[] { "Содержание жилья", "Вода" }, items.Select(i => (string)i["Description"]));
            Assert.Equal(new[] { 4, 3 }, items.Select(i => (int)i["PaymentType"]));
            Assert.Equal(new[] { 6, 1 }, items.Select(i => (int)i["Tax"]));
            var second = JObject.Parse(File.ReadAllText(Path.Combine(_data, "kassa", "req2.json")));
            Assert.Equal("79001234567", (string)second["params"]["Persona"]["Phone"]);
            Assert.Equal(new[] { 3, 1 }, second["params"]["DocItems"].Select(i => (int)i["Qty"]));
        }

        [Fact]
        public void PaymentsWithAWrongTokenFailsAndLeavesNoIds()
        {
            // A stale result.ids is planted so the test can show that a failed run removes it
            // rather than leaving old ids behind.
            Write("result.ids", "left by an earlier run");
            MakeSettings("wrong");
            // 254 is the exit code -2, as Mono reports it.
            Assert.Equal(254, Exe("payments", "pay.xml").Code);
            Assert.False(File.Exists(Path.Combine(Dir, "result.ids")));
            Assert.Contains("wrong API token", Text("PrivOffUpload.log"));
        }

        [Fact]
        public void AFailedPaymentKeepsTheIdsOfTheSentOnesAndABadDateFails()
        {
            MakeSettings("tok");
            // Dropping one Qty line from the second payment makes that payment fail. The first
            // payment has already been sent, so its ids stay in both files.
            Write("part.xml", Text("pay.xml").Replace(@"<Qty DocId=""2"" Price=""10000"">1</Qty>", ""));
            Assert.Equal(254, Exe("payments", "part.xml").Code);
            Assert.Equal("1", Text("transaction.ids"));
            Assert.Single(Lines(Text("result.ids")));

            // Month 13 is not a valid date, so the run fails before anything is sent and writes no
            // transaction.ids.
            Write("date.xml", Text("pay.xml").Replace("2026-12-13", "2026-13-13"));
            Assert.Equal(254, Exe("payments", "date.xml").Code);
            Assert.False(File.Exists(Path.Combine(Dir, "transaction.ids")));
        }

        [Fact]
        public void StatusesTellsCompletedChecksAndErrors()
        {
            MakeSettings("tok");
            Assert.Equal(0, Exe("payments", "pay.xml").Code);
            // An id the stub never received is added after the real ones to get an error entry.
            Write("ids.txt", Text("result.ids") + "\nunknown");
            Assert.Equal(0, Exe("statuses", "ids.txt").Code);
            StatusPayments statuses;
            using (var stream = File.OpenRead(Path.Combine(Dir, "statuses.xml")))
                statuses = (StatusPayments)new XmlSerializer(typeof(StatusPayments)).Deserialize(stream);
            // Statuses come back in the order of the ids file, and the unknown id gives "error".
            Assert.Equal(new[] { "completed", "completed", "error" }, statuses.Payments.Select(p => p.Status));
            Assert.Equal(new[] { "1", "2" }, statuses.Payments.Take(2).Select(p => p.Info.FiscalDocNumber));
            Assert.All(statuses.Payments.Take(2), p => Assert.NotEmpty(p.Info.FiscalSign));
            var error = statuses.Payments[2];
            Assert.Equal("unknown", error.RequestId);
            // The error entry carries the server's HTTP code and message.
            Assert.Equal(404, error.ErrorInfo.ServerCode);
            Assert.Equal("check not found", error.ErrorInfo.ServerError);
        }
    }
}
