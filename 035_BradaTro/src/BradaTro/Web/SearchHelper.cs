using ML.NS;
using BradaTro.Web;
using System.Web.UI;

namespace BradaTro.Web
{
    /// <summary>
    /// Summary description for SearchHelper
    /// </summary>
    public class SearchHelper
    {
        /// <summary>
        /// Holds no state and has only a parameterless constructor, so it can be created anywhere
        /// without setup.
        /// </summary>
        public SearchHelper()
        {
        }
    }
}
