using System;
using Borland.Studio.ToolsAPI;

namespace ADXOTAUtils.Units
{
	/// <summary>
	/// Getters for the IDE services. Each asks BorlandIDE and gives null when the IDE does not offer
	/// the service.
	/// </summary>
	public static class ADXOTAUtils
	{
		public static IOTASplashScreenService GetSplashScreenService()
		{
			return BorlandIDE.GetService(typeof(IOTASplashScreenService)) as IOTASplashScreenService;
		}

		public static IOTAAboutBoxService GetAboutBoxService()
		{
			return BorlandIDE.GetService(typeof(IOTAAboutBoxService)) as IOTAAboutBoxService;
		}

		public static IOTAWizardService GetWizardService()
		{
			return BorlandIDE.GetService(typeof(IOTAWizardService)) as IOTAWizardService;
		}

		public static IOTAMainMenuService GetMainMenuService()
		{
			return BorlandIDE.GetService(typeof(IOTAMainMenuService)) as IOTAMainMenuService;
		}

		public static IOTAService GetService()
		{
			return BorlandIDE.GetService(typeof(IOTAService)) as IOTAService;
		}

		public static IOTAModuleServices GetModuleServices()
		{
			return BorlandIDE.GetService(typeof(IOTAModuleServices)) as IOTAModuleServices;
		}

		public static IOTAGalleryCategoryManager GetGalleryCategoryManager()
		{
			return BorlandIDE.GetService(typeof(IOTAGalleryCategoryManager)) as IOTAGalleryCategoryManager;
		}

		/// <summary>The .NET side of a project, or null for no project or one of another personality.</summary>
		public static IOTADotNetProject GetDotNetProject(IOTAProject project)
		{
			if (project == null)
			{
				return null;
			}
			return project.GetService(typeof(IOTADotNetProject)) as IOTADotNetProject;
		}

		/// <summary>The active project of the main project group, or null.</summary>
		public static IOTAProject GetActiveProject()
		{
			IOTAModuleServices moduleServices = GetModuleServices();
			IOTAProjectGroup projectGroup = moduleServices != null ? moduleServices.MainProjectGroup : null;
			return projectGroup != null ? projectGroup.ActiveProject : null;
		}
	}
}
