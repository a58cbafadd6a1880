using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Xunit;

namespace MideNo.Install.Tests
{
	// Makes the stand-in packages and starts stubs/download-server.py on a free loopback port, as the README does.
	public class DownloadServer : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "mideno-packages-" + Guid.NewGuid().ToString("N"));

		public readonly WebProxy Proxy;

		public readonly WebProxy NoLengthProxy;

		private readonly Process server;

		private readonly Process noLengthServer;

		public DownloadServer()
		{
			Process packages = Process.Start("bash", "\"" + Stubs + "/setup/make-packages.sh\" \"" + this.Root + "\"");
			packages.WaitForExit();
			Assert.Equal(0, packages.ExitCode);
			X509Certificate standIn = X509Certificate.CreateFromCertFile(Path.Combine(this.Root, "cert.pem"));
			ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => certificate.Equals(standIn);
			this.server = this.Start("", out this.Proxy);
			this.noLengthServer = this.Start(" nolength", out this.NoLengthProxy);
			WebRequest.DefaultWebProxy = this.Proxy;
		}

		private static readonly string Stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));

		private Process Start(string options, out WebProxy proxy)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			Process started = Process.Start(new ProcessStartInfo("python3", "\"" + Stubs + "/download-server.py\" \"" + this.Root + "\" " + port + options) { UseShellExecute = false });
			FormTests.PumpUntil(delegate()
			{
				try
				{
					new TcpClient("127.0.0.1", port).Close();
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			});
			proxy = new WebProxy("http://127.0.0.1:" + port);
			return started;
		}

		public void Dispose()
		{
			this.server.Kill();
			this.noLengthServer.Kill();
			Directory.Delete(this.Root, true);
		}
	}

	public class DownloadTests : IClassFixture<DownloadServer>
	{
		private readonly DownloadServer server;

		public DownloadTests(DownloadServer server)
		{
			this.server = server;
			FormTests.ClearDataFolder();
		}

		[Theory]
		[InlineData("HumiPressureDisk", "Download completato")]
		[InlineData("rx420", "Download completed", "rx420", "en")]
		public void DownloadInstallThenReopenSeesExtractedPackage(string package, string completed, params string[] args)
		{
			using (Form form = FormTests.Open(args))
			{
				((Button)form.Controls["button1"]).PerformClick();
				Assert.False(form.Controls["button1"].Enabled);
				FormTests.PumpUntil(() => form.Controls["label3"].Text == completed);
				Assert.Equal(completed, form.Controls["label3"].Text);
				Assert.True(File.Exists(Path.Combine(Application.LocalUserAppDataPath, package + ".zip")));
				Assert.Equal(100, ((ProgressBar)form.Controls["progressBar1"]).Value);
				Assert.True(form.Controls["button2"].Visible);
				((Button)form.Controls["button2"]).PerformClick();
				string installed = Path.Combine(Application.LocalUserAppDataPath, package + "/installed.txt");
				FormTests.PumpUntil(() => File.Exists(installed));
				Assert.True(File.Exists(installed));
				Assert.False(form.Controls["button2"].Enabled);
			}
			using (Form again = FormTests.Open(args))
			{
				Assert.Equal(completed, again.Controls["label3"].Text);
				Assert.False(again.Controls["button1"].Enabled);
				Assert.True(again.Controls["button2"].Visible);
			}
		}

		[Theory]
		[InlineData("HumiPressureDisk", "en")]
		[InlineData("rx420", "rx420", "en")]
		public void MissingPackageReportsDownloadFailed(string package, params string[] args)
		{
			string zip = Path.Combine(this.server.Root, "Installer/" + package + ".zip");
			File.Move(zip, zip + ".away");
			Timer timer = new Timer { Interval = 100 };
			bool boxShown = false;
			try
			{
				using (Form form = FormTests.Open(args))
				{
					timer.Tick += delegate
					{
						foreach (Form open in Application.OpenForms)
						{
							if (open != form)
							{
								boxShown = true;
								open.Close();
								return;
							}
						}
					};
					timer.Start();
					((Button)form.Controls["button1"]).PerformClick();
					FormTests.PumpUntil(() => boxShown);
					Assert.Equal("Download failed", form.Controls["label3"].Text);
					Assert.True(boxShown);
					Assert.True(form.Controls["button1"].Enabled);
				}
			}
			finally
			{
				timer.Dispose();
				File.Move(zip + ".away", zip);
			}
		}

		[Theory]
		[InlineData("Download completato")]
		[InlineData("Download completed", "rx420", "en")]
		public void UnknownLengthDownloadShowsNoNegativePercent(string completed, params string[] args)
		{
			WebRequest.DefaultWebProxy = this.server.NoLengthProxy;
			List<string> shown = new List<string>();
			try
			{
				using (Form form = FormTests.Open(args))
				{
					form.Controls["label3"].TextChanged += delegate { shown.Add(form.Controls["label3"].Text); };
					((Button)form.Controls["button1"]).PerformClick();
					FormTests.PumpUntil(() => form.Controls["label3"].Text == completed);
					Assert.Equal(completed, form.Controls["label3"].Text);
					Assert.DoesNotContain(shown, text => text.Contains("-"));
				}
			}
			finally
			{
				WebRequest.DefaultWebProxy = this.server.Proxy;
			}
		}
	}
}
