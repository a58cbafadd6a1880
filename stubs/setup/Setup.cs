// Stand-in for a product's Windows Installer package (setup.msi), which cannot run here.
// Built by make-packages.sh; when run it prints the folder it installs from and writes installed.txt beside itself.
using System;
using System.IO;
using System.Reflection;

namespace MideNo.Install.Stubs
{
	public static class Setup
	{
		public static void Main()
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(Assembly.GetEntryAssembly().Location));
			Console.WriteLine("Stand-in setup: installing from " + folder);
			File.WriteAllText(Path.Combine(folder, "installed.txt"), folder + Environment.NewLine);
		}
	}
}
