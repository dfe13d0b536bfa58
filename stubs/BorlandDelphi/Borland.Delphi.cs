// Stand-in for the Delphi for .NET runtime (Borland.Delphi.dll): the metaclass base, TObjectHelper,
// the unit attributes, the Text file type and Units.System, as the Delphi IDE expert (003/004) uses them.
using System;
using System.Reflection;

namespace Borland.Delphi
{
	/// <summary>The Delphi metaclass base: each nested Meta/MetaClass sets the type it stands for.</summary>
	public class TClass
	{
		protected internal RuntimeTypeHandle FInstanceTypeHandle;

		public TClass()
		{
		}

		internal TClass(RuntimeTypeHandle handle)
		{
			FInstanceTypeHandle = handle;
		}

		public Type InstanceType
		{
			get { return Type.GetTypeFromHandle(FInstanceTypeHandle); }
		}
	}

	/// <summary>TObject's methods for classes that do not derive from a Delphi TObject.</summary>
	public static class TObjectHelper
	{
		public static void Free(object Self)
		{
			IDisposable disposable = Self as IDisposable;
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		public static TClass ClassType(object Self)
		{
			return new TClass(Self.GetType().TypeHandle);
		}

		public static string ClassName(TClass Self)
		{
			return Self.InstanceType.Name;
		}

		public static bool ClassNameIs(TClass Self, string Name)
		{
			return string.Compare(Self.InstanceType.Name, Name, StringComparison.OrdinalIgnoreCase) == 0;
		}

		public static TClass ClassParent(TClass Self)
		{
			Type parent = Self.InstanceType.BaseType;
			return parent == null ? null : new TClass(parent.TypeHandle);
		}

		public static Type ClassInfo(TClass Self)
		{
			return Self.InstanceType;
		}

		public static bool InheritsFrom(TClass Self, TClass AClass)
		{
			return AClass != null && AClass.InstanceType.IsAssignableFrom(Self.InstanceType);
		}

		public static MemberInfo MethodAddress(TClass Self, string AName)
		{
			return Self.InstanceType.GetMethod(AName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase);
		}

		public static string MethodName(TClass Self, MemberInfo ACode)
		{
			return ACode == null ? "" : ACode.Name;
		}

		public static object FieldAddress(object Self, string AName)
		{
			return Self.GetType().GetField(AName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
		}

		/// <summary>The expert declares no message methods, so every message goes to the default handler, which leaves it as it is.</summary>
		public static void Dispatch(object Self, ref object Message)
		{
		}
	}

	/// <summary>The Delphi text-file type (TextFile); only named as a parameter type.</summary>
	public class Text
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TUnitNameAttribute : Attribute
	{
		public TUnitNameAttribute(string UnitName) { this.UnitName = UnitName; }
		public string UnitName { get; private set; }
	}

	[AttributeUsage(AttributeTargets.All)]
	public sealed class TAliasTypeAttribute : Attribute
	{
		public TAliasTypeAttribute(Type AliasType) { this.AliasType = AliasType; }
		public Type AliasType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class TMethodAttribute : Attribute
	{
		public TMethodAttribute(uint Kind) { this.Kind = Kind; }
		public uint Kind { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class TSetElementTypeAttribute : Attribute
	{
		public TSetElementTypeAttribute(Type ElementType) { this.ElementType = ElementType; }
		public Type ElementType { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Enum)]
	public sealed class TInt32SubrangeAttribute : Attribute
	{
		public TInt32SubrangeAttribute(int Low, int High, Type BaseType) { this.Low = Low; this.High = High; this.BaseType = BaseType; }
		public int Low { get; private set; }
		public int High { get; private set; }
		public Type BaseType { get; private set; }
	}
}

namespace Borland.Delphi.Units
{
	/// <summary>The System unit's class; the unit types run its class constructor first.</summary>
	public class System
	{
	}
}
