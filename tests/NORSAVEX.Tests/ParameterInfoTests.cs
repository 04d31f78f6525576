/*
 * Checks that ParameterInfo matches its switches whatever their letter case, and that -skipcheck
 * alone sets none of the silent, force, auto and check flags.
 */
using NORSAVEX.Model;
using Xunit;

namespace NORSAVEX.Tests
{
    public class ParameterInfoTests
    {
        [Fact]
        public void SwitchesAreReadInAnyLetterCase()
        {
            var info = new ParameterInfo(new[] { "-SILENT", "-Force", "-aUto", "-CHECK", "-skipcheck" });
            Assert.True(info.IsSilentMode);
            Assert.True(info.IsFoceAll);
            Assert.True(info.IsAutoInstall);
            Assert.True(info.IsCheckVersion);

            var none = new ParameterInfo(new[] { "-skipcheck" });
            Assert.False(none.IsSilentMode || none.IsFoceAll || none.IsAutoInstall || none.IsCheckVersion);
        }
    }
}
