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

        /// <summary>
        /// Adds a symbol with a new id
        /// </summary>
        /// <param name="name">The name</param>
        /// <param name="symbol">The image</param>
        /// <returns>The record</returns>
        public ImageRecord AddImage(string name, ImageSource symbol)
        {
            if (symbol == null) throw new ArgumentNullException(nameof(symbol));
            long id = this.images.Count == 0 ? 0 : this.images.Max(x => x.ID) + 1;
            var record = new ImageRecord(id, name, symbol);
            this.images.Add(record);
            return record;
        }

        /// <summary>
        /// Removes the symbol with the id
        /// </summary>
        /// <returns>False when there is none</returns>
        public bool RemoveImage(long id)
        {
            return this.images.RemoveAll(x => x.ID == id) > 0;
        }

        /// <summary>
        /// Removes all symbols
        /// </summary>
        public void ClearRecord()
        {
            this.images.Clear();
        }
    }
}
