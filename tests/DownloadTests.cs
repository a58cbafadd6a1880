using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Xunit;

namespace MideNo.Install.Tests
{
	// Makes the stand-in packages and starts stubs/download-server.py on a free loopback port, as the README does.
	public class DownloadServer : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "mideno-packages-" + Guid.NewGuid().ToString("N"));

		private readonly Process server;

		public DownloadServer()
		{
			string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs"));
			Process packages = Process.Start("bash", "\"" + stubs + "/setup/make-packages.sh\" \"" + this.Root + "\"");
			packages.WaitForExit();
			Assert.Equal(0, packages.ExitCode);
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			this.server = Process.Start(new ProcessStartInfo("python3", "\"" + stubs + "/download-server.py\" \"" + this.Root + "\" " + port) { UseShellExecute = false });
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
			WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
		}

		public void Dispose()
		{
			this.server.Kill();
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
				}
			}
			finally
			{
				timer.Dispose();
				File.Move(zip + ".away", zip);
			}
		}
	}
}
