using System.Reflection;

[assembly: AssemblyTitle("ObroVik .NET Delphi IDE expert")]
[assembly: AssemblyVersion("2.7.0.0")]
