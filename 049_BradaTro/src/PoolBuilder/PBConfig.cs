/*
 * Console entry point that returns at once without doing any work.
 */
using System;

namespace BradaTro.PoolBuilder
{
	class PBConfig
	{
		[MTAThread]
		static void Main(string[] args)		
		{
			return;
		}
	}
}
