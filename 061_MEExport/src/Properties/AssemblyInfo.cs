using System.Reflection;
using System.Resources;

[assembly: AssemblyTitle("MEExport")]
[assembly: AssemblyProduct("MEExport")]
// CMain reads AppResources for en-US only, without falling back: the neutral resources are en-US.
[assembly: NeutralResourcesLanguage("en-US")]
