/*
 * Reports whether the current thread's principal belongs to the role named "Administrator".
 */
using System.Security.Principal;
using System.Threading;

namespace MarProvider
{
    public class AdaHelper
    {
        public static bool IsAdministrator
        {
            get
            {
                return Thread.CurrentPrincipal.IsInRole("Administrator");
            }
        }
    }
}
