/*
 * Converts a SimGeoModelRecord to and from a line-based text form, and rejects any text that does
 * not match that form. Write builds the whole text in one StringBuilder in a fixed order: the
 * header, the MODEL record, then all links, layers, elements and geo references, and finally END.
 * Its formatters use invariant culture so the text reads back the same on any machine. Read
 * tokenizes each line and lets a TokenReader consume the tokens field by field; it demands that
 * every token is used, so a record with missing or extra values fails with its 1-based line
 * number. References between records are checked by Validate only after the whole file is read,
 * and file-level errors use line number 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace GeometryViewer.Model.Geometry.SimGeo
{
    /// <summary>
    /// Reads and writes the simgeo text format. One record per line, values separated by blanks, texts in double quotes
    /// (with \" \\ \n \r \t escapes), numbers in invariant culture:
    /// <code>
    /// SIMGEO 1
    /// MODEL id geometryPermissions layerPermissions modelPermissions visible "name"
    /// LINK modelId "relative path"
    /// LAYER id parentId|- visible AARRGGBB "name"
    /// kind id layerId visible AARRGGBB colorFromParent parentModelId:parentId|- "parentName" "name" data...
    /// GEOREF vertexId longitude latitude height
    /// END
    /// </code>
    /// with kind and data: V x y z; E vertex vertex; L count edges...; P count edges...; F boundary orientation count holes...;
    /// VOL count faces...; PROXY vertex sx sy sz qx qy qz qw count x y z... count x y z... count indices...
    /// </summary>
    public static class SimGeoText
    {
        /// <summary>
        /// The first word of every simgeo file
        /// </summary>
        public const string Magic = "SIMGEO";

        /// <summary>
        /// The version written by <see cref="Write"/>
        /// </summary>
        public const int Version = 1;

        /// <summary>
        /// Maps each element kind to its record keyword. Write looks kinds up here, and Read
        /// searches the table backwards by value, so a kind missing from it can be neither written
        /// nor read.
        /// </summary>
        private static readonly Dictionary<SimGeoElementKind, string> kindNames = new Dictionary<SimGeoElementKind, string>
        {
            { SimGeoElementKind.Vertex, "V" },
            { SimGeoElementKind.Edge, "E" },
            { SimGeoElementKind.EdgeLoop, "L" },
            { SimGeoElementKind.Polyline, "P" },
            { SimGeoElementKind.Face, "F" },
            { SimGeoElementKind.Volume, "VOL" },
            { SimGeoElementKind.Proxy, "PROXY" },
        };

        #region Write

        /// <summary>
        /// Writes a model record as text
        /// </summary>
        /// <returns>The text of the file</returns>
        public static string Write(SimGeoModelRecord model)
        {
            // Lines end with a bare \n; Read also accepts \r\n.
            var sb = new StringBuilder();
            // Header line, for example SIMGEO 1; Read rejects any other version number.
            sb.Append(Magic).Append(' ').Append(Version.ToString(CultureInfo.InvariantCulture)).Append('\n');
            // Model and link ids use the hyphenated Guid format "D", which Read parses back with
            // Guid.TryParse.
            sb.Append("MODEL ").Append(model.Id.ToString("D")).Append(' ')
                .Append(Int(model.GeometryPermissions)).Append(' ').Append(Int(model.LayerPermissions)).Append(' ')
                .Append(Int(model.ModelPermissions)).Append(' ').Append(Bool(model.IsVisible)).Append(' ')
                .Append(Quote(model.Name)).Append('\n');

            // Each link path is quoted, so blanks and quotes in it survive the round trip.
            foreach (var link in model.Links)
                sb.Append("LINK ").Append(link.ModelId.ToString("D")).Append(' ').Append(Quote(link.Path)).Append('\n');

            // Layers are written in list order, and Read keeps that order. This matters because
            // Validate requires each parent layer to appear before its children.
            foreach (var layer in model.Layers)
                sb.Append("LAYER ").Append(ULong(layer.Id)).Append(' ')
                    .Append(layer.ParentId.HasValue ? ULong(layer.ParentId.Value) : "-").Append(' ')
                    .Append(Bool(layer.IsVisible)).Append(' ').Append(Color(layer.Color)).Append(' ')
                    .Append(Quote(layer.Name)).Append('\n');

            foreach (var e in model.Elements)
            {
                // Every element line starts with the common fields in the order ReadElement reads
                // them. Without a parent, the reference is written as "-" and the parent name as
                // an empty quoted text; with one, it is modelGuid:geometryId.
                sb.Append(kindNames[e.Kind]).Append(' ').Append(ULong(e.Id)).Append(' ').Append(ULong(e.LayerId)).Append(' ')
                    .Append(Bool(e.IsVisible)).Append(' ').Append(Color(e.Color)).Append(' ').Append(Bool(e.ColorFromParent)).Append(' ')
                    .Append(e.HasParent ? e.ParentModelId.ToString("D") + ":" + ULong(e.ParentGeometryId) : "-").Append(' ')
                    .Append(Quote(e.HasParent ? e.ParentName : "")).Append(' ')
                    .Append(Quote(e.Name));

                // Fixed-size data is written without a count, and variable-size data is prefixed
                // by its count, mirroring the loops in ReadElement.
                switch (e.Kind)
                {
                    case SimGeoElementKind.Vertex:
                        // Only the first three values are written; Read expects exactly x y z.
                        AppendValues(sb, e.Values.Take(3));
                        break;
                    case SimGeoElementKind.Edge:
                        AppendIds(sb, e.Parts.Take(2));
                        break;
                    case SimGeoElementKind.EdgeLoop:
                    case SimGeoElementKind.Polyline:
                    case SimGeoElementKind.Volume:
                        // The count comes first so ReadElement knows how many ids follow.
                        sb.Append(' ').Append(Int(e.Parts.Count));
                        AppendIds(sb, e.Parts);
                        break;
                    case SimGeoElementKind.Face:
                        // Only the first part, the boundary loop, is written; the orientation, the
                        // hole count and the holes follow.
                        AppendIds(sb, e.Parts.Take(1));
                        sb.Append(' ').Append(Int(e.Orientation));
                        sb.Append(' ').Append(Int(e.Holes.Count));
                        AppendIds(sb, e.Holes);
                        break;
                    case SimGeoElementKind.Proxy:
                        // The vertex id comes first, then seven values, then the mesh lists.
                        AppendIds(sb, e.Parts.Take(1));
                        AppendValues(sb, e.Values.Take(7));
                        // Positions and normals are flat x y z lists, so the count is in triples:
                        // six doubles give a count of 2, and ReadElement reads count*3 values
                        // back.
                        sb.Append(' ').Append(Int(e.Positions.Count / 3));
                        AppendValues(sb, e.Positions);
                        sb.Append(' ').Append(Int(e.Normals.Count / 3));
                        AppendValues(sb, e.Normals);
                        // Indices are counted singly, not in triples. Read requires the count to
                        // be a multiple of 3 and each index to be below the position count.
                        sb.Append(' ').Append(Int(e.Indices.Count));
                        foreach (var i in e.Indices)
                            sb.Append(' ').Append(Int(i));
                        break;
                }
                sb.Append('\n');
            }

            // Geo references come last, but because Validate runs after reading, their place in
            // the file does not matter to Read.
            foreach (var gr in model.GeoReferences)
                sb.Append("GEOREF ").Append(ULong(gr.VertexId)).Append(' ').Append(Double(gr.Longitude)).Append(' ')
                    .Append(Double(gr.Latitude)).Append(' ').Append(Double(gr.Height)).Append('\n');

            // Read requires this record; a text cut off before it is rejected as incomplete.
            sb.Append("END\n");
            return sb.ToString();
        }

        /// <summary>
        /// Each value is preceded by a blank, so callers append directly after the previous field.
        /// </summary>
        private static void AppendValues(StringBuilder sb, IEnumerable<double> values)
        {
            foreach (var v in values)
                sb.Append(' ').Append(Double(v));
        }

        private static void AppendIds(StringBuilder sb, IEnumerable<ulong> ids)
        {
            foreach (var id in ids)
                sb.Append(' ').Append(ULong(id));
        }

        /// <summary>
        /// Invariant culture keeps group separators and localized signs out of the numbers.
        /// </summary>
        private static string Int(int v) => v.ToString(CultureInfo.InvariantCulture);
        private static string ULong(ulong v) => v.ToString(CultureInfo.InvariantCulture);
        /// <summary>
        /// Booleans are written as 1 and 0, the only words Bool in TokenReader accepts.
        /// </summary>
        private static string Bool(bool v) => v ? "1" : "0";
        /// <summary>
        /// The round-trip format "R" keeps enough digits for the parsed double to match the written
        /// one.
        /// </summary>
        private static string Double(double v) => v.ToString("R", CultureInfo.InvariantCulture);
        /// <summary>
        /// Eight upper-case hex digits with leading zeros, so 0x00FF0000 becomes 00FF0000; Color in
        /// TokenReader requires exactly eight.
        /// </summary>
        private static string Color(uint argb) => argb.ToString("X8", CultureInfo.InvariantCulture);

        /// <summary>
        /// Wraps text in quotes and escapes exactly the characters Tokenize decodes; a null text
        /// becomes an empty quoted text. For example, a"b becomes "a\"b".
        /// </summary>
        private static string Quote(string text)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in text ?? "")
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    // Newlines must be escaped because Read splits the file into lines before
                    // tokenizing.
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.Append('"').ToString();
        }

        #endregion

        #region Read

        /// <summary>
        /// Reads the text of a simgeo file and checks that all references between its records are valid
        /// </summary>
        /// <exception cref="SimGeoFormatException">When the text is not a valid simgeo file</exception>
        public static SimGeoModelRecord Read(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            // \r\n is normalized before splitting; a stray \r left at a line end counts as
            // whitespace for Tokenize and is skipped.
            var lines = text.Replace("\r\n", "\n").Split('\n');
            SimGeoModelRecord model = null;
            // These flags track progress through the fixed sequence of header, MODEL, other
            // records and END.
            bool headerRead = false, ended = false;

            for (int li = 0; li < lines.Length; li++)
            {
                int lineNumber = li + 1;
                var tokens = Tokenize(lines[li], lineNumber);
                // Blank and whitespace-only lines are skipped anywhere, including before the
                // header and the empty last piece after Write's final \n.
                if (tokens.Count == 0)
                    continue;

                // Only blank lines may follow END.
                if (ended)
                    throw new SimGeoFormatException(lineNumber, "content after END");

                var reader = new TokenReader(tokens, lineNumber);
                // The keyword must be an unquoted word, so a line starting with a quoted text
                // fails here.
                var keyword = reader.Word();

                // The first non-blank line must hold exactly the magic word and the supported
                // version, with nothing after them.
                if (!headerRead)
                {
                    if (keyword != Magic)
                        throw new SimGeoFormatException(lineNumber, "not a simgeo file");
                    int version = reader.Int();
                    if (version != Version)
                        throw new SimGeoFormatException(lineNumber, "unsupported version " + version.ToString(CultureInfo.InvariantCulture));
                    reader.End();
                    headerRead = true;
                    continue;
                }

                // Makes sure model is set before the cases below dereference it; an END before
                // MODEL also fails here.
                if (model == null && keyword != "MODEL")
                    throw new SimGeoFormatException(lineNumber, "MODEL expected");

                switch (keyword)
                {
                    case "MODEL":
                        if (model != null)
                            throw new SimGeoFormatException(lineNumber, "second MODEL record");
                        // The object initializer evaluates the reads in the order written, which
                        // matches the field order of Write.
                        model = new SimGeoModelRecord
                        {
                            Id = reader.Guid(),
                            GeometryPermissions = reader.Int(),
                            LayerPermissions = reader.Int(),
                            ModelPermissions = reader.Int(),
                            IsVisible = reader.Bool(),
                            Name = reader.Text(),
                        };
                        break;
                    case "LINK":
                        model.Links.Add(new SimGeoLinkRecord { ModelId = reader.Guid(), Path = reader.Text() });
                        break;
                    case "LAYER":
                        model.Layers.Add(new SimGeoLayerRecord
                        {
                            Id = reader.ULong(),
                            ParentId = reader.OptionalULong(),
                            IsVisible = reader.Bool(),
                            Color = reader.Color(),
                            Name = reader.Text(),
                        });
                        break;
                    case "GEOREF":
                        model.GeoReferences.Add(new SimGeoGeoReferenceRecord
                        {
                            VertexId = reader.ULong(),
                            Longitude = reader.Double(),
                            Latitude = reader.Double(),
                            Height = reader.Double(),
                        });
                        break;
                    case "END":
                        ended = true;
                        break;
                    default:
                        // Reverse lookup by keyword, which is case-sensitive. When nothing
                        // matches, FirstOrDefault returns a default pair whose Value is null,
                        // which marks an unknown record.
                        var kind = kindNames.FirstOrDefault(x => x.Value == keyword);
                        if (kind.Value == null)
                            throw new SimGeoFormatException(lineNumber, "unknown record " + keyword);
                        model.Elements.Add(ReadElement(kind.Key, reader, lineNumber));
                        break;
                }
                // Rejects leftover tokens on every record, for example END x or a vertex with four
                // coordinates.
                reader.End();
            }

            if (!headerRead)
                throw new SimGeoFormatException(0, "empty file");
            if (model == null)
                throw new SimGeoFormatException(0, "MODEL record missing");
            if (!ended)
                throw new SimGeoFormatException(0, "END record missing (file incomplete)");

            // Cross-record checks need every record, so they run last, and the model is returned
            // only if they pass.
            Validate(model);
            return model;
        }

        /// <summary>
        /// Reads the common element fields in the order Write emits them, then the data for the
        /// kind. It checks only what a single line can show and leaves references between records
        /// to Validate.
        /// </summary>
        private static SimGeoElementRecord ReadElement(SimGeoElementKind kind, TokenReader reader, int lineNumber)
        {
            var e = new SimGeoElementRecord
            {
                Kind = kind,
                Id = reader.ULong(),
                LayerId = reader.ULong(),
                IsVisible = reader.Bool(),
                Color = reader.Color(),
                ColorFromParent = reader.Bool(),
            };

            // The parent reference is one word: either "-" or modelGuid:id.
            var parent = reader.Word();
            if (parent != "-")
            {
                var parts = parent.Split(':');
                // Exactly one colon is allowed, and the id part accepts digits only, with no sign
                // or blanks.
                if (parts.Length != 2 || !System.Guid.TryParse(parts[0], out var parentModel) ||
                    !ulong.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var parentId))
                    throw new SimGeoFormatException(lineNumber, "invalid parent reference " + parent);
                e.HasParent = true;
                e.ParentModelId = parentModel;
                e.ParentGeometryId = parentId;
            }
            // The parent name is read even without a parent, because Write always emits a quoted
            // text there.
            e.ParentName = reader.Text();
            e.Name = reader.Text();

            switch (kind)
            {
                case SimGeoElementKind.Vertex:
                    for (int i = 0; i < 3; i++) e.Values.Add(reader.Double());
                    break;
                case SimGeoElementKind.Edge:
                    e.Parts.Add(reader.ULong());
                    e.Parts.Add(reader.ULong());
                    break;
                case SimGeoElementKind.EdgeLoop:
                case SimGeoElementKind.Polyline:
                case SimGeoElementKind.Volume:
                    {
                        // Count rejects negative numbers; a count of zero yields an empty list,
                        // which Validate then judges by kind.
                        int count = reader.Count();
                        for (int i = 0; i < count; i++) e.Parts.Add(reader.ULong());
                        break;
                    }
                case SimGeoElementKind.Face:
                    {
                        // Parts[0] holds the boundary loop, and Validate indexes it directly.
                        e.Parts.Add(reader.ULong());
                        e.Orientation = reader.Int();
                        // Only 1 and -1 are accepted, so 0 or 2 fail here.
                        if (e.Orientation != 1 && e.Orientation != -1)
                            throw new SimGeoFormatException(lineNumber, "face orientation must be 1 or -1");
                        int count = reader.Count();
                        for (int i = 0; i < count; i++) e.Holes.Add(reader.ULong());
                        break;
                    }
                case SimGeoElementKind.Proxy:
                    {
                        e.Parts.Add(reader.ULong());
                        for (int i = 0; i < 7; i++) e.Values.Add(reader.Double());
                        // positions is the number of points and the loop reads three doubles per
                        // point, so a count of 2 reads six values.
                        int positions = reader.Count();
                        for (int i = 0; i < positions * 3; i++) e.Positions.Add(reader.Double());
                        int normals = reader.Count();
                        for (int i = 0; i < normals * 3; i++) e.Normals.Add(reader.Double());
                        int indices = reader.Count();
                        for (int i = 0; i < indices; i++)
                        {
                            int index = reader.Int();
                            // Each index must name one of the positions read above; with 4
                            // positions, the valid range is 0 to 3.
                            if (index < 0 || index >= positions)
                                throw new SimGeoFormatException(lineNumber, "proxy index out of range");
                            e.Indices.Add(index);
                        }
                        // Checked after the loop, so an index count of 6 passes and 5 fails.
                        if (indices % 3 != 0)
                            throw new SimGeoFormatException(lineNumber, "proxy indices must form triangles");
                        break;
                    }
            }
            return e;
        }

        /// <summary>
        /// Checks ids and references: ids are unique, layers form a tree, every element refers to existing elements of the right kind
        /// </summary>
        private static void Validate(SimGeoModelRecord model)
        {
            // One id set is shared by layers and elements, so a layer and an element may not have
            // the same id either.
            var ids = new HashSet<ulong>();
            var layers = new Dictionary<ulong, SimGeoLayerRecord>();
            foreach (var l in model.Layers)
            {
                if (!ids.Add(l.Id))
                    throw new SimGeoFormatException(0, "duplicate id " + l.Id.ToString(CultureInfo.InvariantCulture));
                layers.Add(l.Id, l);
            }
            foreach (var l in model.Layers)
            {
                // Parents must come before their children, which also rules out cycles
                if (l.ParentId.HasValue)
                {
                    // IndexOf compares list positions. A parent that appears later than its child
                    // fails with the same message as a missing parent.
                    if (!layers.TryGetValue(l.ParentId.Value, out var parent) || model.Layers.IndexOf(parent) > model.Layers.IndexOf(l))
                        throw new SimGeoFormatException(0, string.Format(CultureInfo.InvariantCulture, "layer {0}: parent layer {1} missing", l.Id, l.ParentId.Value));
                }
            }

            // Built in the same pass that checks uniqueness, so all element ids are known before
            // any reference is resolved, and elements may refer to elements further down the file.
            var elements = new Dictionary<ulong, SimGeoElementRecord>();
            foreach (var e in model.Elements)
            {
                if (!ids.Add(e.Id))
                    throw new SimGeoFormatException(0, "duplicate id " + e.Id.ToString(CultureInfo.InvariantCulture));
                elements.Add(e.Id, e);
                if (!layers.ContainsKey(e.LayerId))
                    throw new SimGeoFormatException(0, string.Format(CultureInfo.InvariantCulture, "element {0}: layer {1} missing", e.Id, e.LayerId));
            }

            // Fails when the id is absent or names an element of another kind, for example an edge
            // whose part is a face.
            void Expect(SimGeoElementRecord owner, ulong id, SimGeoElementKind kind)
            {
                if (!elements.TryGetValue(id, out var part) || part.Kind != kind)
                    throw new SimGeoFormatException(0, string.Format(CultureInfo.InvariantCulture, "element {0}: {1} {2} missing", owner.Id, kind, id));
            }

            // Vertices have no references of their own and match no case.
            foreach (var e in model.Elements)
            {
                switch (e.Kind)
                {
                    case SimGeoElementKind.Edge:
                        e.Parts.ForEach(x => Expect(e, x, SimGeoElementKind.Vertex));
                        break;
                    case SimGeoElementKind.EdgeLoop:
                    case SimGeoElementKind.Polyline:
                        // Edge loops and polylines need at least one edge; every edge must exist
                        // and be of kind Edge.
                        if (e.Parts.Count == 0)
                            throw new SimGeoFormatException(0, string.Format(CultureInfo.InvariantCulture, "element {0}: no edges", e.Id));
                        e.Parts.ForEach(x => Expect(e, x, SimGeoElementKind.Edge));
                        break;
                    case SimGeoElementKind.Face:
                        // The boundary and each hole must be edge loops.
                        Expect(e, e.Parts[0], SimGeoElementKind.EdgeLoop);
                        e.Holes.ForEach(x => Expect(e, x, SimGeoElementKind.EdgeLoop));
                        break;
                    case SimGeoElementKind.Volume:
                        e.Parts.ForEach(x => Expect(e, x, SimGeoElementKind.Face));
                        break;
                    case SimGeoElementKind.Proxy:
                        // A proxy must be attached to an existing vertex.
                        Expect(e, e.Parts[0], SimGeoElementKind.Vertex);
                        break;
                }
            }

            foreach (var gr in model.GeoReferences)
            {
                // Each geo reference must target an element of kind Vertex.
                if (!elements.TryGetValue(gr.VertexId, out var v) || v.Kind != SimGeoElementKind.Vertex)
                    throw new SimGeoFormatException(0, string.Format(CultureInfo.InvariantCulture, "geo reference: vertex {0} missing", gr.VertexId));
            }
        }

        /// <summary>
        /// Splits a line into words and quoted texts. Quoted texts are returned without quotes, marked as text.
        /// </summary>
        private static List<(string value, bool isText)> Tokenize(string line, int lineNumber)
        {
            var tokens = new List<(string, bool)>();
            int i = 0;
            while (i < line.Length)
            {
                // Whitespace between tokens is skipped, while whitespace inside quotes is kept.
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                    continue;
                }

                // A quote starts a text only at the beginning of a token; a quote inside a word
                // such as ab"c stays part of that word.
                if (line[i] == '"')
                {
                    var sb = new StringBuilder();
                    i++;
                    bool closed = false;
                    while (i < line.Length)
                    {
                        // i already points past c, so an escape reads the following character.
                        char c = line[i++];
                        if (c == '"') { closed = true; break; }
                        if (c == '\\')
                        {
                            // A backslash at the end of the line leaves closed false, which is
                            // then reported as an unterminated text.
                            if (i >= line.Length)
                                break;
                            char esc = line[i++];
                            switch (esc)
                            {
                                case 'n': sb.Append('\n'); break;
                                case 'r': sb.Append('\r'); break;
                                case 't': sb.Append('\t'); break;
                                case '"': sb.Append('"'); break;
                                case '\\': sb.Append('\\'); break;
                                // The accepted escapes are exactly those that Quote produces.
                                default: throw new SimGeoFormatException(lineNumber, "unknown escape \\" + esc);
                            }
                        }
                        else
                            sb.Append(c);
                    }
                    if (!closed)
                        throw new SimGeoFormatException(lineNumber, "unterminated text");
                    // The isText flag keeps a quoted "1" apart from the word 1, so Word and Text
                    // can each reject the other.
                    tokens.Add((sb.ToString(), true));
                }
                else
                {
                    int start = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i]))
                        i++;
                    tokens.Add((line.Substring(start, i - start), false));
                }
            }
            return tokens;
        }

        /// <summary>
        /// A cursor over one line's tokens. Each typed method consumes one token and throws with
        /// the line number on a mismatch, and End checks that nothing is left.
        /// </summary>
        private class TokenReader
        {
            private readonly List<(string value, bool isText)> tokens;
            private readonly int line;
            private int position;

            public TokenReader(List<(string, bool)> tokens, int line)
            {
                this.tokens = tokens;
                this.line = line;
            }

            private (string value, bool isText) Next(string what)
            {
                // Running out of tokens reports what was expected, for example "text expected".
                if (position >= tokens.Count)
                    throw new SimGeoFormatException(line, what + " expected");
                return tokens[position++];
            }

            public string Word()
            {
                var t = Next("value");
                if (t.isText)
                    throw new SimGeoFormatException(line, "value expected instead of text");
                return t.value;
            }

            public string Text()
            {
                var t = Next("text");
                if (!t.isText)
                    throw new SimGeoFormatException(line, "quoted text expected instead of " + t.value);
                return t.value;
            }

            public int Int()
            {
                var w = Word();
                // Only an optional leading sign and digits are accepted: "+1" and "-1" pass, "1.0"
                // fails.
                if (!int.TryParse(w, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var v))
                    throw new SimGeoFormatException(line, "integer expected instead of " + w);
                return v;
            }

            public int Count()
            {
                // Used for list lengths, where a negative value has no meaning.
                var v = Int();
                if (v < 0)
                    throw new SimGeoFormatException(line, "negative count");
                return v;
            }

            public ulong ULong()
            {
                var w = Word();
                // Digits only, so "-1" or "+5" are rejected as ids.
                if (!ulong.TryParse(w, NumberStyles.None, CultureInfo.InvariantCulture, out var v))
                    throw new SimGeoFormatException(line, "id expected instead of " + w);
                return v;
            }

            public ulong? OptionalULong()
            {
                // Only an unquoted "-" means no value; a quoted "-" falls through to ULong and
                // fails as a text.
                if (position < tokens.Count && !tokens[position].isText && tokens[position].value == "-")
                {
                    position++;
                    return null;
                }
                return ULong();
            }

            public double Double()
            {
                var w = Word();
                // NumberStyles.Float allows a sign, a decimal point and an exponent, as in 1.5E-3;
                // NaN and infinities are rejected.
                if (!double.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) || double.IsNaN(v) || double.IsInfinity(v))
                    throw new SimGeoFormatException(line, "number expected instead of " + w);
                return v;
            }

            public bool Bool()
            {
                var w = Word();
                if (w == "1") return true;
                if (w == "0") return false;
                throw new SimGeoFormatException(line, "0 or 1 expected instead of " + w);
            }

            public uint Color()
            {
                var w = Word();
                // Exactly eight hex digits without a 0x prefix, as in FF00FF00; the length check
                // also rejects a shorter value such as FF.
                if (w.Length != 8 || !uint.TryParse(w, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var v))
                    throw new SimGeoFormatException(line, "color AARRGGBB expected instead of " + w);
                return v;
            }

            public Guid Guid()
            {
                var w = Word();
                // The type is qualified with System because inside this class the name Guid refers
                // to this method.
                if (!System.Guid.TryParse(w, out var v))
                    throw new SimGeoFormatException(line, "id expected instead of " + w);
                return v;
            }

            public void End()
            {
                // Reports the first leftover token.
                if (position < tokens.Count)
                    throw new SimGeoFormatException(line, "unexpected " + tokens[position].value);
            }
        }

        #endregion
    }
}
