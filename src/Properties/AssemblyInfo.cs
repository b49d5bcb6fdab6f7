using System.Reflection;
using Buildcnt;

// The program's identity comes from SBuildCnt; the build file turns off the attributes that the
// SDK would generate.
[assembly: AssemblyTitle(SBuildCnt.ASSEMBLY_TITLE)]
[assembly: AssemblyCompany(SBuildCnt.ASSEMBLY_COMPANY)]
[assembly: AssemblyProduct(SBuildCnt.ASSEMBLY_PRODUCT)]
[assembly: AssemblyCopyright(SBuildCnt.ASSEMBLY_COPYRIGHT)]
[assembly: AssemblyVersion(SBuildCnt.ASSEMBLY_VERSION)]
[assembly: AssemblyFileVersion(SBuildCnt.ASSEMBLY_VERSION)]
[assembly: AssemblyInformationalVersion(SBuildCnt.ASSEMBLY_VERSION + SBuildCnt.GIT_HASHSUFFIX)]
