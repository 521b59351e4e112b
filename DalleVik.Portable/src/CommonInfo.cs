using System.Reflection;
using System.Runtime.InteropServices;

[assembly:AssemblyTitle("DalleVik.Portable")]
[assembly:AssemblyDescription("DalleVik.Portable")]
[assembly:AssemblyCompany("Galdetra")]
[assembly:AssemblyProduct("DalleVik")]
[assembly:AssemblyCopyright("Copyright © 2016 Galdetra")]
[assembly:AssemblyTrademark("")]

[assembly:ComVisible(false)]
[assembly:AssemblyVersion("4.0.2.0")]
[assembly:AssemblyFileVersion("1.3.3.3")]
