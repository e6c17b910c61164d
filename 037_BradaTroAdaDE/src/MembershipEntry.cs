/*
 * Internal value type pairing a timestamp with a boolean flag.
 */
using System;
namespace BradaTro.Ada.DE {
internal struct MembershipEntry {
	internal DateTime timeStamp;
	internal bool b;
}
}
