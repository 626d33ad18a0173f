/*
 * Entry point. With no arguments it opens the main window. Otherwise the first argument picks a
 * command, each command checks its own argument count, and a matching HTTP, FTP or SMS helper does
 * the work. Argument parsing, settings storage and SMS parameter loading go through the shared
 * pSingleton instances of pST_ProcessArgs and pST_Utils. The exit code is 0 on success, -1 when
 * the command or its arguments are rejected (the usage text is printed first), and -2 when the
 * helper reports failure. Upload and UploadReceipt also write a PrivOffUpload.result file in the
 * current directory for the calling program to read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using PrivOffUpload.Kassa;

namespace PrivOffUpload
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that runs the window, so
        /// the attribute stays even though command-line runs never show a form.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            // This replaces the process-wide protocol set with TLS 1.1 and 1.2 only. It must run
            // before any helper opens a connection, or those requests would use the runtime's
            // default protocols.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Window mode leaves the exit code at 0 whatever happens in the form.
            if(args.Length == 0) 
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FrmMain());
            }
            else
            {
                // Only args[0] selects the command. Every other argument is read by the case below
                // that handles it.
                Commands comCmd = pSingleton<pST_ProcessArgs>.Instance.GetCommandIndex(args[0]);
                if (comCmd == Commands.Undefined)
                {
                    // An unknown command is rejected before the result file is touched, so a
                    // previous result survives a mistyped command.
                    ShowUsage();
                    return (-1);
                }
                // The old result is removed before any accepted command runs, so a failed upload
                // (-2) leaves no stale totals behind. Only Upload and UploadReceipt write a new
                // file.
                if(File.Exists("PrivOffUpload.result"))
                    File.Delete("PrivOffUpload.result");
                switch(comCmd) 
                {
                    case Commands.MakeSettings:
                        // Five arguments are the command plus the four required values (upload,
                        // download and set-mode addresses and the admin password). Optional groups
                        // are parsed by GetSettings.
                        if (args.Length < 5) 
                        {
                            ShowUsage();
                            return (-1);
                        }
                        Settings stSt = pSingleton<pST_ProcessArgs>.Instance.GetSettings(args);
                        // GetSettings returns null when the optional parts cannot be parsed. That
                        // is treated like a wrong argument count, not as a failed operation.
                        if (stSt == null)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        else
                        {
                            pSingleton<pST_Utils>.Instance.SaveSettings(stSt);
                        }
                        break;
                    case Commands.Upload:
                        if (args.Length < 2)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        else
                        {
                            // Nine running totals, one for each field of the per-file result.
                            // Their sum is written as nine values joined by '#'.
                            int[] intResult = new int[9];
                            // Each file gets its own uploader. The first failing file stops the
                            // loop with -2, so files after it are not sent and no result file is
                            // written.
                            for(int iI = 1; iI < args.Length; iI ++)
                            {
                                HttpUploadFile avUpload = new HttpUploadFile(false);
                                if (!avUpload.SendFile(args[iI], true))
                                    return (-2);
                                // Result must hold at least nine entries, and each must parse as
                                // an integer, or an exception ends the run. Example: two files
                                // whose Result begins "3" and "2" give 5 in slot 0.
                                for(int iJ = 0; iJ < intResult.Length; iJ ++)
                                {
                                    intResult[iJ] += int.Parse(avUpload.Result[iJ]);
                                }
                            }
                            // Encoding.Default is the system ANSI code page, so the caller reads
                            // the totals in the local encoding. false overwrites any existing
                            // file.
                            using (StreamWriter tsResult = new StreamWriter("PrivOffUpload.result", false,
                                Encoding.Default))
                            {
                                tsResult.WriteLine("{0}#{1}#{2}#{3}#{4}#{5}#{6}#{7}#{8}",
                                    intResult[0], intResult[1], intResult[2],
                                    intResult[3], intResult[4], intResult[5],
                                    intResult[6], intResult[7], intResult[8]);
                            }
                        }
                        break;
                    case Commands.Download:
                        // Exactly three arguments: the command, the code passed to ReceiveFile,
                        // and the output file.
                        if (args.Length != 3)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        HttpDownloadFile adfDownload = new HttpDownloadFile();
                        // A relative output name is resolved against the current directory, then
                        // split. Example: "out\s001.xml" run from C:\work gives directory
                        // C:\work\out and name s001.xml.
                        string strFName = Path.GetFullPath(args[2]);
                        if (!adfDownload.ReceiveFile(Path.GetDirectoryName(strFName), args[1],
                            Path.GetFileName(strFName)))
                            return (-2);
                        break;
                    case Commands.SetMode:
                        int intMode;
                        // The mode must parse as an int. "setmode s001 x" prints the usage text
                        // and returns -1 without contacting the server.
                        if (args.Length != 3 || !int.TryParse(args[2], out intMode))
                        {
                            ShowUsage();
                            return (-1);
                        }
                        HttpSetMode asmSetMode = new HttpSetMode();
                        if (!asmSetMode.SetMode(args[1], intMode))
                            return (-2);
                        break;
                    case Commands.FtpUpload:
                        if (args.Length != 2)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        // The constructor takes the file's name for the remote name; SendFile reads
                        // the file from its path.
                        FtpUploadFile fufUpload = new FtpUploadFile(Path.GetFileName(args[1]));
                        if (!fufUpload.SendFile(args[1], true))
                            return (-2);
                        break;
                    case Commands.SendSms:
                        if (args.Length != 2)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        // A leading "-t" switches the SMS sender to test mode and is stripped
                        // before the parameters file is loaded. Example: "-tsms.xml" gives test
                        // mode with the file sms.xml, while "sms.xml" gives normal mode with the
                        // same file.
                        string fName = args[1];
                        bool fIsTest = fName.StartsWith("-t");
                        ePochta.SendSmsGroup ssgSend = new ePochta.SendSmsGroup(fIsTest);
                        SendSms smsParams = pSingleton<pST_Utils>.Instance.LoadSmsParams(fIsTest
                                                     ? fName.Substring(2)
                                                     : fName);
                        // Receivers is copied into a new List. The delivery time is passed only
                        // when DeliveryTimeSpecified is set, otherwise null.
                        if (!ssgSend.Execute(smsParams.Sender, new List<string>(smsParams.Receivers), smsParams.Message,
                               smsParams.DeliveryTimeSpecified ? smsParams.DeliveryTime : (DateTime?)null,
                               true))
                            return (-2);
                        break;
                    case Commands.DownloadPlatido:
                        if (args.Length != 3)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        // Unlike Download, the code from args[1] goes to the constructor, and
                        // ReceiveFile gets only the directory and file name built from args[2].
                        HttpDownloadPlatidoFile adpfDownload = new HttpDownloadPlatidoFile(args[1]);
                        string strPFName = Path.GetFullPath(args[2]);
                        if (!adpfDownload.ReceiveFile(Path.GetDirectoryName(strPFName), Path.GetFileName(strPFName)))
                            return (-2);
                        break;
                    case Commands.UploadReceipt:
                        if (args.Length < 2)
                        {
                            ShowUsage();
                            return (-1);
                        }
                        else
                        {
                            // Same loop as Upload, but the uploader is built with true. No
                            // per-file totals are summed, and a failure returns -2 before the
                            // result file is written.
                            for (int iI = 1; iI < args.Length; iI++)
                            {
                                HttpUploadFile avUpload = new HttpUploadFile(true);
                                if (!avUpload.SendFile(args[iI], true))
                                    return (-2);
                            }
                            using (StreamWriter tsResult = new StreamWriter("PrivOffUpload.result", false,
                                        Encoding.Default))
                            {
                                // A single "0" marks that every receipt file was sent.
                                tsResult.WriteLine("0");
                            }
                        }
                        break;
                    case Commands.Payments:
                    {
                        if (args.Length != 2)
                        {
                            ShowUsage();
                            return (-1);
                        }

                        HttpPaymentsHandler paymentsHandler = new HttpPaymentsHandler();
                        // The payments file path is made absolute before being handed to
                        // ProcessPayments.
                        string docFile = Path.GetFullPath(args[1]);
                        if (!paymentsHandler.ProcessPayments(docFile))
                        {
                            return (-2);
                        }

                        break;
                    }
                    case Commands.Statuses:
                    {
                        if (args.Length != 2)
                        {
                            ShowUsage();
                            return (-1);
                        }

                        // The same handler class serves both commands. Here CheckPayments reads
                        // the file of request ids instead of sending payments.
                        var statusChecker = new HttpPaymentsHandler();
                        string docFile = Path.GetFullPath(args[1]);
                        if (!statusChecker.CheckPayments(docFile))
                        {
                            return (-2);
                        }
                        break;
                    }
                }
            }
            // Reached after window mode and after every command that did not return early. A
            // command with no case falls through to here as success.
            return 0;
        }

        /// <summary>
        /// Writes the usage text to standard output. In a Windows application started from a
        /// console this may not appear in that console.
        /// </summary>
        static void ShowUsage()
        {
            Console.WriteLine(Usage);
        }

        /// <summary>
        /// Usage text: printed by ShowUsage and shown by the window.
        /// </summary>
        internal const string Usage = @"
Программа отправки/приема данных программы «Квартал» в/из веб-приложения «Личный кабинет»
PrivOffUpload.exe [команда [параметры команды]]
Команда: makesettings <uploadurl> <downloadurl> <setmodeurl> <adminpwd>
                      [uploadKurl] [timeout int] [platido downloadPlatidoUrl]
                      [-s smsurl privatekey publickey sender] [-f ftpurl usepassive [ftpuser <ftppwd>]]
                      [-ka apiurl token [group_path [group_token]]]
                      [-p proxyserver <proxyport> [useNTLM [user <pwd>]]]
	Сохраняет указанные настройки в файл настроек PrivOffUpload.Settings.xml
		Параметры (порядок параметров обязателен):
			uploadurl   - http адрес для отправки данных (обязательный параметр)
			downloadurl - http адрес для приема данных (обязательный параметр)
			setmodeurl  - http адрес для установки режима (обязательный параметр)
			adminpwd    - пароль администратора веб-приложения «Личный кабинет» 
                          (обязательный параметр)

			uploadKurl  - http адрес для отправки квитанций (необязательный параметр)

			timeout         - признак установки таймаута для http запросов
				int         - значение таймаута в мс
			platido         - признак установки http адреса для приема данных от Платидо
				downloadurl - http адрес для приема данных от Платидо (вместо кода ТСЖ надо 
                              указывать {0}, т.е. вместо s001.xml надо указать {0}.xml)
			-s              - признак установки настроек для смс оповещения
				smsurl      - адрес смс-шлюза (если указан признак установки настроек для смс 
                              оповещения, то обязательный параметр)
				privatekey  - секретный ключ (если указан признак установки настроек для смс 
                              оповещения, то обязательный параметр)
				publickey   - публичный ключ (если указан признак установки настроек для смс 
                              оповещения, то обязательный параметр)
				sender      - имя отправителя (если указан признак установки настроек для смс 
                              оповещения, то обязательный параметр)
			-f              - признак установки ftp настроек
				ftpurl      - ftp адрес для отправки данных (если указан признак установки ftp 
                              настроек, то обязательный параметр)
				usepassive  - индикатор использования пассивного режима (0|1) (если указан 
                              признак установки ftp настроек, то обязательный параметр)
				ftpuser     - имя пользователя для доступа к ftp серверу (необязательный параметр).
				ftppwd      - пароль пользователя для доступа к ftp серверу (если указан ftpuser, 
                              то обязательный параметр)
			-ka	            - признак установки настроек api сервиса облачных касс
				apiurl      - http адрес api сервиса
				token       - API-ключ компании
                group_path  - путь к api сервиса для групп (необязательный параметр)
                group_token - API-ключ группы касс компании (необязательный параметр)
			-p              - признак установки настроек для прокси
				proxyserver - адрес прокси-сервера (если указан признак установки настроек для
                              прокси, то обязательный параметр)
				proxyport   - порт прокси-сервера (целое число) (если указан признак установки 
                              настроек для прокси, то обязательный параметр)
				useNTLM     - индикатор использования windows аутентификации (необязательный 
                              параметр). Если параметр не указан, то аутентификация не используется
                              useNTLM = 0 - используется basic аутентификация
                              useNTLM = 1 - используется windows аутентификация. Если не указан 
                              пользователь и пароль, то используется текущий
				user        - имя пользователя для доступа к прокси серверу (необязательный 
                              параметр)
				pwd         - пароль пользователя для доступа к прокси серверу (если указан user, 
                              то обязательный параметр)
Команда: upload <file0>..<fileN>
	Отправляет указанные файлы в веб-приложение «Личный кабинет»
		Параметры:
			<file0>..<fileN>	- Полные пути к файлами, разделенные пробелом. Если файлы находятся 
                                  в каталоге с программой, то можно указывать только имя
Команда: uploadK <file0>..<fileN>
	Отправляет указанные файлы-квитанции в веб-приложение «Личный кабинет»
		Параметры:
			<file0>..<fileN>	- Полные пути к файлами, разделенные пробелом. Если файлы находятся 
                                  в каталоге с программой, то можно указывать только имя
Команда: download <tsgcode> <outfile>
	Загружает данные по указанному ТСЖ в указанный файл из веб-приложения «Личный кабинет»
		Параметры:
			<tsgcode>	- Код ТСЖ
			<outfile>	- Полное имя файла, в который будут сохранены данные из веб-приложения 
                          «Личный кабинет»
Команда: downloadplatido <tsgcode> <outfile>
	Загружает данные по указанному ТСЖ в указанный файл из Платидо
		Параметры:
			<tsgcode>	- Код ТСЖ
			<outfile>	- Полное имя файла, в который будут сохранены данные из Платидо
Команда: setmode <tsgcode> <mode>
	Устанавливает режим работы ТСЖ в веб-приложении «Личный кабинет»
		Параметры:
			<tsgcode>	- Код ТСЖ
			<mode>		- Режим работы ТСЖ
Команда: ftpupload <file>
	Отправляет указанный файл по указанному в настройках ftpurl
		Параметры:
			<file>		- Полный путь к файлу. Если файл находится в каталоге с программой,
                          то можно указывать только имя
Команда: sendsms <xmlfile>
	Отправляет смс-сообщения по данным файла
		Параметры:
			<xmlfile>	- Полный путь к файлу с данными для отправки. Если файл находится в 
                          каталоге с программой, то можно указывать только имя
Команда: payments <xmlfile>
	Отправляет информацию о платежах на api сервиса облачных касс. 
		Параметры:
			<xmlfile>	- Полный путь к файлу с информацией о платежах. Если файл находится 
                          в каталоге с программой, то можно указывать только имя
Команда: statuses <file_ids>
	Получает информацию о статусе платежей в api сервиса облачных касс. 
		Параметры:
			<file_ids>	- Полный путь к файлу со списком ид запросов. На одну строку файла - один ид запроса. 
                          Если файл находится в каталоге с программой, то можно указывать только имя
";
    }
}
