using ParameterStructure.Values;
using SIMULTAN.Project.ProjectUtils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace SIMULTAN.Project.ManagedData
{
    /// <summary>
    /// Reads and writes value field files (extensions mvdxf and mvdxfp): an XML document with one element per value field
    /// (table, function or big table) holding its id, name, units and data
    /// </summary>
    public static class ValueFieldFileIO
    {
        internal const string RootName = "ValueFields";

        /// <summary>
        /// Writes value fields into a file
        /// </summary>
        /// <param name="file">The file (replaced when it exists)</param>
        /// <param name="fields">The value fields</param>
        public static void Save(FileInfo file, IEnumerable<MultiValue> fields)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));
            if (fields == null) throw new ArgumentNullException(nameof(fields));

            XmlFileIO.Write(file, ToXml(fields));
        }

        /// <summary>
        /// The XML of value fields
        /// </summary>
        internal static XElement ToXml(IEnumerable<MultiValue> fields)
        {
            return new XElement(RootName, fields.Where(x => x != null).Select(ToXml));
        }

        /// <summary>
        /// Reads value fields from their XML; the fields keep their ids and global ids
        /// </summary>
        internal static List<MultiValue> FromXml(XElement root)
        {
            return root.Elements().Select(FieldFromXml).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Reads the value fields of a file. The fields keep the ids and global ids they were saved with.
        /// </summary>
        /// <returns>The value fields, not yet in any factory</returns>
        /// <exception cref="ProjectIOException">The file is missing or no value field file</exception>
        public static List<MultiValue> Load(FileInfo file)
        {
            var root = XmlFileIO.Read(file, RootName);
            try
            {
                return FromXml(root);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                throw new ProjectIOException(file.FullName, e.Message, ProjectErrCode.ERR_ON_FILE_OPEN, false, e);
            }
        }

        /// <summary>
        /// Reads the value fields of a file and adds them to a factory. A field keeps its id unless the id is taken in the
        /// factory already.
        /// </summary>
        /// <returns>The fields by the id they had in the file</returns>
        public static Dictionary<long, MultiValue> LoadInto(FileInfo file, MultiValueFactory factory)
        {
            return AddTo(Load(file), factory);
        }

        /// <summary>
        /// Adds value fields read from a file to a factory. A field keeps its id unless the id is taken in the factory already.
        /// </summary>
        /// <returns>The fields by the id they had in the file</returns>
        internal static Dictionary<long, MultiValue> AddTo(IEnumerable<MultiValue> fields, MultiValueFactory factory)
        {
            var result = new Dictionary<long, MultiValue>();
            foreach (var field in fields)
            {
                var fileId = field.ID;
                factory.Add(field);
                result[fileId] = field;
            }
            return result;
        }

        private static XElement ToXml(MultiValue field)
        {
            var element = new XElement(field.MVType.ToString(),
                new XAttribute("Id", field.ID),
                new XAttribute("GlobalId", field.GlobalID),
                new XAttribute("Name", field.Name ?? string.Empty),
                new XAttribute("UnitX", field.MVUnitX ?? string.Empty),
                new XAttribute("UnitY", field.MVUnitY ?? string.Empty),
                new XAttribute("UnitZ", field.MVUnitZ ?? string.Empty));

            if (field is MultiValueTable table)
            {
                var values = new List<double>();
                for (int z = 0; z < table.Count(2); z++)
                    for (int y = 0; y < table.Count(1); y++)
                        for (int x = 0; x < table.Count(0); x++)
                            values.Add(table[x, y, z]);

                element.Add(new XAttribute("CanInterpolate", table.CanInterpolate),
                    new XElement("X", XmlFileIO.ToText(table.XAxis)),
                    new XElement("Y", XmlFileIO.ToText(table.YAxis)),
                    new XElement("Z", XmlFileIO.ToText(table.ZAxis)),
                    new XElement("Values", XmlFileIO.ToText(values)));
            }
            else if (field is MultiValueFunction function)
            {
                element.Add(new XAttribute("MinX", XmlFileIO.ToText(function.MinX)),
                    new XAttribute("MinY", XmlFileIO.ToText(function.MinY)),
                    new XAttribute("MaxX", XmlFileIO.ToText(function.MaxX)),
                    new XAttribute("MaxY", XmlFileIO.ToText(function.MaxY)),
                    new XElement("Z", XmlFileIO.ToText(function.ZAxis)),
                    function.Graphs.Select(g => new XElement("Graph",
                        new XAttribute("Name", g.Name ?? string.Empty),
                        new XAttribute("ZIndex", g.ZIndex),
                        string.Join(";", g.Points.Select(p => XmlFileIO.ToText(p.X) + "," + XmlFileIO.ToText(p.Y))))));
            }
            else if (field is MultiValueBigTable bigTable)
            {
                element.Add(bigTable.ColumnHeaders.Select(h => new XElement("Column", new XAttribute("Name", h.Name ?? string.Empty), new XAttribute("Unit", h.Unit ?? string.Empty))));
                element.Add(bigTable.RowHeaders.Select(h => new XElement("Row", new XAttribute("Name", h.Name ?? string.Empty), new XAttribute("Unit", h.Unit ?? string.Empty))));
                for (int r = 0; r < bigTable.Count(0); r++)
                    element.Add(new XElement("Data", XmlFileIO.ToText(bigTable.GetRow(r))));
            }
            else
                throw new NotSupportedException(string.Format("Value fields of type {0} cannot be saved", field.GetType().Name));

            return element;
        }

        private static MultiValue FieldFromXml(XElement element)
        {
            var name = XmlFileIO.Attr(element, "Name");
            var unitX = XmlFileIO.Attr(element, "UnitX");
            var unitY = XmlFileIO.Attr(element, "UnitY");
            var unitZ = XmlFileIO.Attr(element, "UnitZ");

            MultiValue field;
            switch ((MultiValueType)Enum.Parse(typeof(MultiValueType), element.Name.LocalName))
            {
                case MultiValueType.TABLE:
                    field = new MultiValueTable(XmlFileIO.ToDoubles((string)element.Element("X")), unitX,
                        XmlFileIO.ToDoubles((string)element.Element("Y")), unitY,
                        XmlFileIO.ToDoubles((string)element.Element("Z")), unitZ,
                        XmlFileIO.ToDoubles((string)element.Element("Values")), XmlFileIO.AttrBool(element, "CanInterpolate"), name);
                    break;
                case MultiValueType.FUNCTION:
                    var graphs = element.Elements("Graph").Select(g => new MultiValueFunctionGraph(XmlFileIO.Attr(g, "Name"), XmlFileIO.AttrInt(g, "ZIndex"),
                        g.Value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p =>
                        {
                            var xy = p.Split(',');
                            return new MultiValueFunctionPoint(XmlFileIO.ToDouble(xy[0]), XmlFileIO.ToDouble(xy[1]));
                        }))).ToList();
                    field = new MultiValueFunction(name, unitX, unitY, unitZ,
                        XmlFileIO.AttrDouble(element, "MinX"), XmlFileIO.AttrDouble(element, "MinY"),
                        XmlFileIO.AttrDouble(element, "MaxX"), XmlFileIO.AttrDouble(element, "MaxY"),
                        XmlFileIO.ToDoubles((string)element.Element("Z")), graphs);
                    break;
                case MultiValueType.BIGTABLE:
                    field = new MultiValueBigTable(name, unitX, unitY,
                        element.Elements("Column").Select(h => new MultiValueBigTableHeader(XmlFileIO.Attr(h, "Name"), XmlFileIO.Attr(h, "Unit"))).ToList(),
                        element.Elements("Row").Select(h => new MultiValueBigTableHeader(XmlFileIO.Attr(h, "Name"), XmlFileIO.Attr(h, "Unit"))).ToList(),
                        element.Elements("Data").Select(d => (IEnumerable<double>)XmlFileIO.ToDoubles(d.Value)).ToList());
                    break;
                default:
                    return null;
            }

            field.ID = XmlFileIO.AttrLong(element, "Id");
            field.GlobalID = XmlFileIO.AttrGuid(element, "GlobalId");
            return field;
        }
    }
}
