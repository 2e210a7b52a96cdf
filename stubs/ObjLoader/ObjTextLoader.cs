// Stand-in for the outside library ObjLoader: the OBJ text parser.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ObjLoader.Loader.Loaders
{
    /// <summary>
    /// Reads v, vn, f (v, v/vt, v//vn, v/vt/vn; negative indices count back from the last element read) and g/o
    /// (groups). Other statements (texture coordinates, materials) are skipped.
    /// </summary>
    internal class ObjTextLoader : IObjLoader
    {
        private static readonly char[] separators = { ' ', '\t' };

        public LoadResult Load(Stream lineStream)
        {
            var result = new LoadResult();
            Group group = null;
            var reader = new StreamReader(lineStream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var tokens = Tokens(line);
                if (tokens.Length == 0)
                    continue;
                var rest = tokens.Skip(1).ToArray();
                switch (tokens[0])
                {
                    case "v":
                        result.Vertices.Add(new Vertex(Number(rest, 0), Number(rest, 1), Number(rest, 2)));
                        break;
                    case "vn":
                        result.Normals.Add(new Normal(Number(rest, 0), Number(rest, 1), Number(rest, 2)));
                        break;
                    case "f":
                        if (group == null)
                            group = AddGroup(result);
                        var face = new Face();
                        foreach (var corner in rest)
                            face.Add(ParseCorner(corner, result));
                        group.Faces.Add(face);
                        break;
                    case "g":
                    case "o":
                        group = AddGroup(result);
                        break;
                }
            }
            return result;
        }

        private static string[] Tokens(string line)
        {
            int comment = line.IndexOf('#');
            if (comment >= 0)
                line = line.Substring(0, comment);
            return line.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        private static Group AddGroup(LoadResult result)
        {
            var group = new Group();
            result.Groups.Add(group);
            return group;
        }

        private static float Number(string[] values, int index)
        {
            if (index >= values.Length)
                throw new FormatException("Missing coordinate in OBJ statement");
            return float.Parse(values[index], NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Parses "v", "v/vt", "v//vn" or "v/vt/vn" into 1-based vertex and normal indices (0 for a normal that is not given).
        /// </summary>
        private static FaceVertex ParseCorner(string corner, LoadResult result)
        {
            var parts = corner.Split('/');
            int vertex = Index(parts[0], result.Vertices.Count);
            int normal = parts.Length > 2 ? Index(parts[2], result.Normals.Count) : 0;
            return new FaceVertex(vertex, normal);
        }

        /// <summary>
        /// A negative index counts back from the elements read so far: -1 is the last one.
        /// </summary>
        private static int Index(string value, int count)
        {
            if (value.Length == 0)
                return 0;
            int index = int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            return index < 0 ? count + index + 1 : index;
        }
    }
}
