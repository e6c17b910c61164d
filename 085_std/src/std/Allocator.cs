/*
 * Empty native allocator struct whose copy assignment does nothing, so assigning one allocator to
 * another changes no state.
 */
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

namespace std
{
    [DebugInfoInPDB]
    [Microsoft.VisualC.MiscellaneousBits(64)]
    [NativeCppClass]
    internal struct Allocator
    {
        [SpecialName]
        public static unsafe void CopyAssign(Allocator* a, Allocator* b)
        {
        }
    }
}
