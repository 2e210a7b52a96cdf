using System.Collections.Generic;

namespace ParameterStructure.Symbols
{
    /// <summary>
    /// The symbols of a project. <see cref="ImagesForDisplay"/> starts with the "no symbol" entry (id -1); a project loads no
    /// symbols, so it is the only entry.
    /// </summary>
    public class ImageRecordManager
    {
        /// <summary>
        /// The id of the "no symbol" entry
        /// </summary>
        public const long NO_SYMBOL_ID = -1;

        /// <summary>
        /// The entries to choose from: the "no symbol" entry
        /// </summary>
        public List<ImageRecord> ImagesForDisplay
        {
            get { return new List<ImageRecord> { new ImageRecord(NO_SYMBOL_ID, string.Empty, null) }; }
        }
    }
}
