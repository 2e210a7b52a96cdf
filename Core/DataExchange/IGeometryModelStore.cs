using GeometryViewer.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace SIMULTAN.DataExchange
{
    /// <summary>
    /// Holds the loaded geometry models, each once per file, counting how many users hold each model
    /// </summary>
    public interface IGeometryModelStore
    {
        /// <summary>
        /// All loaded models
        /// </summary>
        IEnumerable<GeometryModel> Models { get; }

        /// <summary>
        /// Finds a model by its id
        /// </summary>
        /// <param name="model">The model, null when it is not found</param>
        /// <param name="isOwning">When true, the caller becomes a user of the model and must call <see cref="RemoveGeometryModel"/> later</param>
        bool TryGetGeometryModel(Guid id, out GeometryModel model, bool isOwning = true);

        /// <summary>
        /// Finds a model by its file
        /// </summary>
        /// <param name="model">The model, null when it is not found</param>
        /// <param name="isOwning">When true, the caller becomes a user of the model and must call <see cref="RemoveGeometryModel"/> later</param>
        bool TryGetGeometryModel(FileInfo file, out GeometryModel model, bool isOwning = true);

        /// <summary>
        /// Adds a model, or adds a user to it when a model of the same file is already stored
        /// </summary>
        void AddGeometryModel(GeometryModel model);

        /// <summary>
        /// Removes a user of a model; the model is removed with its last user
        /// </summary>
        /// <returns>True when the model has been removed</returns>
        bool RemoveGeometryModel(GeometryModel model);

        /// <summary>
        /// Tells the store that the file of a model has been renamed
        /// </summary>
        void FileRenamed(FileInfo oldFile, FileInfo newFile);

        /// <summary>
        /// Raised when a model has been added
        /// </summary>
        event EventHandler<GeometryModelEventArgs> GeometryModelAdded;

        /// <summary>
        /// Raised when a model has been removed
        /// </summary>
        event EventHandler<GeometryModelEventArgs> GeometryModelRemoved;
    }
}
