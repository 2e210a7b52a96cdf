using System.Text;
using ObjLoader.Loader.Loaders;
using Xunit;

namespace Tests.Stubs
{
    /// <summary>
    /// The OBJ reading that the Wavefront importer rests on: 1-based corner indices into the vertex and normal lists.
    /// </summary>
    public class ObjLoaderTests
    {
        private static LoadResult Load(string text)
        {
            return new ObjLoaderFactory().Create(null).Load(new MemoryStream(Encoding.ASCII.GetBytes(text)));
        }

        [Fact]
        public void Load_ReadsCornerFormsAndGroups()
        {
            var result = Load(
                "mtllib house.mtl\n" +
                "v 0 0 0\nv 1.5 0 0\nv 1 1 0 # comment\nv 0 1 0\n" +
                "vt 0 0\nvt 1 1\n" +
                "vn 0 0 1\nvn 0 0 -1\n" +
                "f 1//1 2//1 3//1\n" +
                "g second\nusemtl roof\n" +
                "f 1/1/2 2/2/2 3/1/2 4/2/2\n" +
                "f 1 2 3\n");

            Assert.Equal(4, result.Vertices.Count);
            Assert.Equal(1.5f, result.Vertices[1].X);
            Assert.Equal(-1f, result.Normals[1].Z);
            Assert.Equal(2, result.Groups.Count);

            var triangle = result.Groups[0].Faces.Single();
            Assert.Equal(3, triangle.Count);
            Assert.Equal((2, 1), (triangle[1].VertexIndex, triangle[1].NormalIndex));

            var quad = result.Groups[1].Faces[0];
            Assert.Equal(4, quad.Count);
            Assert.Equal((4, 2), (quad[3].VertexIndex, quad[3].NormalIndex));
            Assert.Equal((3, 0), (result.Groups[1].Faces[1][2].VertexIndex, result.Groups[1].Faces[1][2].NormalIndex));
        }

        [Fact]
        public void Load_ResolvesNegativeIndicesAgainstElementsReadSoFar()
        {
            var result = Load(
                "v 0 0 0\nv 1 0 0\nv 1 1 0\nvn 0 0 1\n" +
                "f -3//-1 -2//-1 -1//-1\n" +
                "v 5 5 5\n" +
                "f -1//1 -2//1 -3//1\n");

            var first = result.Groups[0].Faces[0];
            Assert.Equal(new[] { 1, 2, 3 }, Enumerable.Range(0, 3).Select(i => first[i].VertexIndex));
            Assert.Equal(1, first[0].NormalIndex);
            var second = result.Groups[0].Faces[1];
            Assert.Equal(new[] { 4, 3, 2 }, Enumerable.Range(0, 3).Select(i => second[i].VertexIndex));
        }
    }
}
