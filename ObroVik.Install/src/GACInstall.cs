using System;
using AssemblyCache = GacStandIn.AssemblyCache;
using UninstallDisposition = GacStandIn.UninstallDisposition;

namespace ObroVik.Install
{
	/// <summary>
	/// The global assembly cache with traced references: every add-in that installs a shared
	/// assembly adds its own reference (its file path), and the assembly leaves the cache only when
	/// the last reference is removed. Errors are thrown to the caller.
	/// </summary>
	public class GACInstall
	{
		/// <summary>
		/// True when the assembly with this display name is in the cache.
		/// </summary>
		public static bool IsInstalled(string assemblyName)
		{
			return AssemblyCache.QueryAssemblyInfo(assemblyName) != null;
		}

		/// <summary>
		/// Copies the assembly into the cache, or adds only the reference when it is already there.
		/// </summary>
		public static void AddAssemblyToCache(string assemblyPath, string reference)
		{
			AssemblyCache.InstallAssembly(assemblyPath, reference);
		}

		/// <summary>
		/// The number of references that still hold the assembly (0 when it is not in the cache).
		/// </summary>
		public static int GetReferenceCount(string assemblyName)
		{
			return AssemblyCache.EnumInstallReferences(assemblyName).Length;
		}

		/// <summary>
		/// Drops this reference; the cache deletes the assembly when no reference is left.
		/// </summary>
		public static void RemoveAssemblyFromCache(string assemblyName, string reference)
		{
			UninstallDisposition disposition = AssemblyCache.UninstallAssembly(assemblyName, reference);
			if(disposition == UninstallDisposition.ReferenceNotFound)
				throw new InvalidOperationException("The assembly '" + assemblyName + "' is not held in the cache by the reference '" + reference + "'.");
		}
	}
}
