using Briraria.Platform.Metadata;

namespace Briraria.Platform.Storage.Blob
{
    /// <summary>
    /// The engine and database the blob API works against.
    /// </summary>
    public class BlobDbOptions
    {
        public HbmProviderType ProviderType { get; set; }

        public string ConnectionString { get; set; }
    }
}
