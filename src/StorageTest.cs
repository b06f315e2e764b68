/*
 * NUnit fixture that loads appsettings.json and the optional development file into a configuration
 * root when constructed; its one-time setup and teardown hooks do nothing yet.
 */
using Microsoft.Extensions.Configuration;
using NUnit.Framework;

namespace Briraria.Platform.Testing
{
    using Microsoft.EntityFrameworkCore;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Localization;
    using Metadata;
    
    public class StorageTest
    {
        private readonly IConfigurationRoot _configuration;

        public StorageTest()
        {
            _configuration = new ConfigurationBuilder()
                .AddJsonFile("appsettings.json")
                .AddJsonFile("appsettings.Development.json", optional: true)
                .Build();
        }

        [OneTimeSetUp]
        public void OneTimeSetUp()
        {
        }

        [OneTimeTearDown]
        public void OneTimeTearDown()
        {
        }
    }
}
