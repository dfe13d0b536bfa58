// Start of the Delphi IDE stand-in (stubs/BorlandStudio/Ide.cs). It registers the template generator as
// the installer would, loads the expert and calls its IDERegister as the IDE does at start-up, then runs
// the actions given on the command line, in order:
//   BorlandStudio.exe [--expert <dll>] [wizard <n>] [open <file.bdsproj>] [set <Option>=<value>]
//                     [menu <item name>] [notify <OTAFileNotification>] [close]
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Borland.Studio.ToolsAPI;

namespace BorlandStudio
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			if (ComStandIn.Com.GetTypeFromProgID("OBDELIXUtils.TemplateGenerator") == null)
				new ComStandIn.RegistrationServices().RegisterAssembly(Assembly.Load("TemplateGenerator"), AssemblyRegistrationFlags.SetCodeBase);
			Ide ide = new Ide();
			int i = 0;
			string expert = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObroVik.DorbeTro.dll");
			if (args.Length > 1 && args[0] == "--expert")
			{
				expert = args[1];
				i = 2;
			}
			try
			{
				ide.LoadExpert(expert);
			}
			catch (Exception e)
			{
				Console.WriteLine("Error: " + e.Message);
				return 1;
			}
			foreach (string message in ide.Splash.Messages)
				Console.WriteLine("Splash: " + message);
			foreach (PluginImage entry in ide.About.Entries)
				Console.WriteLine("About: " + entry.Title + " (bitmap " + entry.BitmapSize.Width + "x" + entry.BitmapSize.Height + ")");
			for (int n = 0; n < ide.Wizards.Items.Count; n++)
			{
				GalleryItem item = ide.Wizards.Items[n];
				Console.WriteLine("Gallery " + n + ": " + item.Category + "\\" + item.Name + " [" + item.IDString + ", " + item.Personality + ", glyph " + item.GlyphSize.Width + "x" + item.GlyphSize.Height + "]");
			}
			int errors = 0;
			for (; i < args.Length; i++)
			{
				try
				{
					Run(ide, args[i], i + 1 < args.Length ? args[i + 1] : "", ref i);
				}
				catch (Exception e)
				{
					Console.WriteLine("Error: " + e.Message);
					errors++;
				}
			}
			foreach (MenuItem item in ide.Menu.Items)
				Console.WriteLine("Menu: " + item.Name + " \"" + item.Text + "\"" + (item.Enabled ? "" : " (disabled)"));
			Project project = ide.Modules.MainProjectGroup == null ? null : (Project)ide.Modules.MainProjectGroup.ActiveProject;
			if (project != null)
			{
				Console.WriteLine("Active project: " + project.FileName + " -> " + project.TargetName);
				Console.WriteLine("References: " + string.Join(", ", project.GetReferences()));
				foreach (string file in project.Files)
					Console.WriteLine("Unit: " + file);
			}
			return errors == 0 ? 0 : 1;
		}

		private static void Run(Ide ide, string action, string argument, ref int i)
		{
			Project project = ide.Modules.MainProjectGroup == null ? null : (Project)ide.Modules.MainProjectGroup.ActiveProject;
			switch (action)
			{
				case "wizard":
					i++;
					ide.Wizards.Items[int.Parse(argument)].Wizard.Execute();
					break;
				case "open":
					i++;
					ide.OpenProject(argument);
					break;
				case "set":
					i++;
					string[] option = argument.Split(new char[] { '=' }, 2);
					project.Options[option[0]] = option[1];
					project.Save(false, true);
					break;
				case "menu":
					i++;
					MenuItem item = (MenuItem)ide.Menu.GetMenuItem(argument);
					Console.WriteLine(item.Click() ? "Clicked " + argument : argument + " is disabled");
					break;
				case "notify":
					i++;
					ide.Service.Notify((OTAFileNotification)Enum.Parse(typeof(OTAFileNotification), argument), project == null ? "" : project.FileName);
					break;
				case "close":
					project.Close(true);
					break;
				default:
					throw new ArgumentException("Unknown action " + action + ".");
			}
		}
	}
}
