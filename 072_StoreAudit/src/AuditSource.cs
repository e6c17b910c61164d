/*
 * Tells import (0) apart from archive (1) with explicitly numbered values.
 */
namespace Store.Audit
{
    public enum AuditSource
    {
        Import = 0,
        Archive = 1
    }
}
