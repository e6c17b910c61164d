/*
 * Three scrubber modes numbered from zero: Normal 0, Print 1, NoImages 2.
 */
namespace BradaTro.Web.Code
{
    //====================================================================================================
    public enum ScrubberMode
    {
        Normal = 0,
        Print,
        NoImages
    }
}//BradaTro.Web.Code
