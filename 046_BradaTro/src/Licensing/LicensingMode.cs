/*
 * Defines three licensing modes, numbered from zero in declared order.
 */
namespace BradaTro.Licensing
{
    public enum LicensingMode
    {
        /// <summary>
        /// This is value zero, so an unassigned LicensingMode reads as Full.
        /// </summary>
        Full,
        Evaluation,
        Expired
    }
}
