/*
 * Implements IBlobApi by keeping the BlobDbOptions and processor factory supplied by dependency
 * injection; the options value is read once, when the instance is built.
 */
using Briraria.Platform.Storage.Blob.BlobApiProcessors;
using Microsoft.Extensions.Options;

namespace Briraria.Platform.Storage.Blob
{
    public class BlobApi : IBlobApi
    {
        private readonly BlobDbOptions _options;
        private readonly IBlobApiProcessorFactory _processorFactory;

        public BlobApi(IOptions<BlobDbOptions> options, IBlobApiProcessorFactory processorFactory)
        {
            _options = options.Value;
            _processorFactory = processorFactory;
        }
    }
}
