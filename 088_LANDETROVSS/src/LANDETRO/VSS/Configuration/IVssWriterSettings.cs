using System.Collections.Generic;

namespace LANDETRO.VSS.Configuration
{
    /// <summary>
    /// Implemented by each product part that registers what the VSS writer backs up: its
    /// components and the files left out. section is the product's registry section ("" or null
    /// for all).
    /// </summary>
    public interface IVssWriterSettings
    {
        List<Component> GetComponents(string section);

        List<ExcludeFile> GetExcludeFiles(string section);
    }
}
