/*
 * Implements IBlobApiProcessorFactory with an empty class, since that interface declares no
 * members.
 */
namespace Briraria.Platform.Storage.Blob.BlobApiProcessors
{
    public class BlobApiProcessorFactory : IBlobApiProcessorFactory
    {
    }
}
