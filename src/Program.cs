using System;
using System.Windows.Forms;

namespace MideNo.Install
{
	public static class Program
	{
		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(Program.CreateForm(args));
		}

		public static Form CreateForm(string[] args)
		{
			bool italian = Array.IndexOf(args, "en") < 0;
			if (Array.IndexOf(args, "rx420") >= 0)
			{
				return new Rx420Form(italian);
			}
			return new HumiPressureDiskForm(italian);
		}
	}
}
