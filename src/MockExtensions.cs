/*
 * Wraps the object of one mock, or the objects of several mocks, in an in-memory IQueryable. Code
 * that queries a collection can then be given mocked items.
 */
using System.Collections.Generic;
using System.Linq;
using Moq;

namespace Briraria.Platform.Testing
{
    public static class MockExtensions
    {
        public static IQueryable<T> ToQueryableCollection<T>(this Mock<T> mock) where T : class
        {
            return new List<T>() { mock.Object }.AsQueryable();
        }

        public static IQueryable<T> ToQueryableCollection<T>(this IEnumerable<Mock<T>> mock) where T : class
        {
            return new List<T>(mock.Select(m => m.Object)).AsQueryable();
        }
    }
}
