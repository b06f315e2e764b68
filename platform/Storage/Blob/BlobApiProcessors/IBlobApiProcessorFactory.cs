/*
 * The contract BlobApi takes in its constructor; it declares no members.
 */
namespace Briraria.Platform.Storage.Blob.BlobApiProcessors
{
    public interface IBlobApiProcessorFactory
    {
    }
}
