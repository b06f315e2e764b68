using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Briraria.Platform.Testing
{
    using Briraria.Platform.Metadata;
    using Storage;
    using Storage.Blob;

    /// <summary>
    /// 공급사별 테스트 서비스 설정을 위한 확장 메서드를 제공합니다.
    /// </summary>
    public static class ProviderTypeTestServicesExtensions
    {
        /// <summary>
        /// 테스트 환경을 위한 서비스 컬렉션을 구성합니다.
        /// </summary>
        /// <param name="providerType">데이터베이스 공급자 유형</param>
        /// <param name="configuration">애플리케이션 구성</param>
        /// <param name="instanceType">인스턴스 타입</param>
        /// <param name="serviceType">서비스 타입</param>
        /// <param name="implementationTypeName">구현 타입 이름</param>
        /// <param name="loggerFactory">로거 팩토리</param>
        /// <param name="contextLifetime">컨텍스트 생명주기</param>
        /// <param name="optionsLifetime">옵션 생명주기</param>
        /// <param name="useDbContextPooling">DbContext 풀링 사용 여부</param>
        /// <param name="modelAction">모델 구성 액션</param>
        /// <returns>구성된 서비스 컬렉션</returns>
        /// <exception cref="InvalidOperationException">해당 구현 타입을 찾을 수 없는 경우</exception>
        public static IServiceCollection GetTestServices(
            this HbmProviderType providerType,
            IConfiguration configuration,
            Type instanceType,
            Type serviceType,
            string implementationTypeName = "DataContext",
            ILoggerFactory loggerFactory = null,
            ServiceLifetime contextLifetime = ServiceLifetime.Scoped,
            ServiceLifetime optionsLifetime = ServiceLifetime.Scoped,
            bool useDbContextPooling = true,
            Action<ModelBuilder> modelAction = null)
        {
            
            // Starts from an empty collection, so nothing registered elsewhere is included. Blob
            // options are always added, and the default implementation type name is "DataContext".
            return AddTestServices(providerType,
                new ServiceCollection(),
                configuration,
                instanceType,
                serviceType,
                implementationTypeName,
                loggerFactory,
                contextLifetime,
                optionsLifetime,
                useDbContextPooling,
                addBlobDbOptions:true,
                additionalServiceTypes:null,
                modelAction:modelAction);
        }

        /// <summary>
        /// 기존 서비스 컬렉션에 테스트 서비스를 추가합니다.
        /// </summary>
        /// <param name="providerType">데이터베이스 공급자 유형</param>
        /// <param name="serviceCollection">서비스 컬렉션</param>
        /// <param name="configuration">애플리케이션 구성</param>
        /// <param name="instanceType">인스턴스 타입</param>
        /// <param name="serviceType">서비스 타입</param>
        /// <param name="implementationTypeName">구현 타입 이름</param>
        /// <param name="loggerFactory">로거 팩토리</param>
        /// <param name="contextLifetime">컨텍스트 생명주기</param>
        /// <param name="optionsLifetime">옵션 생명주기</param>
        /// <param name="useDbContextPooling">DbContext 풀링 사용 여부</param>
        /// <param name="addBlobDbOptions">Blob DB 옵션 추가 여부</param>
        /// <param name="additionalServiceTypes">추가 서비스 타입 배열</param>
        /// <param name="modelAction">모델 구성 액션</param>
        /// <param name="optionBuilderAction">옵션 빌더 추가 구성</param>
        /// <returns>테스트 서비스가 추가된 서비스 컬렉션</returns>
        public static IServiceCollection AddTestServices(
            this HbmProviderType providerType,
            IServiceCollection serviceCollection,
            IConfiguration configuration,
            Type instanceType,
            Type serviceType,
            string implementationTypeName = "DataContext",
            ILoggerFactory loggerFactory = null,
            ServiceLifetime contextLifetime = ServiceLifetime.Scoped,
            ServiceLifetime optionsLifetime = ServiceLifetime.Scoped,
            bool useDbContextPooling = true,
            bool addBlobDbOptions = true,
            Type[] additionalServiceTypes = null,
            Action<ModelBuilder> modelAction = null,
            Action<DbContextOptionsBuilder> optionBuilderAction = null)
        {
            
            // The lookup key is built from instanceType's namespace and the vendor. A missing
            // entry gives a null connection string, which then passes to both blob options and the
            // contexts.
            var connectionString = configuration.GetConnectionString($"{instanceType.Namespace}:{providerType}");

            // Set this to false when the caller's collection already configures BlobDbOptions, so
            // the two Configure callbacks do not both run.
            if (addBlobDbOptions)
            {
                serviceCollection.Configure<BlobDbOptions>(options =>
                {
                    options.ProviderType = providerType;
                    options.ConnectionString = connectionString;
                });
            }

            // The implementation must sit in instanceType's assembly, in the same namespace as
            // serviceType, under implementationTypeName. If no type matches, First throws
            // InvalidOperationException. If several match, the first defined one wins.
            var implementationType = instanceType.Assembly.DefinedTypes.First(t => 
                t.Namespace == serviceType.Namespace && t.Name == implementationTypeName);
            
            // Every service type, the main one plus any extras, is mapped to the same
            // implementation. Each one gets its own registration.
            var serviceTypes = new List<Type> { serviceType };
            if (additionalServiceTypes != null)
                serviceTypes.AddRange(additionalServiceTypes);

            foreach (var type in serviceTypes)
            {
                // Pooling ignores contextLifetime and optionsLifetime and caps the pool at 128
                // instances.
                if (useDbContextPooling)
                {
                    serviceCollection.AddDbContextPool(providerType, connectionString, type, implementationType,
                            (serviceProvider, optionsBuilder) =>
                            {
                                // The caller's action runs first, so the logger factory set
                                // afterwards replaces any logger factory the caller configured.
                                optionBuilderAction?.Invoke(optionsBuilder);
                                optionsBuilder.UseLoggerFactory(loggerFactory);
                                // Only the pooled path also writes Information-level logs to the
                                // console.
                                optionsBuilder.LogTo(Console.WriteLine, LogLevel.Information);
                            }, modelAction, 128);
                }
                else
                {
                    serviceCollection.AddDbContext(providerType, connectionString, type, implementationType,
                            (serviceProvider, optionsBuilder) =>
                            {
                                optionBuilderAction?.Invoke(optionsBuilder);
                                optionsBuilder.UseLoggerFactory(loggerFactory);
                            },
                            modelAction, contextLifetime, optionsLifetime);
                }
            }
            
            return serviceCollection;
        }
        
        /// <summary>
        /// 기존 서비스 컬렉션에 테스트 서비스를 추가합니다.
        /// </summary>
        /// <param name="providerType">데이터베이스 공급자 유형</param>
        /// <param name="serviceCollection">서비스 컬렉션</param>
        /// <param name="configuration">애플리케이션 구성</param>
        /// <param name="instanceType">인스턴스 타입</param>
        /// <param name="codeGenerationType">코드 생성 타입</param>
        /// <param name="serviceType">서비스 타입</param>
        /// <param name="implementationTypeName">구현 타입 이름</param>
        /// <param name="loggerFactory">로거 팩토리</param>
        /// <param name="contextLifetime">컨텍스트 생명주기</param>
        /// <param name="optionsLifetime">옵션 생명주기</param>
        /// <param name="useDbContextPooling">DbContext 풀링 사용 여부</param>
        /// <param name="addBlobDbOptions">Blob DB 옵션 추가 여부</param>
        /// <param name="additionalServiceTypes">추가 서비스 타입 배열</param>
        /// <param name="optionBuilderAction">옵션 빌더 추가 구성</param>
        /// <returns>테스트 서비스가 추가된 서비스 컬렉션</returns>
        public static IServiceCollection AddTestServices(
            this HbmProviderType providerType,
            IServiceCollection serviceCollection,
            IConfiguration configuration,
            Type instanceType,
            Type codeGenerationType, Type serviceType,
            string implementationTypeName = "DataContext",
            ILoggerFactory loggerFactory = null,
            ServiceLifetime contextLifetime = ServiceLifetime.Scoped,
            ServiceLifetime optionsLifetime = ServiceLifetime.Scoped,
            bool useDbContextPooling = true,
            bool addBlobDbOptions = true,
            Type[] additionalServiceTypes = null,
            Action<DbContextOptionsBuilder> optionBuilderAction = null)
        {
            
            var connectionString = configuration.GetConnectionString($"{instanceType.Namespace}:{providerType}");

            if (addBlobDbOptions)
            {
                serviceCollection.Configure<BlobDbOptions>(options =>
                {
                    options.ProviderType = providerType;
                    options.ConnectionString = connectionString;
                });
            }

            // Unlike the overload above, the implementation is searched in codeGenerationType's
            // assembly, so generated contexts can live apart from instanceType. The connection
            // string key still uses instanceType's namespace.
            var implementationType = codeGenerationType.Assembly.DefinedTypes.First(t => 
                t.Namespace == serviceType.Namespace && t.Name == implementationTypeName);
            
            var serviceTypes = new List<Type> { serviceType };
            if (additionalServiceTypes != null)
                serviceTypes.AddRange(additionalServiceTypes);

            foreach (var type in serviceTypes)
            {
                if (useDbContextPooling)
                {
                    // No model action is passed here, so the model is built with the provider's
                    // default configuration only.
                    serviceCollection.AddDbContextPool(providerType, connectionString, type, implementationType,
                            (serviceProvider, optionsBuilder) =>
                            {
                                optionBuilderAction?.Invoke(optionsBuilder);
                                optionsBuilder.UseLoggerFactory(loggerFactory);
                            }, null, 128);
                }
                else
                {
                    serviceCollection.AddDbContext(providerType, connectionString, type, implementationType,
                            (serviceProvider, optionsBuilder) =>
                            {
                                optionBuilderAction?.Invoke(optionsBuilder);
                                optionsBuilder.UseLoggerFactory(loggerFactory);
                            }, null, contextLifetime, optionsLifetime);
                }
            }
            
            return serviceCollection;
        }
    }
}
