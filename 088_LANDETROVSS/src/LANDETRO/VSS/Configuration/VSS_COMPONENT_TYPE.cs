namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// Component types of the VSS writer metadata (values as in the Windows VSS API).
    /// </summary>
    public enum VSS_COMPONENT_TYPE
    {
        VSS_CT_UNDEFINED = 0,
        VSS_CT_DATABASE = 1,
        VSS_CT_FILEGROUP = 2
    }
}
