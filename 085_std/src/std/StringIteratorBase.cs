/*
 * Native iterator-base struct whose only member, copy assignment, hands both pointers to
 * Module1.avj.
 */
using Microsoft.VisualC;
using System.Runtime.CompilerServices;

namespace std
{
    [NativeCppClass]
    [DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    internal struct StringIteratorBase
    {
        [SpecialName]
        public unsafe static void CopyAssign(StringIteratorBase* a, StringIteratorBase* b)
        {
            Module1.avj(a, b);
        }
    }
}
