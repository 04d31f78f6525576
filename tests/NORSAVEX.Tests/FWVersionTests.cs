using System;
using NORSAVEX.Model;
using Xunit;

namespace NORSAVEX.Tests
{
    public class FWVersionTests
    {
        [Fact]
        public void VersionsCompareByNumbersThenOptional()
        {
            var installed = new FWVersion(new Version(1, 0, 0, 9));
            var packaged = new FWVersion(new Version(1, 2, 0, 0));

            Assert.True(installed.CompareTo(packaged) < 0);
            Assert.True(packaged.CompareTo(installed) > 0);
            Assert.Equal(0, packaged.CompareTo(new FWVersion(new Version(1, 2, 0, 0))));
            // The second argument breaks ties between equal numbers.
            Assert.True(new FWVersion(new Version(1, 2, 0, 0), 1).CompareTo(packaged) > 0);
            Assert.False(new FWVersion(new Version(0, 0, 0, 0)).IsVaild);
        }
    }
}
