// ReSharper disable InconsistentNaming

namespace Buildcnt
{
    /// <summary>
    /// Holds only compile-time string constants for assembly metadata and has no instance state, so
    /// nothing needs an instance of it.
    /// </summary>
    internal struct SBuildCnt
    {
        public const string ASSEMBLY_VERSION   = "8.1.1.17";
        public const string ASSEMBLY_COMPANY   = "CYTEREN GmbH";
        public const string ASSEMBLY_COPYRIGHT = "Copyright CYTEREN GmbH";
        public const string ASSEMBLY_PRODUCT   = "CYTEREN";
        public const string ASSEMBLY_TITLE     = "CYTEREN";
        public const string GIT_HASHSUFFIX     = "";
    }
}
