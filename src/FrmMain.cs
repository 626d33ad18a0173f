/*
 * Shows the program's usage text in a read-only box when the main window opens.
 */
namespace PrivOffUpload
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// <para>Главное окно: показывает описание команд программы.</para>
    /// </summary>
    public partial class FrmMain : Form
    {
        public FrmMain()
        {
            InitializeComponent();
            // Splitting on both CRLF and LF gives one box line per usage line, whatever line
            // endings Usage has.
            txtUsage.Lines = Program.Usage.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            txtUsage.Select(0, 0);
        }
    }
}
