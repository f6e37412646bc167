/*
 * Checks that the shared factory returns null, without throwing, for a name it cannot create.
 */
using NovelGeneralFactoryNS;
using Xunit;

namespace NovelQcSPECTSysSpatialResolutionActivity.Tests
{
    public class NovelGeneralFactoryTests
    {
        [Fact]
        public void NameThatNoPlugInHolds_GivesNull()
        {
            Assert.Null(NovelGeneralFactory.Instance().CreateObject("NoSuchActivity"));
        }
    }
}
