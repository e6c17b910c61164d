using System.Reflection;
using System.Resources;

[assembly: AssemblyTitle("MA2Export")]
[assembly: AssemblyProduct("MA2Export")]
// CMain reads AppResources for en-US only, without falling back: the neutral resources are en-US.
[assembly: NeutralResourcesLanguage("en-US")]
