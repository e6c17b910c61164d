/*
 * Contracts for choosing an upload handler per DataItem and uploading Hashtables of objects.
 */
namespace DLE.Base
{
	using System;
	public interface IDalResolver
	{
		IDalUpload ResolveDal(DataItem xact);
	}

	public interface IDalUpload
	{
		System.Collections.Hashtable Upload(System.Collections.Hashtable objects);
		Type ResolveType(string AssemblyName, string TypeName);
	}
}
