using System;
using Lannetra.Components.GlobalInterfaces.Standard.DMS;
using Xunit;

namespace Tests.GlobalInterfaces
{
    public class DocumentIdentifierTests
    {
        [Fact]
        public void ToStringAndParseRoundTrip()
        {
            var id = new DocumentIdentifier("4711", "Rechnung");
            Assert.Equal("4711\tRechnung", id.ToString());
            var parsed = DocumentIdentifier.Parse(id.ToString());
            Assert.True(parsed == id);
            Assert.Equal(id.GetHashCode(), parsed.GetHashCode());
            Assert.False(parsed == new DocumentIdentifier("4711", "Angebot"));
        }

        [Fact]
        public void ParseRefusesTextWithoutExactlyTwoFields()
        {
            Assert.Throws<FormatException>(() => DocumentIdentifier.Parse("4711"));
            Assert.Throws<FormatException>(() => DocumentIdentifier.Parse("a\tb\tc"));
        }
    }
}
