using GeometryViewer;
using System.IO;
using Xunit;

namespace Tests.Viewer
{
    /// <summary>
    /// The resource table used while a geometry file is loaded outside of a project ("update merge"):
    /// the loaded file is resource 0, linked files get the following indices, files are compared by path.
    /// </summary>
    public class DummyComponentGeometryExchangeTests
    {
        [Fact]
        public void ResourceIndices_FollowTheOrderOfTheFiles()
        {
            var exchange = new DummyComponentGeometryExchange(new FileInfo("/tmp/viewer/model.simgeo"));

            Assert.Equal(0, exchange.GetResourceFileIndex(new FileInfo("/tmp/viewer/model.simgeo")));
            Assert.Equal(-1, exchange.GetResourceFileIndex(new FileInfo("/tmp/viewer/linked.simgeo")));
            Assert.False(exchange.ResourceFileExists(new FileInfo("/tmp/viewer/linked.simgeo")));

            Assert.Equal(1, exchange.AddResourceFile(new FileInfo("/tmp/viewer/linked.simgeo")));
            Assert.Equal(1, exchange.AddResourceFile(new FileInfo("/tmp/viewer/../viewer/linked.simgeo")));
            Assert.True(exchange.ResourceFileExists(new FileInfo("/tmp/viewer/linked.simgeo")));

            Assert.Equal("model.simgeo", exchange.GetFileFromResourceIndex(0).Name);
            Assert.Equal("linked.simgeo", exchange.GetFileFromResourceIndex(1).Name);
            Assert.Null(exchange.GetFileFromResourceIndex(2));
            Assert.Null(exchange.GetFileFromResourceIndex(-1));
        }
    }
}
