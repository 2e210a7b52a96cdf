using System;
using System.Collections.Generic;

namespace GeometryViewer.Model.Geometry.SimGeo
{
    /// <summary>
    /// The kinds of geometry elements in a simgeo file
    /// </summary>
    public enum SimGeoElementKind
    {
        /// <summary>A vertex</summary>
        Vertex,
        /// <summary>An edge</summary>
        Edge,
        /// <summary>An edge loop</summary>
        EdgeLoop,
        /// <summary>A polyline</summary>
        Polyline,
        /// <summary>A face</summary>
        Face,
        /// <summary>A volume</summary>
        Volume,
        /// <summary>A proxy geometry</summary>
        Proxy,
    }

    /// <summary>
    /// The content of a simgeo file: a geometry model as plain values
    /// </summary>
    public class SimGeoModelRecord
    {
        /// <summary>The id of the model</summary>
        public Guid Id { get; set; }
        /// <summary>The name of the model</summary>
        public string Name { get; set; }
        /// <summary>The geometry permissions (flags)</summary>
        public int GeometryPermissions { get; set; }
        /// <summary>The layer permissions (flags)</summary>
        public int LayerPermissions { get; set; }
        /// <summary>The model permissions (flags)</summary>
        public int ModelPermissions { get; set; }
        /// <summary>Visibility of the whole model</summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>The linked models</summary>
        public List<SimGeoLinkRecord> Links { get; } = new List<SimGeoLinkRecord>();
        /// <summary>The layers, parents before their children, each list in order</summary>
        public List<SimGeoLayerRecord> Layers { get; } = new List<SimGeoLayerRecord>();
        /// <summary>The geometry elements</summary>
        public List<SimGeoElementRecord> Elements { get; } = new List<SimGeoElementRecord>();
        /// <summary>The geo references</summary>
        public List<SimGeoGeoReferenceRecord> GeoReferences { get; } = new List<SimGeoGeoReferenceRecord>();
    }

    /// <summary>
    /// A linked model
    /// </summary>
    public class SimGeoLinkRecord
    {
        /// <summary>The id of the linked model</summary>
        public Guid ModelId { get; set; }
        /// <summary>The path of the linked file, relative to the folder of the linking file (or absolute)</summary>
        public string Path { get; set; }
    }

    /// <summary>
    /// A layer
    /// </summary>
    public class SimGeoLayerRecord
    {
        /// <summary>The id</summary>
        public ulong Id { get; set; }
        /// <summary>The id of the parent layer, null for a top-level layer</summary>
        public ulong? ParentId { get; set; }
        /// <summary>Visibility</summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>The color as ARGB</summary>
        public uint Color { get; set; }
        /// <summary>The name</summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// A geometry element. Which of the lists are used depends on <see cref="Kind"/>.
    /// </summary>
    public class SimGeoElementRecord
    {
        /// <summary>The kind of element</summary>
        public SimGeoElementKind Kind { get; set; }
        /// <summary>The id</summary>
        public ulong Id { get; set; }
        /// <summary>The id of the layer</summary>
        public ulong LayerId { get; set; }
        /// <summary>Visibility</summary>
        public bool IsVisible { get; set; } = true;
        /// <summary>The local color as ARGB</summary>
        public uint Color { get; set; }
        /// <summary>True when the color is taken from the layer</summary>
        public bool ColorFromParent { get; set; }
        /// <summary>The name</summary>
        public string Name { get; set; }

        /// <summary>True when the element has a parent geometry</summary>
        public bool HasParent { get; set; }
        /// <summary>The model id of the parent geometry</summary>
        public Guid ParentModelId { get; set; }
        /// <summary>The id of the parent geometry</summary>
        public ulong ParentGeometryId { get; set; }
        /// <summary>The name of the parent geometry</summary>
        public string ParentName { get; set; }

        /// <summary>
        /// The ids of the elements this element is made of: edge: two vertices; loop, polyline: edges in order; face: the boundary
        /// loop; volume: faces; proxy: the vertex
        /// </summary>
        public List<ulong> Parts { get; } = new List<ulong>();
        /// <summary>Face: the hole loops</summary>
        public List<ulong> Holes { get; } = new List<ulong>();
        /// <summary>Face: 1 (normal follows the boundary) or -1</summary>
        public int Orientation { get; set; } = 1;

        /// <summary>Vertex: x, y, z. Proxy: size (3), rotation quaternion x, y, z, w (4)</summary>
        public List<double> Values { get; } = new List<double>();
        /// <summary>Proxy: positions, three values each</summary>
        public List<double> Positions { get; } = new List<double>();
        /// <summary>Proxy: normals, three values each</summary>
        public List<double> Normals { get; } = new List<double>();
        /// <summary>Proxy: triangle indices</summary>
        public List<int> Indices { get; } = new List<int>();
    }

    /// <summary>
    /// A geo reference
    /// </summary>
    public class SimGeoGeoReferenceRecord
    {
        /// <summary>The id of the vertex</summary>
        public ulong VertexId { get; set; }
        /// <summary>Longitude in degrees</summary>
        public double Longitude { get; set; }
        /// <summary>Latitude in degrees</summary>
        public double Latitude { get; set; }
        /// <summary>Height in meters</summary>
        public double Height { get; set; }
    }

    /// <summary>
    /// Thrown when a simgeo file cannot be read
    /// </summary>
    public class SimGeoFormatException : Exception
    {
        /// <summary>
        /// The line (starting at 1) at which the error was found, 0 when it concerns the whole file
        /// </summary>
        public int Line { get; }

        /// <summary>
        /// Creates a new instance
        /// </summary>
        /// <param name="line">The line (starting at 1), 0 for the whole file</param>
        /// <param name="message">What is wrong</param>
        public SimGeoFormatException(int line, string message)
            : base(line > 0 ? string.Format("simgeo line {0}: {1}", line, message) : "simgeo: " + message)
        {
            this.Line = line;
        }
    }
}
