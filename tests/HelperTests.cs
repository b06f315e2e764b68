/*
 * Checks test helpers: ConsoleLogCapture redirecting Console.Out until disposed,
 * DateTimeComparer's tolerance, the DateTime Truncate extension, and ToQueryableCollection over
 * Moq mocks. INamed gives Moq an interface to mock.
 */
using Moq;
using NUnit.Framework;

namespace Briraria.Platform.Testing.Tests
{
    public class HelperTests
    {
        public interface INamed
        {
            string Name { get; }
        }

        [Test]
        public void ConsoleLogCaptureCollectsConsoleOutUntilDisposed()
        {
            var previous = Console.Out;
            using (var capture = new ConsoleLogCapture())
            {
                Console.Write("first");
                Assert.That(capture.Contains("first"));
                // Clear drops the text captured so far, so afterwards only second remains.
                capture.Clear();
                Console.Write("second");
                Assert.That(capture.Contains("first"), Is.False);
                Assert.That(capture.ToString(), Is.EqualTo("second"));
            }

            // Disposing puts back the writer that was current before the capture.
            Assert.That(Console.Out, Is.SameAs(previous));
        }

        [Test]
        public void DateTimeComparerTreatsValuesWithinToleranceAsEqual()
        {
            var comparer = new DateTimeComparer();
            var time = new DateTime(2026, 1, 1, 10, 0, 0);
            // 400 ms and 1300 ms differ by 900 ms and compare equal, while values a full second
            // apart do not, so the tolerance covers 900 ms but not one second.
            Assert.That(comparer.Compare(time.AddMilliseconds(400), time.AddMilliseconds(1300)), Is.Zero);
            Assert.That(comparer.Compare(time, time.AddSeconds(1)), Is.Negative);
            Assert.That(comparer.Compare(time.AddSeconds(2), time), Is.Positive);
        }

        [Test]
        public void TruncateRoundsDownToAMultipleOfTheSpan()
        {
            var time = new DateTime(2026, 1, 1, 10, 17, 45);
            // 10:17:45 with a 15 minute span falls back to 10:15:00; a zero span and
            // DateTime.MaxValue come back unchanged instead of throwing.
            Assert.That(time.Truncate(TimeSpan.FromMinutes(15)), Is.EqualTo(new DateTime(2026, 1, 1, 10, 15, 0)));
            Assert.That(time.Truncate(TimeSpan.Zero), Is.EqualTo(time));
            Assert.That(DateTime.MaxValue.Truncate(TimeSpan.FromDays(1)), Is.EqualTo(DateTime.MaxValue));
        }

        [Test]
        public void ToQueryableCollectionQueriesMockedObjects()
        {
            var mocks = new[] { "a", "b", "c" }.Select(name =>
            {
                var mock = new Mock<INamed>();
                mock.Setup(named => named.Name).Returns(name);
                return mock;
            }).ToList();

            // The mocks' objects are queried, so filtering out b leaves a and c in their order.
            Assert.That(mocks.ToQueryableCollection().Where(named => named.Name != "b").Select(named => named.Name),
                Is.EqualTo(new[] { "a", "c" }));
            // A single mock converts too, giving a one-element queryable.
            Assert.That(mocks[1].ToQueryableCollection().Single().Name, Is.EqualTo("b"));
        }
    }
}
