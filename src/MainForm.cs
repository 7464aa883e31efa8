using System.Collections.Generic;
using System.Windows.Forms;

namespace IntelligentPlanning
{
    /// <summary>
    /// The main window: the lottery with its draw count, the draw lines newest first, the warning
    /// of the last failure, and a command that queues draw lines from a text file.
    /// </summary>
    public class MainForm : Form
    {
        private readonly Label lotteryLabel = new Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Label warnLabel = new Label { Dock = DockStyle.Bottom, Height = 24, ForeColor = System.Drawing.Color.Red };
        private readonly ListBox listBox = new ListBox { Dock = DockStyle.Fill, Font = new System.Drawing.Font("Monospace", 10) };

        public MainForm()
        {
            this.Text = "开奖号码";
            this.Width = 420;
            this.Height = 560;
            Button importButton = new Button { Dock = DockStyle.Top, Text = "导入开奖号码..." };
            importButton.Click += (sender, e) => this.ImportLines();
            this.Controls.Add(this.listBox);
            this.Controls.Add(importButton);
            this.Controls.Add(this.lotteryLabel);
            this.Controls.Add(this.warnLabel);
            Timer timer = new Timer { Interval = 1000, Enabled = true };
            timer.Tick += (sender, e) => this.warnLabel.Text = AppStatus.WarnMessage;
        }

        public void RefreshList(List<string> lines, ConfigurationStatus.LotteryType lottery, int resultCount)
        {
            this.lotteryLabel.Text = string.Format("{0}  共{1}期", LotteryHelper.GetLotteryName(lottery), resultCount);
            this.listBox.BeginUpdate();
            this.listBox.Items.Clear();
            this.listBox.Items.AddRange(lines.ToArray());
            this.listBox.EndUpdate();
            this.warnLabel.Text = AppStatus.WarnMessage;
        }

        /// <summary>Queues the lines of a text file; the next refresh replaces the history with them.</summary>
        private void ImportLines()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "文本文件|*.txt" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    AppState.ImportedLines.AddRange(LotteryHelper.ReadLines(dialog.FileName));
                }
            }
        }
    }
}
