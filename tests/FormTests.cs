using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MideNo.Install.Tests
{
	// Each test starts with an empty Application.LocalUserAppDataPath and opens the forms as Program does.
	public class FormTests
	{
		private const string UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\MideNoInstallTest";

		public FormTests()
		{
			ClearDataFolder();
		}

		internal static void ClearDataFolder()
		{
			foreach (string directory in Directory.GetDirectories(Application.LocalUserAppDataPath))
			{
				Directory.Delete(directory, true);
			}
			foreach (string file in Directory.GetFiles(Application.LocalUserAppDataPath))
			{
				File.Delete(file);
			}
		}

		internal static Form Open(params string[] args)
		{
			Form form = Program.CreateForm(args);
			form.Show();
			Application.DoEvents();
			return form;
		}

		internal static void PumpUntil(Func<bool> done)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (!done() && watch.Elapsed < TimeSpan.FromSeconds(30))
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		private static void ListInstalled(string displayName)
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(UninstallKey))
			{
				key.SetValue("DisplayName", displayName);
			}
		}

		private static void Unlist()
		{
			Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
		}

		[Fact]
		public void CheckInstalledFindsDisplayNameIgnoringCase()
		{
			Assert.False(Helper.checkInstalled("MideNo Test Product"));
			try
			{
				ListInstalled("MIDENO test PRODUCT");
				Assert.True(Helper.checkInstalled("MideNo Test Product"));
				Assert.False(Helper.checkInstalled("MideNo Test"));
			}
			finally
			{
				Unlist();
			}
		}

		[Theory]
		[InlineData("Premi download per cominciare", "Installa")]
		[InlineData("Press download to get started", "Install", "rx420", "en")]
		public void OpenedFormShowsStartTextInItsLanguage(string status, string install, params string[] args)
		{
			using (Form form = Open(args))
			{
				Assert.Equal(status, form.Controls["label3"].Text);
				Assert.Equal(install, form.Controls["button2"].Text);
				Assert.False(form.Controls["button2"].Visible);
				Assert.True(form.Controls["button1"].Enabled);
			}
		}

		[Theory]
		[InlineData("PressureDisk", "Program already installed", "en")]
		[InlineData("RX420", "Programma già installato", "rx420")]
		public void InstalledProductDisablesBothButtons(string product, string text, params string[] args)
		{
			try
			{
				ListInstalled(product);
				using (Form form = Open(args))
				{
					Assert.Equal(text, form.Controls["label1"].Text);
					Assert.True(form.Controls["label1"].Visible);
					Assert.False(form.Controls["button1"].Enabled);
					Assert.False(form.Controls["button2"].Enabled);
				}
			}
			finally
			{
				Unlist();
			}
		}
	}
}
