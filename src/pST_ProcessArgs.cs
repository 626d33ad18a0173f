/*
 * Turns command-line arguments into a command value and a Settings object. GetCommandIndex maps a
 * command word to Commands by its position in _commands. GetSettings reads four fixed values after
 * the first argument, then walks optional switches, each consuming its own values. Passwords and
 * keys are stored encrypted through pST_Crypto, and a switch missing its values makes the whole
 * result null.
 */
using System;

namespace PrivOffUpload
{
	/// <summary>
	/// Класс обработки параметров запуска
	/// </summary>
	internal class pST_ProcessArgs : pSingleton<pST_ProcessArgs>
	{
		/// <summary>
		/// Команда
		/// </summary>
		public Commands GetCommandIndex(string pCommand)
		{
			// Case-insensitive; the cast relies on each word's position in _commands matching its
			// Commands value, and an unknown word gives Undefined.
			var ix = Array.IndexOf(_commands, pCommand.ToLower());
			return ((ix < 0) ? Commands.Undefined : (Commands)ix);
		}
		public Settings GetSettings(string[] pParams)
		{
			// pParams[0] is not read here; indices 1 to 4 are required.
			if (pParams.Length < 5)
				return null;

			var settings = new Settings
				{
					UploadUrl = pParams[1],
					DownloadUrl = pParams[2],
					SetModeUrl = pParams[3],
					AdminPwd = pSingleton<pST_Crypto>.Instance.Encrypt(pParams[4])
				};
			if (pParams.Length <= 5) return settings;
			// Tokens that match no case are skipped one at a time.
			for (var i = 5; i < pParams.Length; i++)
			{
				switch (pParams[i])
				{
					case "uploadKurl":
						if (pParams.Length <= i + 1) return null;
						settings.UploadKUrl = pParams[i + 1];
						i += 1;
						break;
					case "timeout":
						if (pParams.Length <= i + 1) return null;
						int timeout;
						// A non-numeric timeout value is not consumed, so the next pass examines
						// it as a switch.
						if (Int32.TryParse(pParams[i + 1], out timeout))
						{
							settings.Timeout = timeout;
							i += 1;
						}
						break;
					case "platido":
						if (pParams.Length <= i + 1) return null;
						settings.DownloadPlatidoUrl = pParams[i + 1];
						i += 1;
						break;
					case "-s":
						if (pParams.Length <= i + 4) return null;
						settings.SmsSettings = new SmsSettingsType
							{
								SmsUrl = pParams[i + 1],
								PrivateKey = pSingleton<pST_Crypto>.Instance.Encrypt(pParams[i + 2]),
								PublicKey = pSingleton<pST_Crypto>.Instance.Encrypt(pParams[i + 3]),
								Sender = pParams[i + 4]
							};
						i += 4;
						break;
					case "-f":
						if (pParams.Length <= i + 2) return null;
						// User and password follow only when the token after the passive flag is
						// not -p or -ka; e.g. -f url 1 -p consumes two values, -f url 1 user pwd
						// consumes four.
						var userInfo = ((pParams.Length > i + 3) && (pParams[i + 3] != "-p") && (pParams[i + 3] != "-ka"));
						if (userInfo && (pParams.Length <= i + 4)) return null;
						settings.FtpSettings = new FtpSettingsType
							{
								Url = pParams[i + 1],
								UsePassive = (pParams[i + 2] == "1"),
								UserName = (userInfo ? pParams[i + 3] : string.Empty),
								UserPwd = (userInfo ? pSingleton<pST_Crypto>.Instance.Encrypt(pParams[i + 4]) : string.Empty)
							};
						i += (userInfo ? 4 : 2);
						break;
					case "-ka":
						if (pParams.Length <= i + 2) return null;
						settings.KassaApi = new KassaApiType
							{
								ApiUrl = pParams[i + 1],
								Token = pParams[i + 2]
							};
						// Skips the switch, URL and token; group URL and group token are optional
						// and only -p ends them. The final i-- offsets the loop's increment, e.g.
						// with both present i ends on the group token.
						i += 3;
						if (i < pParams.Length && pParams[i] != "-p")
						{
							settings.KassaApi.GroupUrl = pParams[i++];
							if (i < pParams.Length && pParams[i] != "-p")
							{
								settings.KassaApi.GroupToken = pParams[i++];
							}
						}
						i--;
						break;

					case "-p":
						int port;
						if ((pParams.Length <= i + 2) || (!Int32.TryParse(pParams[i + 2], out port))) return null;
						settings.Proxy = new ProxySettingsType
							{
								ProxyServer = pParams[i + 1],
								ProxyPort = port
							};
						// A trailing 1 alone sets Item to true, 1 user pwd sets Windows auth, 0
						// user pwd sets Basic, and any other trailing form returns null; with
						// nothing after the port no auth is set.
						if (pParams.Length > i + 3)
							if (pParams[i + 3] == "1")
								if (pParams.Length == i + 4) settings.Proxy.Item = true;
								else if (pParams.Length == i + 6)
									settings.Proxy.Item = new AuthProxyType
										{
											AuthType1 = AuthProxyEnum.Windows,
											UserName = pParams[i + 4],
											UserPwd = pSingleton<pST_Crypto>.Instance.Encrypt(pParams[i + 5])
										};
								else return null;
							else if (pParams[i + 3] == "0" && (pParams.Length == i + 6))
								settings.Proxy.Item = new AuthProxyType
									{
										AuthType1 = AuthProxyEnum.Basic,
										UserName = pParams[i + 4],
										UserPwd = pSingleton<pST_Crypto>.Instance.Encrypt(pParams[i + 5])
									};
						else return null;
						// -p consumes everything after it, so it must be the last switch.
						i = pParams.Length;
						break;
				}
			}
			return settings;
		}
		private readonly string[] _commands = { "makesettings", "upload", "download", "setmode", "ftpupload", "sendsms", "downloadplatido", "uploadk", "payments", "statuses" };
	}
}
