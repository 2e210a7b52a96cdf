using GeometryViewer.IO;
using GeometryViewer.Model;
using SIMULTAN.DataExchange;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GeometryViewer.Service
{
    public partial class GeometryViewerService : IGeometryModelStore
    {
        /// <summary>
        /// Contains a <c>GeometryModel</c> and additional information about the model
        /// </summary>
        private class GeometryModelReference
        {
            /// <summary>
            /// The geometry model
            /// </summary>
            public GeometryModel Model { get; }

            /// <summary>
            /// The number of geometry models that reference the <c>GeometryModel</c> stored in this ModelReference
            /// </summary>
            public int ReferenceCounter { get; set; }

            public GeometryModelReference(GeometryModel model)
            {
                Model = model;
                ReferenceCounter = 0;
            }
        }

        /// <summary>
        /// Dictionary with all geometry models (directly loaded or linked).
        /// The key is the file path of the model
        /// </summary>
        private Dictionary<string, GeometryModelReference> geometryModels = new Dictionary<string, GeometryModelReference>();

        /// <inheritdoc />
        public IEnumerable<GeometryModel> Models => geometryModels.Select(x => x.Value.Model);

        /// <summary>
        /// Tries to find the GeometryModel with the specified id, increments the reference counter by one and returns whether the geometry model has been found
        /// </summary>
        /// <param name="id">The id of the model to search for</param>
        /// <param name="model">The resulting model. Returns null if the method returns false</param>
        /// <param name="isOwning">Specifies whether the model should be added as a reference or not</param>
        public bool TryGetGeometryModel(Guid id, out GeometryModel model, bool isOwning = true)
        {
            // Linear search by id over all references; the dictionary itself is keyed by file
            // path, not by id.
            var modelRef = this.geometryModels.Values.ToList().Find(x => x.Model.Id == id);

            if (modelRef != null)
            {
                // With isOwning false the model is only looked up, and the caller must not call
                // RemoveGeometryModel for it.
                if (isOwning)
                    modelRef.ReferenceCounter++;

                model = modelRef.Model;
                return true;
            }

            model = null;
            return false;
        }

        public bool TryGetGeometryModel(FileInfo file, out GeometryModel model, bool isOwning = true)
        {
            model = null;

            // The lookup uses the full path, so two FileInfo objects for the same path find the
            // same model.
            if (this.geometryModels.TryGetValue(file.FullName, out var reference))
            {
                if (isOwning)
                    reference.ReferenceCounter++;

                model = reference.Model;
                return true;
            }
            return false;
        }

        /// <inheritdoc />
        public void AddGeometryModel(GeometryModel model)
        {
            // Each add must be matched by one RemoveGeometryModel; the Added event fires only for
            // the first reference.
            if (this.geometryModels.TryGetValue(model.File.FullName, out var modelInfo))
            {
                // Model already exists -> Increase reference count
                modelInfo.ReferenceCounter++;
            }
            else
            {
                // Add model
                var info = new GeometryModelReference(model);
                info.ReferenceCounter++;

                this.geometryModels.Add(model.File.FullName, info);
                this.GeometryModelAdded?.Invoke(this, new GeometryModelEventArgs(model));
            }
        }

        /// <inheritdoc />
        public bool RemoveGeometryModel(GeometryModel model)
        {
            if (this.geometryModels.TryGetValue(model.File.FullName, out var info))
            {
                // The model is dropped at the last reference, e.g. after two adds the first remove
                // returns false and the second returns true.
                if (info.ReferenceCounter == 1)
                {
                    // no more references -> Remove model
                    this.geometryModels.Remove(model.File.FullName);
                    this.GeometryModelRemoved?.Invoke(this, new GeometryModelEventArgs(model));
                    return true;
                }
                else
                {
                    info.ReferenceCounter--;
                    return false;
                }
            }
            else
                throw new Exception("Model has never been added");
        }

        /// <inheritdoc />
        public void FileRenamed(FileInfo oldFile, FileInfo newFile)
        {
            // The entry is re-keyed under the new path and the model's File is updated; the
            // reference count is unchanged. An unknown old path does nothing.
            if (this.geometryModels.TryGetValue(oldFile.FullName, out var model))
            {
                this.geometryModels.Remove(oldFile.FullName);
                model.Model.File = newFile;
                this.geometryModels.Add(newFile.FullName, model);
            }
        }

        /// <inheritdoc />
        public event EventHandler<GeometryModelEventArgs> GeometryModelAdded;

        /// <inheritdoc />
        public event EventHandler<GeometryModelEventArgs> GeometryModelRemoved;
    }
}
