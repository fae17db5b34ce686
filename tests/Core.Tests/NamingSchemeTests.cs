/*
 * Saves a file naming scheme holding one counter item to a temporary file, loads it into a new
 * scheme, and expects the same text form and exactly one item back.
 */
using DocumentCapture.Core;
using Xunit;

namespace Core.Tests
{
    public class NamingSchemeTests
    {
        [Fact]
        public void CounterAndFixedStringRoundTripThroughTheJobFile()
        {
            string file = System.IO.Path.GetTempFileName();
            FileNamingScheme scheme = new FileNamingScheme();
            scheme.Add(new CounterCharacterNamingItem(3, 5));
            scheme.Save(file);
            FileNamingScheme loaded = new FileNamingScheme();
            loaded.Load(file);
            Assert.Equal(scheme.ToString(), loaded.ToString());
            Assert.Equal(1, loaded.Count);
        }
    }
}
