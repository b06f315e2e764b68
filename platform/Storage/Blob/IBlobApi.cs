/*
 * The service contract that BlobApi implements and hosts resolve; it declares no members.
 */
namespace Briraria.Platform.Storage.Blob
{
    public interface IBlobApi
    {
    }
}
