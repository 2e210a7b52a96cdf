using System.Windows.Media;

namespace ParameterStructure.Symbols
{
    /// <summary>
    /// A symbol (image) that components can show, identified by an id (see <see cref="ParameterStructure.Component.Component.SymbolId"/>)
    /// </summary>
    public class ImageRecord
    {
        /// <summary>
        /// The id of the symbol; negative for "no symbol"
        /// </summary>
        public long ID { get; }

        /// <summary>
        /// The name of the symbol
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The image; null for "no symbol"
        /// </summary>
        public ImageSource Symbol { get; }

        public ImageRecord(long id, string name, ImageSource symbol)
        {
            this.ID = id;
            this.Name = name;
            this.Symbol = symbol;
        }
    }
}
