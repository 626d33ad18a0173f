/*
 * Calls GetSettings directly on the makesettings arguments. The four required values are fixed,
 * and the option string under test is split on spaces. This checks how each option reads its
 * values and where it stops. GetSettings returns null when an option is cut short.
 * MakeSettingsArgsTests shows that the built program then prints the usage and exits with 255.
 */
using System.Linq;
using Xunit;

namespace PrivOffUpload.Tests
{
    public class ProcessArgsTests
    {
        /// <summary>
        /// RemoveEmptyEntries turns an empty option string into no extra arguments.
        /// </summary>
        private static Settings Parse(string pOptions) =>
            pSingleton<pST_ProcessArgs>.Instance.GetSettings(
                new[] { "makesettings", "http://h/u", "http://h/d", "http://h/s", "pwd" }
                    .Concat(pOptions.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)).ToArray());

        private static string Decrypt(string pValue) => pSingleton<pST_Crypto>.Instance.Decrypt(pValue);

        /// <summary>
        /// Each case ends before an option has all its values. Then no partial Settings is
        /// returned, only null.
        /// </summary>
        [Theory]
        [InlineData("uploadKurl")]
        [InlineData("timeout")]
        [InlineData("platido")]
        [InlineData("-s http://h/sms private public")]
        [InlineData("-f ftp://h")]
        [InlineData("-f ftp://h 1 user")]
        [InlineData("-ka http://h/kassa")]
        [InlineData("-p proxy")]
        [InlineData("-p proxy port")]
        public void AnOptionWithoutItsValuesGivesNull(string pOptions)
        {
            Assert.Null(Parse(pOptions));
        }

        [Fact]
        public void KassaApiStopsAtTheEndOrAtTheProxy()
        {
            var last = Parse("-ka http://h/kassa token").KassaApi;
            Assert.Equal("http://h/kassa", last.ApiUrl);
            Assert.Equal("token", last.Token);
            // When the token is the last argument, no group is read and GroupUrl stays null.
            Assert.Null(last.GroupUrl);

            // "-p" ends the kassa values and starts the proxy option, so both are read from one
            // command line.
            var settings = Parse("-ka http://h/kassa token /group gtoken -p proxy 3128");
            Assert.Equal("/group", settings.KassaApi.GroupUrl);
            Assert.Equal("gtoken", settings.KassaApi.GroupToken);
            Assert.Equal("proxy", settings.Proxy.ProxyServer);
            Assert.Equal(3128, settings.Proxy.ProxyPort);
        }

        [Fact]
        public void FtpTakesTheUserWhenGiven()
        {
            var ftp = Parse("-f ftp://h 1 user secret").FtpSettings;
            // "1" sets passive mode and "0" clears it.
            Assert.True(ftp.UsePassive);
            Assert.Equal("user", ftp.UserName);
            Assert.Equal("secret", Decrypt(ftp.UserPwd));

            ftp = Parse("-f ftp://h 0").FtpSettings;
            Assert.False(ftp.UsePassive);
            // Without a user the name is an empty string, not null.
            Assert.Equal(string.Empty, ftp.UserName);
        }

        [Fact]
        public void ProxyAuthenticationFollowsUseNtlm()
        {
            // With NTLM on and no user, Item is just the bool true.
            Assert.Equal(true, Parse("-p proxy 3128 1").Proxy.Item);

            // With a user, Item becomes AuthProxyType. The NTLM flag 1 gives Windows and 0 gives
            // Basic, and the password is stored encrypted.
            var windows = (AuthProxyType)Parse("-p proxy 3128 1 user secret").Proxy.Item;
            Assert.Equal(AuthProxyEnum.Windows, windows.AuthType1);
            Assert.Equal("secret", Decrypt(windows.UserPwd));

            var basic = (AuthProxyType)Parse("-p proxy 3128 0 user secret").Proxy.Item;
            Assert.Equal(AuthProxyEnum.Basic, basic.AuthType1);
            Assert.Equal("user", basic.UserName);
        }
    }

    public class MakeSettingsArgsTests : ExeTest
    {
        [Fact]
        public void ATrailingOptionWithoutItsValueExitsWithTheUsage()
        {
            // A trailing "timeout" with no value makes the program print the usage and exit with
            // 255 (-1).
            var run = Exe("makesettings", "http://h/u", "http://h/d", "http://h/s", "pwd", "timeout");
            Assert.Equal(255, run.Code);
            Assert.Contains("Команда: makesettings", run.Output);
        }
    }
}
