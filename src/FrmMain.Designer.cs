namespace PrivOffUpload
{
    partial class FrmMain
    {
        /// <summary>
        /// Требуется переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows Forms

        /// <summary>
        /// Обязательный метод для поддержки конструктора - не изменяйте
        /// содержимое данного метода при помощи редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtUsage = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtUsage
            // 
            this.txtUsage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtUsage.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtUsage.Location = new System.Drawing.Point(0, 0);
            this.txtUsage.Multiline = true;
            this.txtUsage.Name = "txtUsage";
            this.txtUsage.ReadOnly = true;
            this.txtUsage.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtUsage.Size = new System.Drawing.Size(800, 500);
            this.txtUsage.TabIndex = 0;
            this.txtUsage.WordWrap = false;
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.txtUsage);
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Программа отправки/приема данных программы «Квартал» в/из веб-приложения «Личный кабинет»";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        internal System.Windows.Forms.TextBox txtUsage;
    }
}
