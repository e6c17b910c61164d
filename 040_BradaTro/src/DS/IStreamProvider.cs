/*
 * Hands out new streams, optionally with a size, which the caller finishes by committing or
 * rolling back.
 */
using System.IO;

/*----------------------------------------------------------------*/
namespace BradaTro.DS
/*----------------------------------------------------------------*/
{

public interface IStreamProvider
{
	Stream GetNewStream();
	Stream GetNewStream(int size);
	void CommitStream (Stream stream);
	void RollbackStream (Stream stream);
}

}
