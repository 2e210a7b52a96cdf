/*
 * Tests for SimGeoText, which writes a SimGeoModelRecord (model, links, layers, elements and geo
 * references) as line-based text and reads it back. One test builds a model that uses every
 * element kind with awkward content (quotes, newlines, tabs, backslashes, extreme doubles). Under
 * a German culture, it checks that writing the read model reproduces the text exactly and that
 * chosen fields come back unchanged. The theory feeds malformed texts to Read and compares the
 * Line of the thrown SimGeoFormatException. There, 0 is expected for the empty file, the missing
 * END and the cases about unknown or reused IDs, an empty loop and a missing geo-referenced
 * vertex.
 */
using System.Globalization;
using GeometryViewer.Model.Geometry.SimGeo;
using Xunit;

namespace Tests.Geometry
{
    /// <summary>
    /// The simgeo text format (records only; building the model needs WPF's Point3D, which does not load on .NET 10)
    /// </summary>
    public class SimGeoTextTests
    {
        private const string Header = "SIMGEO 1\nMODEL 6f9619ff-8b86-d011-b42d-00c04fc964ff 511 63 3 1 \"m\"\nLAYER 1 - 1 FFFFFFFF \"0\"\n";

        /// <summary>
        /// Builds a model with text that needs escaping: a name with quotes, a non-ASCII letter and
        /// a newline, a link path with a space and a backslash, and a layer name with a tab. Layer
        /// 2 has layer 1 as its parent.
        /// </summary>
        private static SimGeoModelRecord FullModel()
        {
            var m = new SimGeoModelRecord
            {
                Id = System.Guid.Parse("0f8fad5b-d9cb-469f-a165-70867728950e"),
                Name = "Haus \"Süd\"\nEG",
                GeometryPermissions = 511,
                LayerPermissions = 7,
                ModelPermissions = 2,
                IsVisible = false,
            };
            m.Links.Add(new SimGeoLinkRecord { ModelId = System.Guid.Parse("7c9e6679-7425-40de-944b-e07fc1f90ae7"), Path = "sub dir\\net work.simgeo" });
            m.Layers.Add(new SimGeoLayerRecord { Id = 1, IsVisible = true, Color = 0xFF102030, Name = "0" });
            m.Layers.Add(new SimGeoLayerRecord { Id = 2, ParentId = 1, IsVisible = false, Color = 0x80FFFFFF, Name = "Tab\there" });

            // Puts every element on layer 2 with the same colour settings, adds it to the model in
            // call order, and returns it so the caller can set further fields.
            SimGeoElementRecord E(SimGeoElementKind kind, ulong id, string name, params ulong[] parts)
            {
                var e = new SimGeoElementRecord { Kind = kind, Id = id, LayerId = 2, Color = 0xFF00FF00, ColorFromParent = true, Name = name };
                e.Parts.AddRange(parts);
                m.Elements.Add(e);
                return e;
            }

            // 0.1 + 0.2, a tiny negative value and a long decimal check that the writer emits
            // doubles that read back exactly.
            E(SimGeoElementKind.Vertex, 10, "a").Values.AddRange(new[] { 0.1 + 0.2, -1e-300, 12345.678901234567 });
            E(SimGeoElementKind.Vertex, 11, "b").Values.AddRange(new[] { 1.0, 0.0, 0.0 });
            E(SimGeoElementKind.Vertex, 12, "c").Values.AddRange(new[] { 0.0, 1.0, 0.0 });
            // Edges name vertex IDs through Parts and the loop names edge IDs, forming the
            // triangle 10-11-12.
            E(SimGeoElementKind.Edge, 20, "", 10, 11);
            E(SimGeoElementKind.Edge, 21, "", 11, 12);
            E(SimGeoElementKind.Edge, 22, "", 12, 10);
            E(SimGeoElementKind.EdgeLoop, 30, "loop", 20, 21, 22);
            E(SimGeoElementKind.Polyline, 31, "line", 20, 21);
            // The face uses loop 30 both as its boundary and as a hole, has orientation -1, and
            // refers to a parent in the linked model.
            var face = E(SimGeoElementKind.Face, 40, "face", 30);
            face.Orientation = -1;
            face.Holes.Add(30);
            face.IsVisible = false;
            face.HasParent = true;
            face.ParentModelId = m.Links[0].ModelId;
            face.ParentGeometryId = 99;
            face.ParentName = "wall \\ 1";
            E(SimGeoElementKind.Volume, 50, "room", 40);
            var proxy = E(SimGeoElementKind.Proxy, 60, "chair", 10);
            // The proxy carries seven values, three positions and three normals of nine numbers
            // each, and one triangle of indices.
            proxy.Values.AddRange(new[] { 1.0, 2.0, 3.0, 0.0, 0.0, 0.70710678118654757, 0.70710678118654757 });
            proxy.Positions.AddRange(new[] { 0.0, 0, 0, 1, 0, 0, 0, 1, 0 });
            proxy.Normals.AddRange(new[] { 0.0, 0, 1, 0, 0, 1, 0, 0, 1 });
            proxy.Indices.AddRange(new[] { 0, 2, 1 });
            // The geo reference points at vertex 11, which exists, so the reference resolves.
            m.GeoReferences.Add(new SimGeoGeoReferenceRecord { VertexId = 11, Longitude = 16.373819, Latitude = 48.208174, Height = -0.5 });
            return m;
        }

        [Fact]
        public void WriteAndRead_RoundTripsEveryRecordIndependentOfCulture()
        {
            // The German culture uses a comma as the decimal separator, so any culture-dependent
            // number formatting or parsing would break the round trip. The previous culture is
            // restored in finally so that later tests are unaffected.
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var text = SimGeoText.Write(FullModel());
                var read = SimGeoText.Read(text);

                // Writing the read model must reproduce the same text character for character,
                // which covers every field without listing each one.
                Assert.Equal(text, SimGeoText.Write(read));

                Assert.Equal("Haus \"Süd\"\nEG", read.Name);
                Assert.False(read.IsVisible);
                Assert.Equal(new[] { 511, 7, 2 }, new[] { read.GeometryPermissions, read.LayerPermissions, read.ModelPermissions });
                Assert.Equal("sub dir\\net work.simgeo", read.Links[0].Path);
                // The first layer has no parent and reads back as null; the second reads back as
                // 1.
                Assert.Null(read.Layers[0].ParentId);
                Assert.Equal(1UL, read.Layers[1].ParentId);
                Assert.Equal(0x80FFFFFFu, read.Layers[1].Color);
                Assert.Equal("Tab\there", read.Layers[1].Name);

                // This is exact equality with no tolerance, so the doubles must survive bit for
                // bit.
                Assert.Equal(new[] { 0.1 + 0.2, -1e-300, 12345.678901234567 }, read.Elements[0].Values);
                var face = read.Elements.Single(x => x.Kind == SimGeoElementKind.Face);
                Assert.Equal((-1, 30UL, 30UL, false), (face.Orientation, face.Parts[0], face.Holes[0], face.IsVisible));
                Assert.True(face.HasParent);
                Assert.Equal((99UL, "wall \\ 1"), (face.ParentGeometryId, face.ParentName));
                Assert.Equal(new ulong[] { 20, 21, 22 }, read.Elements.Single(x => x.Id == 30).Parts);
                var proxy = read.Elements.Single(x => x.Kind == SimGeoElementKind.Proxy);
                Assert.Equal(new[] { 0, 2, 1 }, proxy.Indices);
                Assert.Equal(9, proxy.Normals.Count);
                Assert.Equal(0.70710678118654757, proxy.Values[6]);
                Assert.Equal(-0.5, read.GeoReferences[0].Height);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Theory]
        [InlineData("", 0)] // empty file
        [InlineData("SIMGEOX 1\n", 1)] // not a simgeo file
        [InlineData("SIMGEO 2\n", 1)] // future version
        [InlineData("SIMGEO 1\nLAYER 1 - 1 FFFFFFFF \"0\"\n", 2)] // MODEL missing before content
        [InlineData(Header, 0)] // truncated: END missing
        [InlineData(Header + "END\nV 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\n", 5)] // content after END
        [InlineData(Header + "CIRCLE 5 1\nEND\n", 4)] // unknown record
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 NaN 0\nEND\n", 4)] // not a finite number
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0\nEND\n", 4)] // value missing
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0 7\nEND\n", 4)] // value too many
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"open 0 0 0\nEND\n", 4)] // unterminated text
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" v 0 0 0\nEND\n", 4)] // name not quoted
        [InlineData(Header + "V 5 1 1 FFFFFF 1 - \"\" \"v\" 0 0 0\nEND\n", 4)] // short color
        [InlineData(Header + "V 5 1 2 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nEND\n", 4)] // flag not 0/1
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 abc:1 \"\" \"v\" 0 0 0\nEND\n", 4)] // broken parent reference
        [InlineData(Header + "V 1 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nEND\n", 0)] // id of the layer used again
        [InlineData(Header + "V 5 9 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nEND\n", 0)] // layer missing
        [InlineData(Header + "LAYER 2 7 1 FFFFFFFF \"x\"\nEND\n", 0)] // parent layer missing
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nE 6 1 1 FFFFFFFF 1 - \"\" \"e\" 5 8\nEND\n", 0)] // edge to a missing vertex
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nE 6 1 1 FFFFFFFF 1 - \"\" \"e\" 5 5\nF 7 1 1 FFFFFFFF 1 - \"\" \"f\" 6 1 0\nEND\n", 0)] // face boundary is an edge, not a loop
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nE 6 1 1 FFFFFFFF 1 - \"\" \"e\" 5 5\nL 7 1 1 FFFFFFFF 1 - \"\" \"l\" 1 6\nF 8 1 1 FFFFFFFF 1 - \"\" \"f\" 7 0 0\nEND\n", 7)] // face orientation 0
        [InlineData(Header + "L 7 1 1 FFFFFFFF 1 - \"\" \"l\" 0\nEND\n", 0)] // loop without edges
        [InlineData(Header + "L 7 1 1 FFFFFFFF 1 - \"\" \"l\" -1\nEND\n", 4)] // negative count
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nPROXY 6 1 1 FFFFFFFF 1 - \"\" \"p\" 5 1 1 1 0 0 0 1 1 0 0 0 0 3 0 0 1\nEND\n", 5)] // index beyond the positions
        [InlineData(Header + "V 5 1 1 FFFFFFFF 1 - \"\" \"v\" 0 0 0\nPROXY 6 1 1 FFFFFFFF 1 - \"\" \"p\" 5 1 1 1 0 0 0 1 1 0 0 0 0 2 0 0\nEND\n", 5)] // indices not in triples
        [InlineData(Header + "GEOREF 3 16 48 0\nEND\n", 0)] // geo reference to a missing vertex
        public void Read_RejectsMalformedFiles(string text, int line)
        {
            // Every case must throw SimGeoFormatException, and its Line must equal the expected
            // 1-based line, or 0 for the cases listed in the overview.
            var ex = Assert.Throws<SimGeoFormatException>(() => SimGeoText.Read(text));
            Assert.Equal(line, ex.Line);
        }
    }
}
