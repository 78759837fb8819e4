/*
 * A fixed-size dialog that shows a title line, a progress bar and a status line stacked in a
 * 360×90 client area. Callers set maxr, then call SetProgressValue_title and InitProgressBar1 as
 * work goes on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace dradalix
{
    /// <summary>
    /// 진행 상황 창: 제목, 진행 막대, 진행 문구.
    /// </summary>
    public class FmProgress : Form
    {
        private Label lblTitle = new Label();
        private Label lblText = new Label();
        private ProgressBar progressBar1 = new ProgressBar();

        public FmProgress()
        {
            Text = "dradalix";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 90);
            lblTitle.SetBounds(12, 8, 336, 20);
            progressBar1.SetBounds(12, 32, 336, 20);
            lblText.SetBounds(12, 58, 336, 20);
            Controls.AddRange(new Control[] { lblTitle, progressBar1, lblText });
        }

        /// <summary>
        /// 진행 막대의 최대값
        /// </summary>
        public int maxr
        {
            get { return progressBar1.Maximum; }
            set { progressBar1.Maximum = value; }
        }

        public void SetProgressValue_title(string title)
        {
            lblTitle.Text = title;
        }

        public void InitProgressBar1(int value, string text)
        {
            // Clamps the value into range, because ProgressBar.Value throws outside
            // Minimum..Maximum. With 0..10, a value of 15 gives 10 and -2 gives 0.
            progressBar1.Value = Math.Max(progressBar1.Minimum, Math.Min(value, progressBar1.Maximum));
            lblText.Text = text;
        }
    }
}
