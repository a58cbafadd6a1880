/*
 * Runs a two-step download-then-install window for one packaged program, with every message in
 * Italian or English depending on the constructor flag. HPD_Load creates the WebClient, picks the
 * starting button state from files in the per-user application data folder and from
 * Helper.checkInstalled, then attaches the download handlers. button1_Click starts the zip
 * download on a worker thread; the progress handler drives the bar and label, and the completion
 * handler either reveals the Install button or re-enables Download. button2_Click unpacks the zip
 * next to itself if needed and launches the setup package it contains.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using System.Windows.Forms;

namespace MideNo.Install
{
	public class HumiPressureDiskForm : Form
	{
		/// <summary>
		/// The designer sets Italian texts, so only the English case needs overriding here; italian
		/// must be stored before Load runs because every handler branches on it.
		/// </summary>
		public HumiPressureDiskForm(bool italian)
		{
			this.InitializeComponent();
			this.italian = italian;
			if (!this.italian)
			{
				this.button2.Text = "Install";
				this.label2.Text = "Compatible Data loggers";
				this.label10.Text = "Compatible Devices";
			}
		}

		/// <summary>
		/// Disables itself first so a second click cannot start an overlapping download on the same
		/// WebClient.
		/// </summary>
		private void button1_Click(object sender, EventArgs e)
		{
			this.button1.Enabled = false;
			// busy.txt holds "1" while a download is running; the completion handler deletes it
			// whether the download succeeded or not.
			using (StreamWriter streamWriter = File.CreateText(Application.LocalUserAppDataPath + "\\busy.txt"))
			{
				streamWriter.WriteLine("1");
			}
			string url = "https://downloads.example/Installer/HumiPressureDisk.zip";
			// Captured on the UI thread so the worker thread can reuse it below.
			SynchronizationContext context = SynchronizationContext.Current;
			if (!string.IsNullOrEmpty(url))
			{
				Thread thread = new Thread(delegate()
				{
					// WebClient takes the current synchronization context when an async call
					// starts, so installing the UI context here lets its progress and completion
					// events come back through the UI thread.
					SynchronizationContext.SetSynchronizationContext(context);
					Uri address = new Uri(url);
					// Saves under the URL's last path segment, which is the same zip name the
					// completion handler and button2_Click look for.
					string fileName = Path.GetFileName(address.AbsolutePath);
					this.client.DownloadFileAsync(address, Application.LocalUserAppDataPath + "/" + fileName);
				});
				thread.Start();
			}
		}

		private void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			// WebClient reports -1 when the server sends no length, so no percentage can be
			// computed and the update is skipped.
			if (e.TotalBytesToReceive < 0L)
			{
				return;
			}
			base.Invoke(new MethodInvoker(delegate()
			{
				this.progressBar1.Minimum = 0;
				this.progressBar1.Maximum = 100;
				// Example: 1000 of 3000 bytes gives 33.333, shown as "33.33" by the 0.## format
				// and truncated to 33 for the bar.
				double percent = (double)e.BytesReceived / e.TotalBytesToReceive * 100.0;
				if (!this.italian)
				{
					this.label3.Text = "Downloaded: " + string.Format("{0:0.##}", percent) + "%";
				}
				else
				{
					this.label3.Text = "Scaricato il: " + string.Format("{0:0.##}", percent) + "%";
				}
				this.progressBar1.Value = (int)percent;
				this.button1.Enabled = false;
				this.button1.BackColor = Color.Gray;
			}));
		}

		/// <summary>
		/// Result is judged by the zip's size on disk rather than by e.Error, so an empty or
		/// near-empty file counts as a failure.
		/// </summary>
		private void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
		{
			base.Invoke(new MethodInvoker(delegate()
			{
				// Cleared before the result check so the marker never outlives the download
				// attempt.
				File.Delete(Application.LocalUserAppDataPath + "\\busy.txt");
				FileInfo fileInfo = new FileInfo(Application.LocalUserAppDataPath + "/HumiPressureDisk.zip");
				if (fileInfo.Length > 10L)
				{
					if (!this.italian)
					{
						this.label3.Text = "Download completed";
					}
					else
					{
						this.label3.Text = "Download completato";
					}
					this.button2.Visible = true;
					this.button2.Enabled = true;
					return;
				}
				// Re-enabled only on failure, allowing a retry; on success the Download button
				// stays disabled.
				this.button1.Enabled = true;
				if (!this.italian)
				{
					this.label3.Text = "Download failed";
					MessageBox.Show("Please check your network and network policy");
					return;
				}
				this.label3.Text = "Download non riuscito";
				MessageBox.Show("Controlla di avere connessione o le policy di rete");
			}));
		}

		private void HPD_Load(object sender, EventArgs e)
		{
			if (!this.italian)
			{
				this.label3.Text = "Press download to get started";
			}
			else
			{
				this.label3.Text = "Premi download per cominciare";
			}
			// Install stays hidden until a finished download or an extracted setup is found.
			this.button2.Visible = false;
			this.client = new WebClient();
			// An extracted setup.exe means an earlier run already finished, so the UI opens in its
			// completed state with a full bar.
			if (File.Exists(Application.LocalUserAppDataPath + "/HumiPressureDisk/setup.exe"))
			{
				if (!this.italian)
				{
					this.label3.Text = "Download completed";
				}
				else
				{
					this.label3.Text = "Download completato";
				}
				this.button1.Enabled = false;
				this.button1.BackColor = Color.Gray;
				this.progressBar1.Enabled = false;
				this.progressBar1.BackColor = Color.Gray;
				this.button2.Visible = true;
				this.progressBar1.Value = 100;
			}
			else if (!File.Exists(Application.LocalUserAppDataPath + "/HumiPressureDisk.zip"))
			{
				this.button1.Show();
				this.label3.Show();
				this.progressBar1.Show();
			}
			// Checked after the file checks so an installed program overrides whatever state they
			// set, greying both buttons and hiding progress.
			if (Helper.checkInstalled("HumiPressureDisk") || Helper.checkInstalled("PressureDisk"))
			{
				this.button2.Enabled = false;
				this.button2.BackColor = Color.Gray;
				this.button2.Visible = true;
				this.button1.Enabled = false;
				this.button1.BackColor = Color.Gray;
				this.progressBar1.Visible = false;
				this.label3.Visible = false;
				if (!this.italian)
				{
					this.label1.Text = "Program already installed";
					this.label1.Visible = true;
				}
				else
				{
					this.label1.Text = "Programma già installato";
					this.label1.Visible = true;
				}
			}
			// Handlers are attached last, after the client is created; button1_Click relies on
			// client already existing.
			this.client.DownloadProgressChanged += this.Client_DownloadProgressChanged;
			this.client.DownloadFileCompleted += this.Client_DownloadFileCompleted;
		}

		private void button2_Click(object sender, EventArgs e)
		{
			// Extracts only when setup.msi is absent; an existing extraction is launched as is.
			if (!File.Exists(Application.LocalUserAppDataPath + "/HumiPressureDisk/setup.msi"))
			{
				ZipFile.ExtractToDirectory(Application.LocalUserAppDataPath + "/HumiPressureDisk.zip", Application.LocalUserAppDataPath + "/HumiPressureDisk");
				Process.Start(Application.LocalUserAppDataPath + "/HumiPressureDisk/setup.msi");
			}
			else
			{
				Process.Start(Application.LocalUserAppDataPath + "/HumiPressureDisk/setup.msi");
			}
			// Greyed after launch so the same installer is not started twice from this window.
			this.button2.Enabled = false;
			this.button2.BackColor = Color.Gray;
		}

		private void label4_Click(object sender, EventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: Italian default texts, small 5x5 panels beside each device label, and
		/// the Load handler hookup.
		/// </summary>
		private void InitializeComponent()
		{
			this.label3 = new Label();
			this.progressBar1 = new ProgressBar();
			this.button2 = new Button();
			this.button1 = new Button();
			this.label9 = new Label();
			this.panel11 = new Panel();
			this.panel12 = new Panel();
			this.label10 = new Label();
			this.label6 = new Label();
			this.panel5 = new Panel();
			this.panel6 = new Panel();
			this.label5 = new Label();
			this.label4 = new Label();
			this.panel3 = new Panel();
			this.panel4 = new Panel();
			this.panel1 = new Panel();
			this.panel2 = new Panel();
			this.label2 = new Label();
			this.label1 = new Label();
			this.panel11.SuspendLayout();
			this.panel5.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panel1.SuspendLayout();
			base.SuspendLayout();
			this.label3.AutoSize = true;
			this.label3.ForeColor = Color.White;
			this.label3.Location = new Point(26, 114);
			this.label3.Name = "label3";
			this.label3.Size = new Size(35, 13);
			this.label3.TabIndex = 11;
			this.label3.Text = "label3";
			this.progressBar1.Location = new Point(27, 88);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(174, 23);
			this.progressBar1.Style = ProgressBarStyle.Continuous;
			this.progressBar1.TabIndex = 10;
			this.button2.BackColor = Color.FromArgb(0, 192, 192);
			this.button2.FlatStyle = FlatStyle.Flat;
			this.button2.ForeColor = Color.White;
			this.button2.Location = new Point(306, 35);
			this.button2.Name = "button2";
			this.button2.Size = new Size(174, 47);
			this.button2.TabIndex = 9;
			this.button2.Text = "Installa";
			this.button2.UseVisualStyleBackColor = false;
			this.button2.Click += new EventHandler(this.button2_Click);
			this.button1.BackColor = Color.FromArgb(0, 192, 192);
			this.button1.FlatStyle = FlatStyle.Flat;
			this.button1.ForeColor = Color.White;
			this.button1.Location = new Point(27, 35);
			this.button1.Name = "button1";
			this.button1.Size = new Size(174, 47);
			this.button1.TabIndex = 8;
			this.button1.Text = "Download";
			this.button1.UseVisualStyleBackColor = false;
			this.button1.Click += new EventHandler(this.button1_Click);
			this.label9.AutoSize = true;
			this.label9.ForeColor = Color.White;
			this.label9.Location = new Point(194, 170);
			this.label9.Name = "label9";
			this.label9.Size = new Size(88, 13);
			this.label9.TabIndex = 33;
			this.label9.Text = "DiskInterface HS";
			this.panel11.BackColor = Color.FromArgb(0, 192, 192);
			this.panel11.Controls.Add(this.panel12);
			this.panel11.Location = new Point(184, 175);
			this.panel11.Name = "panel11";
			this.panel11.Size = new Size(5, 5);
			this.panel11.TabIndex = 31;
			this.panel12.BackColor = Color.FromArgb(0, 192, 192);
			this.panel12.Location = new Point(0, 8);
			this.panel12.Name = "panel12";
			this.panel12.Size = new Size(5, 5);
			this.panel12.TabIndex = 11;
			this.label10.AutoSize = true;
			this.label10.ForeColor = Color.White;
			this.label10.Location = new Point(172, 151);
			this.label10.Name = "label10";
			this.label10.Size = new Size(105, 13);
			this.label10.TabIndex = 30;
			this.label10.Text = "Accessori compatibili";
			this.label6.AutoSize = true;
			this.label6.ForeColor = Color.White;
			this.label6.Location = new Point(46, 210);
			this.label6.Name = "label6";
			this.label6.Size = new Size(50, 13);
			this.label6.TabIndex = 29;
			this.label6.Text = "RHTemp";
			this.panel5.BackColor = Color.FromArgb(0, 192, 192);
			this.panel5.Controls.Add(this.panel6);
			this.panel5.Location = new Point(36, 215);
			this.panel5.Name = "panel5";
			this.panel5.Size = new Size(5, 5);
			this.panel5.TabIndex = 28;
			this.panel6.BackColor = Color.FromArgb(0, 192, 192);
			this.panel6.Location = new Point(0, 8);
			this.panel6.Name = "panel6";
			this.panel6.Size = new Size(5, 5);
			this.panel6.TabIndex = 11;
			this.label5.AutoSize = true;
			this.label5.ForeColor = Color.White;
			this.label5.Location = new Point(46, 190);
			this.label5.Name = "label5";
			this.label5.Size = new Size(111, 13);
			this.label5.TabIndex = 27;
			this.label5.Text = "Pirani Vacuum Logger";
			this.label4.AutoSize = true;
			this.label4.ForeColor = Color.White;
			this.label4.Location = new Point(46, 170);
			this.label4.Name = "label4";
			this.label4.Size = new Size(69, 13);
			this.label4.TabIndex = 26;
			this.label4.Text = "PressureDisk";
			this.label4.Click += new EventHandler(this.label4_Click);
			this.panel3.BackColor = Color.FromArgb(0, 192, 192);
			this.panel3.Controls.Add(this.panel4);
			this.panel3.Location = new Point(36, 195);
			this.panel3.Name = "panel3";
			this.panel3.Size = new Size(5, 5);
			this.panel3.TabIndex = 25;
			this.panel4.BackColor = Color.FromArgb(0, 192, 192);
			this.panel4.Location = new Point(0, 8);
			this.panel4.Name = "panel4";
			this.panel4.Size = new Size(5, 5);
			this.panel4.TabIndex = 11;
			this.panel1.BackColor = Color.FromArgb(0, 192, 192);
			this.panel1.Controls.Add(this.panel2);
			this.panel1.Location = new Point(36, 175);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(5, 5);
			this.panel1.TabIndex = 24;
			this.panel2.BackColor = Color.FromArgb(0, 192, 192);
			this.panel2.Location = new Point(0, 8);
			this.panel2.Name = "panel2";
			this.panel2.Size = new Size(5, 5);
			this.panel2.TabIndex = 11;
			this.label2.AutoSize = true;
			this.label2.ForeColor = Color.White;
			this.label2.Location = new Point(24, 151);
			this.label2.Name = "label2";
			this.label2.Size = new Size(106, 13);
			this.label2.TabIndex = 23;
			this.label2.Text = "Dispositivi compatibili";
			this.label1.AutoSize = true;
			this.label1.ForeColor = Color.White;
			this.label1.Location = new Point(303, 88);
			this.label1.Name = "label1";
			this.label1.Size = new Size(35, 13);
			this.label1.TabIndex = 34;
			this.label1.Text = "label1";
			this.label1.Visible = false;
			base.AutoScaleDimensions = new SizeF(6f, 13f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = Color.FromArgb(32, 30, 45);
			base.ClientSize = new Size(523, 349);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.label9);
			base.Controls.Add(this.panel11);
			base.Controls.Add(this.label10);
			base.Controls.Add(this.label6);
			base.Controls.Add(this.panel5);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.panel3);
			base.Controls.Add(this.panel1);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.button2);
			base.Controls.Add(this.button1);
			base.Name = "HumiPressureDiskForm";
			this.Text = "HPD";
			base.Load += new EventHandler(this.HPD_Load);
			this.panel11.ResumeLayout(false);
			this.panel5.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		/// <summary>
		/// Created in HPD_Load; shared by button1_Click and both download handlers.
		/// </summary>
		private WebClient client;

		private Label label3;

		private ProgressBar progressBar1;

		private Button button2;

		private Button button1;

		private Label label9;

		private Panel panel11;

		private Panel panel12;

		private Label label10;

		private Label label6;

		private Panel panel5;

		private Panel panel6;

		private Label label5;

		private Label label4;

		private Panel panel3;

		private Panel panel4;

		private Panel panel1;

		private Panel panel2;

		private Label label2;

		private Label label1;

		/// <summary>
		/// Defaults to Italian; the constructor always overwrites it.
		/// </summary>
		private bool italian = true;

		private IContainer components = null;
	}
}
