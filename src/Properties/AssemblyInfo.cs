using System.Reflection;

[assembly: AssemblyTitle(ThisAssembly.Name)]
[assembly: AssemblyProduct(ThisAssembly.Name)]
[assembly: AssemblyCompany(ThisAssembly.CompanyName)]
[assembly: AssemblyCopyright(ThisAssembly.Copyright)]
[assembly: AssemblyVersion(ThisAssembly.Version)]
[assembly: AssemblyFileVersion(ThisAssembly.Version)]
