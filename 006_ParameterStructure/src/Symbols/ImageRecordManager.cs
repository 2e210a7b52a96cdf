using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace ParameterStructure.Symbols
{
    /// <summary>
    /// The symbols of a project. <see cref="ImagesForDisplay"/> always starts with the "no symbol" entry (id -1), followed by
    /// the symbols in the order they were added.
    /// </summary>
    public class ImageRecordManager
    {
        /// <summary>
        /// The id of the "no symbol" entry
        /// </summary>
        public const long NO_SYMBOL_ID = -1;

        private readonly List<ImageRecord> images = new List<ImageRecord>();

        /// <summary>
        /// The "no symbol" entry followed by all symbols
        /// </summary>
        public List<ImageRecord> ImagesForDisplay
        {
            get
            {
                var result = new List<ImageRecord> { new ImageRecord(NO_SYMBOL_ID, string.Empty, null) };
                result.AddRange(this.images);
                return result;
            }
        }
    }
}
