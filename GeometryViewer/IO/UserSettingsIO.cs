/*
 * Persists viewer settings as one XML file in the user-settings directory and restores them from
 * it. Save streams values from an AppSettings and a UserSettings instance, plus the key gestures
 * held statically on the UserSettings type, into grouped child elements under a root that carries
 * a Version attribute. Load reads the same file with XmlDocument and XPath and assigns each value
 * it finds back onto the same objects. The XPath strings in Load therefore have to match the
 * element and attribute names Save writes. Delete removes the file, so a following Load finds
 * nothing and leaves every setting unchanged.
 */
using GeometryViewer.Model;
using SIMULTAN.Util;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace GeometryViewer.IO
{
    /// <summary>
    /// IO Class for Loader-Settings (geometryviewer.user)
    /// </summary>
    public static class UserSettingsIO
    {
        /// <summary>
        /// Written as the root's Version attribute by Save; Load compares only its first two
        /// dot-separated parts against the stored value.
        /// </summary>
        private static readonly string UserFileVersion = "0.1.0";

        /// <summary>
        /// Writes the user-specific application settings file
        /// </summary>
        /// <param name="settings">The application model</param>
        /// <param name="userSettings">The UserSettings</param>
        public static void Save(AppSettings settings, UserSettings userSettings)
        {
            // Save creates the directory first so that XmlWriter.Create can open the file even on
            // a first run.
            if (!System.IO.Directory.Exists(settings.UserSettingsDirectory))
            {
                System.IO.Directory.CreateDirectory(settings.UserSettingsDirectory);
            }

            // The path is built by plain string concatenation, so UserSettingsDirectory must
            // already end in a path separator for the file to land inside that directory; Load and
            // Delete build the same path the same way.
            string filePath = settings.UserSettingsDirectory + "geomtryviewer.user";

            // The file uses the application's configured encoding, and each element starts on its
            // own indented line; attributes stay on the element's line.
            var writerSettings = new XmlWriterSettings()
            {
                Encoding = settings.Encoding,
                Indent = true,
                NewLineOnAttributes = false,
            };

            // Disposing the writer at the end of the using block flushes and closes the file, so
            // the XML is only complete on disk after this block exits.
            using (XmlWriter w = XmlWriter.Create(filePath, writerSettings))
            {
                w.WriteStartDocument();
                // The root element name is taken from the UserSettings type name, and Load's
                // "/UserSettings" XPath depends on that name.
                w.WriteStartElement(nameof(UserSettings));
                w.WriteStartAttribute("Version"); w.WriteValue(UserFileVersion); w.WriteEndAttribute();

                // Tolerance is read from the AppSettings model, not from UserSettings, so one file
                // carries values from both objects.
                w.WriteKeyValue(nameof(AppSettings.Tolerance), settings.Tolerance);
                w.WriteKeyValue("CleanupTolerance", userSettings.CleanupTolerance);

                w.WriteStartElement("WindowState");
                w.WriteKeyValue("Left", userSettings.WindowLeft);
                w.WriteKeyValue("Top", userSettings.WindowTop);
                w.WriteKeyValue("Width", userSettings.WindowWidth);
                w.WriteKeyValue("Height", userSettings.WindowHeight);
                w.WriteKeyValue("IsMaximized", userSettings.WindowMaximized);
                w.WriteEndElement();

                w.WriteStartElement("Selection");
                // The enum is stored by member name, so Load can restore it with Enum.Parse;
                // renaming an enum member makes older files fail to load.
                w.WriteKeyValue(nameof(UserSettings.SelectionMode), userSettings.SelectionMode.ToString());
                w.WriteKeyValue(nameof(UserSettings.ShowSelectionMenu), userSettings.ShowSelectionMenu);
                w.WriteEndElement();

                w.WriteStartElement("Snap");
                w.WriteKeyValue("PointDistance", userSettings.SnapPointDistance);
                w.WriteKeyValue("LineDistance", userSettings.SnapLineDistance);
                w.WriteKeyValue("DirectionDistance", userSettings.SnapDirectionDistance);
                w.WriteKeyValue(nameof(UserSettings.IsPointSnapEnabled), userSettings.IsPointSnapEnabled);
                w.WriteKeyValue(nameof(UserSettings.IsLineSnapEnabled), userSettings.IsLineSnapEnabled);
                w.WriteKeyValue(nameof(UserSettings.IsMiddleSnapEnabled), userSettings.IsMiddleSnapEnabled);
                w.WriteKeyValue(nameof(UserSettings.IsDirectionSnapEnabled), userSettings.IsDirectionSnapEnabled);
                w.WriteEndElement();

                // Each binding becomes a KeyBinding element whose Key attribute names the action
                // and whose Gesture attribute holds the gesture text; Load finds each one with a
                // [@Key='...'] predicate, so these key strings must stay in step with Load.
                w.WriteStartElement("KeyBindings");
                WriteKeyBinding("SelectAll", UserSettings.SelectAllGesture, w);
                WriteKeyBinding("SelectAllNoFilter", UserSettings.SelectAllNoFilterGesture, w);
                WriteKeyBinding("Accept", UserSettings.AcceptGesture, w);
                WriteKeyBinding("Cancel", UserSettings.CancelGesture, w);
                WriteKeyBinding("Delete", UserSettings.DeleteGesture, w);
                WriteKeyBinding("Copy", UserSettings.CopyGesture, w);
                WriteKeyBinding("Paste", UserSettings.PasteGesture, w);
                WriteKeyBinding("PasteAligned", UserSettings.PasteAlignedGesture, w);
                WriteKeyBinding("Move", UserSettings.MoveGesture, w);
                WriteKeyBinding("MoveSetReference", UserSettings.SetReferencePointGesture, w);
                WriteKeyBinding("Scale", UserSettings.ScaleGesture, w);
                WriteKeyBinding("Rotate", UserSettings.RotateGesture, w);
                WriteKeyBinding("SelectVertices", UserSettings.SelectVerticesGesture, w);
                WriteKeyBinding("SelectEdges", UserSettings.SelectEdgesGesture, w);
                WriteKeyBinding("SelectFaces", UserSettings.SelectFacesGesture, w);
                WriteKeyBinding("SelectVolumes", UserSettings.SelectVolumesGesture, w);
                WriteKeyBinding("Extrude", UserSettings.ExtrudeGesture, w);
                WriteKeyBinding("Connect", UserSettings.ConnectGesture, w);
                WriteKeyBinding("DrawPolyline", UserSettings.DrawPolylineGesture, w);
                WriteKeyBinding("AlignView", UserSettings.AlignViewGesture, w);
                WriteKeyBinding("Parent", UserSettings.ParentGesture, w);
                WriteKeyBinding("Unparent", UserSettings.UnparentGesture, w);
                WriteKeyBinding("SetReferencePoint", UserSettings.SetReferencePointGesture, w);
                WriteKeyBinding("Save", UserSettings.SaveGesture, w);
                w.WriteEndElement();

                // Only PointSize.Width is stored here; Load rebuilds a square size from it, so a
                // width of 4 comes back as Size(4, 4).
                w.WriteStartElement("Display");
                w.WriteKeyValue("ShowOffsetSurfaces", userSettings.ShowOffsetSurfaces);
                w.WriteKeyValue("OffsetSurfaceRecalcDelay", userSettings.OffsetSurfaceRecalcDelay);
                w.WriteKeyValue("ForwardMoveSpeed", userSettings.ForwardMoveSpeed);
                w.WriteKeyValue(nameof(UserSettings.PointSize), userSettings.PointSize.Width);
                w.WriteEndElement();

                w.WriteStartElement("GeometryList");
                w.WriteKeyValue("ShowVertices", userSettings.GeometryListShowVertices);
                w.WriteKeyValue("ShowEdges", userSettings.GeometryListShowEdges);
                w.WriteKeyValue("ShowFaces", userSettings.GeometryListShowFaces);
                w.WriteKeyValue("ShowVolumes", userSettings.GeometryListShowVolumes);
                w.WriteKeyValue("ShowProxyGeometries", userSettings.GeometryListShowProxyGeometries);
                w.WriteKeyValue("ShowPolyLines", userSettings.GeometryListShowPolyLines);
                w.WriteKeyValue("ShowEdgeLoops", userSettings.GeometryListShowEdgeLoops);
                w.WriteEndElement();

                w.WriteEndElement();
                // WriteEndDocument closes the document after the root element has been closed
                // explicitly just above.
                w.WriteEndDocument();
            }
        }

        /// <summary>
        /// Reads the user-specific application settings file
        /// </summary>
        /// <param name="settings">The application model</param>
        /// <param name="userSettings">The UserSettings</param>
        public static void Load(AppSettings settings, UserSettings userSettings)
        {
            try
            {
                // The directory is created even when reading. A missing file still throws
                // FileNotFoundException, which the trailing catch absorbs, so a first run ends
                // with every setting left at its current value.
                if (!System.IO.Directory.Exists(settings.UserSettingsDirectory))
                {
                    System.IO.Directory.CreateDirectory(settings.UserSettingsDirectory);
                }

                XmlDocument doc = new XmlDocument();
                // Malformed XML makes XmlDocument.Load throw an XmlException, which is not caught
                // here and reaches the caller.
                doc.Load(settings.UserSettingsDirectory + "geomtryviewer.user");

                // When the root element is not UserSettings, nothing is assigned and no error is
                // raised.
                if (doc.SelectSingleNode("/UserSettings") is XmlElement node)
                {
                    var version = node.GetAttribute("Version");
                    // Only the major and minor parts are compared, so a stored file is
                    // accepted when those match the current version; any
                    // mismatch aborts the whole load with an IOException, leaving every setting at
                    // its prior value.
                    if (MajorMinor(version) != MajorMinor(UserFileVersion))
                        throw new System.IO.IOException(string.Format(SIMULTAN.Lang.GEO_USERSETTINGS_WRONG_VERSION, version, UserFileVersion));

                    node.LoadInnerText(nameof(AppSettings.Tolerance), x =>
                    {
                        // Doubles are parsed with the invariant culture, matching a file written
                        // in invariant form, so "0.5" reads the same under any system locale. Any
                        // parse exception escapes Load, and values assigned before the failing
                        // entry remain assigned.
                        settings.Tolerance = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("CleanupTolerance", x =>
                    {
                        userSettings.CleanupTolerance = double.Parse(x, CultureInfo.InvariantCulture);
                    });

                    node.LoadInnerText("WindowState/Left", x =>
                    {
                        userSettings.WindowLeft = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("WindowState/Top", x =>
                    {
                        userSettings.WindowTop = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("WindowState/Width", x =>
                    {
                        userSettings.WindowWidth = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("WindowState/Height", x =>
                    {
                        userSettings.WindowHeight = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("WindowState/IsMaximized", x =>
                    {
                        // bool.Parse accepts "True" or "false" in any letter case and throws on
                        // anything else, such as "1".
                        userSettings.WindowMaximized = bool.Parse(x);
                    });

                    node.LoadInnerText("Selection/SelectionMode", x =>
                    {
                        // Enum.Parse matches the stored member name case-sensitively and throws
                        // when the name is unknown, for example after an enum member has been
                        // renamed.
                        userSettings.SelectionMode = (GeometrySelectionMode)Enum.Parse(typeof(GeometrySelectionMode), x);
                    });
                    node.LoadInnerText("Selection/ShowSelectionMenu", x =>
                    {
                        userSettings.ShowSelectionMenu = bool.Parse(x);
                    });

                    node.LoadInnerText("Snap/PointDistance", x =>
                    {
                        userSettings.SnapPointDistance = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("Snap/LineDistance", x =>
                    {
                        userSettings.SnapLineDistance = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("Snap/DirectionDistance", x =>
                    {
                        userSettings.SnapDirectionDistance = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    node.LoadInnerText("Snap/IsPointSnapEnabled", x =>
                    {
                        userSettings.IsPointSnapEnabled = bool.Parse(x);
                    });
                    node.LoadInnerText("Snap/IsMiddleSnapEnabled", x =>
                    {
                        userSettings.IsMiddleSnapEnabled = bool.Parse(x);
                    });
                    node.LoadInnerText("Snap/IsLineSnapEnabled", x =>
                    {
                        userSettings.IsLineSnapEnabled = bool.Parse(x);
                    });
                    node.LoadInnerText("Snap/IsDirectionSnapEnabled", x =>
                    {
                        userSettings.IsDirectionSnapEnabled = bool.Parse(x);
                    });

                    var converter = new CustomGestureConverter();

                    // Gestures are assigned to static properties on the UserSettings type, not to
                    // the userSettings instance, so they apply to the whole application.
                    // LoadAttribute invokes this setter only when the matching KeyBinding element
                    // has a Gesture attribute.
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectAll']", "Gesture", x =>
                    {
                        UserSettings.SelectAllGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectAllNoFilter']", "Gesture", x =>
                    {
                        UserSettings.SelectAllNoFilterGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Move']", "Gesture", x =>
                    {
                        UserSettings.MoveGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Scale']", "Gesture", x =>
                    {
                        UserSettings.ScaleGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Rotate']", "Gesture", x =>
                    {
                        UserSettings.RotateGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Accept']", "Gesture", x =>
                    {
                        UserSettings.AcceptGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Cancel']", "Gesture", x =>
                    {
                        UserSettings.CancelGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SetReferencePoint']", "Gesture", x =>
                    {
                        UserSettings.SetReferencePointGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectVertices']", "Gesture", x =>
                    {
                        UserSettings.SelectVerticesGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectEdges']", "Gesture", x =>
                    {
                        UserSettings.SelectEdgesGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectFaces']", "Gesture", x =>
                    {
                        UserSettings.SelectFacesGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='SelectVolumes']", "Gesture", x =>
                    {
                        UserSettings.SelectVolumesGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Extrude']", "Gesture", x =>
                    {
                        UserSettings.ExtrudeGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Connect']", "Gesture", x =>
                    {
                        UserSettings.ConnectGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='DrawPolyline']", "Gesture", x =>
                    {
                        UserSettings.DrawPolylineGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='AlignView']", "Gesture", x =>
                    {
                        UserSettings.AlignViewGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Delete']", "Gesture", x =>
                    {
                        UserSettings.DeleteGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Copy']", "Gesture", x =>
                    {
                        UserSettings.CopyGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Paste']", "Gesture", x =>
                    {
                        UserSettings.PasteGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='PasteAligned']", "Gesture", x =>
                    {
                        UserSettings.PasteAlignedGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Save']", "Gesture", x =>
                    {
                        UserSettings.SaveGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Parent']", "Gesture", x =>
                    {
                        UserSettings.ParentGesture = CustomGestureConverter.FromInvariantString(x);
                    });
                    LoadAttribute(node, "KeyBindings/KeyBinding[@Key='Unparent']", "Gesture", x =>
                    {
                        UserSettings.UnparentGesture = CustomGestureConverter.FromInvariantString(x);
                    });

                    node.LoadInnerText("Display/ShowOffsetSurfaces", x =>
                    {
                        userSettings.ShowOffsetSurfaces = bool.Parse(x);
                    });
                    node.LoadInnerText("Display/OffsetSurfaceRecalcDelay", x =>
                    {
                        // Unlike the doubles, this integer is parsed with the current culture.
                        userSettings.OffsetSurfaceRecalcDelay = int.Parse(x);
                    });
                    node.LoadInnerText("Display/ForwardMoveSpeed", x =>
                    {
                        userSettings.ForwardMoveSpeed = double.Parse(x, CultureInfo.InvariantCulture);
                    });
                    // The single stored number becomes both the width and the height of PointSize.
                    node.LoadInnerText("Display/PointSize", x =>
                    {
                        var value = double.Parse(x, CultureInfo.InvariantCulture);
                        userSettings.PointSize = new Size(value, value);
                    });

                    node.LoadInnerText("GeometryList/ShowVertices", x =>
                    {
                        userSettings.GeometryListShowVertices = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowEdges", x =>
                    {
                        userSettings.GeometryListShowEdges = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowFaces", x =>
                    {
                        userSettings.GeometryListShowFaces = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowVolumes", x =>
                    {
                        userSettings.GeometryListShowVolumes = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowProxyGeometries", x =>
                    {
                        userSettings.GeometryListShowProxyGeometries = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowPolyLines", x =>
                    {
                        userSettings.GeometryListShowPolyLines = bool.Parse(x);
                    });
                    node.LoadInnerText("GeometryList/ShowEdgeLoops", x =>
                    {
                        userSettings.GeometryListShowEdgeLoops = bool.Parse(x);
                    });
                }
            }
            catch (System.IO.FileNotFoundException) { } //The user file does not have to exist
        }

        /// <summary>
        /// Looks up the first node matching xpath relative to node and passes its attribute value
        /// to converter. It returns true when the value was delivered, and otherwise writes a
        /// console warning and returns false. Exceptions thrown by converter are not caught here.
        /// </summary>
        private static bool LoadAttribute(XmlElement node, string xpath, string attribute, Action<string> converter)
        {
            var subNode = node.SelectSingleNode(xpath);
            if (subNode != null)
            {
                // A matching node that is not an element, or an element without the attribute, is
                // treated like a missing node.
                if (subNode is XmlElement el && el.HasAttribute(attribute))
                {
                    converter(el.Attributes[attribute].Value);
                    return true;
                }
            }
            // Reached both when the XPath matches nothing and when the attribute is absent, so the
            // message covers both cases.
            Console.WriteLine("Warning: User setting xpath not found. Path = {0}", xpath);
            return false;
        }

        /// <summary>
        /// Reduces a version string to its first two dot-separated parts. For example, "0.1.0"
        /// gives "0.1", and so does "0.1.7", so both are accepted by Load, while "0.2.0" gives
        /// "0.2" and is rejected.
        /// </summary>
        private static string MajorMinor(string version)
        {
            var parts = version.Split('.');
            // With fewer than two parts the string is returned whole, so "1" compares as "1" and
            // never matches "0.1".
            return parts.Length < 2 ? version : parts[0] + "." + parts[1];
        }

        /// <summary>
        /// Writes one KeyBinding element with Key and Gesture attributes, the shape that Load's
        /// XPath predicates and LoadAttribute expect.
        /// </summary>
        private static void WriteKeyBinding(string key, InputGesture gesture, XmlWriter w)
        {
            w.WriteStartElement("KeyBinding");
            w.WriteStartAttribute("Key"); w.WriteValue(key); w.WriteEndAttribute();
            // The gesture is turned into text by CustomGestureConverter, and Load turns it back
            // with CustomGestureConverter.FromInvariantString.
            w.WriteStartAttribute("Gesture"); w.WriteValue(CustomGestureConverter.ToInvariantString(gesture)); w.WriteEndAttribute();
            w.WriteEndElement();
        }

        /// <summary>
        /// Deletes the user settings file
        /// </summary>
        /// <param name="settings">The app settings model</param>
        public static void Delete(AppSettings settings)
        {
            // File.Delete does not throw when the file is absent, but it throws
            // DirectoryNotFoundException when the directory itself does not exist.
            System.IO.File.Delete(settings.UserSettingsDirectory + "geomtryviewer.user");
        }
    }
}
