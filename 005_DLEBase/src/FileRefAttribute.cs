/*
 * Marks fields that SerializationSelectorHelper records and remaps as file names.
 */
namespace DLE.Base
{
	using System;
	
	[AttributeUsage(AttributeTargets.Field)]
	public class FileRefAttribute : Attribute
	{
		public FileRefAttribute() : base()
		{
		}
	}
}
