using ParameterStructure.Algorithms.Component;
using SIMULTAN;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using ComponentFactoryType = ParameterStructure.Component.ComponentFactory;
using ComponentType = ParameterStructure.Component.Component;
using HierarchicalProjectType = SIMULTAN.Project.Project.HierarchicalProject;

namespace ParameterStructure.Values
{
    /// <summary>
    /// The record of all value fields of a project (<see cref="MultiValue"/>). Creates, adds, copies, removes and finds
    /// value fields and assigns their ids. The value field list shows <see cref="ValueRecord"/>.
    /// </summary>
    public class MultiValueFactory
    {
        /// <summary>
        /// The collection behind <see cref="ValueRecord"/>. Every field that enters it is registered with the factory
        /// (id, <see cref="MultiValue.Factory"/>); every field that leaves it is released.
        /// </summary>
        public class MultiValueCollection : ObservableCollection<MultiValue>
        {
            private readonly MultiValueFactory owner;

            internal MultiValueCollection(MultiValueFactory owner)
            {
                this.owner = owner;
            }

            /// <inheritdoc />
            protected override void InsertItem(int index, MultiValue item)
            {
                this.owner.Register(item);
                base.InsertItem(index, item);
            }

            /// <inheritdoc />
            protected override void SetItem(int index, MultiValue item)
            {
                var old = this[index];
                if (old == item)
                    return;
                this.owner.Register(item);
                base.SetItem(index, item);
                old.Factory = null;
            }

            /// <inheritdoc />
            protected override void RemoveItem(int index)
            {
                var old = this[index];
                base.RemoveItem(index);
                old.Factory = null;
            }

            /// <inheritdoc />
            protected override void ClearItems()
            {
                var old = this.ToList();
                base.ClearItems();
                old.ForEach(x => x.Factory = null);
            }
        }

        private long nextId = 1;

        /// <summary>
        /// All value fields of the record
        /// </summary>
        public MultiValueCollection ValueRecord { get; }

        /// <summary>
        /// Creates an empty factory
        /// </summary>
        public MultiValueFactory()
        {
            this.ValueRecord = new MultiValueCollection(this);
        }

        #region Create

        /// <summary>
        /// Creates a table with three axes and adds it to the record
        /// </summary>
        /// <param name="project">The project the table is created in (gives the global id); may be null</param>
        /// <param name="xAxis">The X axis values, strictly ascending</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="yAxis">The Y axis values, strictly ascending</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="zAxis">The Z axis values, strictly ascending</param>
        /// <param name="unitZ">The unit of the Z axis</param>
        /// <param name="values">The values, X running fastest, then Y, then Z</param>
        /// <param name="canInterpolate">True when lookups interpolate between axis values</param>
        /// <param name="name">The name of the table</param>
        public MultiValueTable CreateValueTable(HierarchicalProjectType project,
            List<double> xAxis, string unitX, List<double> yAxis, string unitY, List<double> zAxis, string unitZ,
            List<double> values, bool canInterpolate, string name)
        {
            var table = new MultiValueTable(xAxis, unitX, yAxis, unitY, zAxis, unitZ, values, canInterpolate, name);
            this.Add(table, ProjectId(project));
            return table;
        }

        /// <summary>
        /// Creates a function field and adds it to the record
        /// </summary>
        /// <param name="project">The project the field is created in (gives the global id); may be null</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="unitZ">The unit of the Z axis</param>
        /// <param name="bounds">The rectangle spanned by the field</param>
        /// <param name="zAxis">The Z values of the layers</param>
        public MultiValueFunction CreateFunction(HierarchicalProjectType project, string name, string unitX, string unitY, string unitZ,
            Rect bounds, List<double> zAxis, List<MultiValueFunctionGraph> graphs)
        {
            if (bounds.IsEmpty)
                throw new ArgumentException("The bounds of a function field may not be empty", nameof(bounds));

            var function = new MultiValueFunction(name, unitX, unitY, unitZ, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom, zAxis, graphs);
            this.Add(function, ProjectId(project));
            return function;
        }

        /// <summary>
        /// Creates a big table and adds it to the record
        /// </summary>
        /// <param name="project">The project the table is created in (gives the global id); may be null</param>
        /// <param name="unitX">The unit of the X axis</param>
        /// <param name="unitY">The unit of the Y axis</param>
        /// <param name="columnHeaders">One header per column</param>
        /// <param name="rowHeaders">One header per row. When null, the rows get numbered default headers.</param>
        /// <param name="columnValues">The values, one list per row with one value per column. When null, the table
        /// gets a single row of zeros.</param>
        public MultiValueBigTable CreateBigTable(HierarchicalProjectType project, string name, string unitX, string unitY,
            IEnumerable<MultiValueBigTableHeader> columnHeaders, IEnumerable<MultiValueBigTableHeader> rowHeaders = null,
            IEnumerable<IEnumerable<double>> columnValues = null)
        {
            if (columnHeaders == null)
                throw new ArgumentNullException(nameof(columnHeaders));

            var columns = columnHeaders.ToList();
            var values = columnValues == null ?
                new List<List<double>>() { Enumerable.Repeat(0.0, columns.Count).ToList() } :
                columnValues.Select(x => x == null ? null : x.ToList()).ToList();

            List<MultiValueBigTableHeader> rows;
            if (rowHeaders != null)
                rows = rowHeaders.ToList();
            else
                rows = values.Select((x, i) => new MultiValueBigTableHeader(string.Format(Lang.CM_MBT_DEFAULT_ROW_FORMAT, i), Lang.CM_MV_DEFAULT_UNIT)).ToList();

            var table = new MultiValueBigTable(name, unitX, unitY, columns, rows, values);
            this.Add(table, ProjectId(project));
            return table;
        }

        #endregion

        #region Record management

        /// <summary>
        /// Adds an existing field (for example a clone) to the record. A field without id gets a new one; a field whose id
        /// is already taken in this record gets a new one as well.
        /// </summary>
        /// <param name="field">The field to add</param>
        public void Add(MultiValue field)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));
            this.ValueRecord.Add(field);
        }

        /// <summary>
        /// Removes a field from the record. Pointers into the field keep working but the field is no longer listed.
        /// </summary>
        /// <param name="field">The field to remove</param>
        /// <returns>True when the field was in the record</returns>
        public bool Remove(MultiValue field)
        {
            if (field == null)
                return false;
            return this.ValueRecord.Remove(field);
        }

        /// <summary>
        /// Copies a field and adds the copy to the record. The copy is named with <see cref="Lang.CM_MV_COPY_NAME_FORMAT"/>.
        /// </summary>
        /// <param name="field">The field to copy</param>
        public MultiValue CopyRecord(MultiValue field)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));

            var copy = field.Clone();
            copy.Name = string.Format(Lang.CM_MV_COPY_NAME_FORMAT, field.Name);
            copy.GlobalID = field.GlobalID;
            this.ValueRecord.Add(copy);
            return copy;
        }

        /// <summary>
        /// Finds a field by its id
        /// </summary>
        /// <returns>The field, or null when no field of the record has that id</returns>
        public MultiValue GetByID(long id)
        {
            return this.ValueRecord.FirstOrDefault(x => x.ID == id);
        }

        /// <summary>
        /// Returns a snapshot of the record
        /// </summary>
        /// <param name="componentFactory">The components of the project. Fields referenced by its parameters come first,
        /// the other fields follow in record order.</param>
        public List<MultiValue> GetCurrentRecord(ComponentFactoryType componentFactory)
        {
            var used = GetUsedValueFields(componentFactory?.ComponentRecord);
            return this.ValueRecord.Where(x => used.Contains(x)).Concat(this.ValueRecord.Where(x => !used.Contains(x))).ToList();
        }

        /// <summary>
        /// Removes the fields that no parameter of the given components points into
        /// </summary>
        /// <param name="componentFactory">The components of the project</param>
        /// <param name="candidates">The fields to check. When null or empty, every field of the record is checked.</param>
        public List<MultiValue> RemoveUnused(ComponentFactoryType componentFactory, IEnumerable<MultiValue> candidates)
        {
            var used = GetUsedValueFields(componentFactory?.ComponentRecord);
            var check = candidates == null ? new List<MultiValue>() : candidates.ToList();
            if (check.Count == 0)
                check = this.ValueRecord.ToList();

            var removed = check.Where(x => x != null && !used.Contains(x) && this.ValueRecord.Contains(x)).Distinct().ToList();
            foreach (var field in removed)
                this.ValueRecord.Remove(field);
            return removed;
        }

        /// <summary>
        /// Removes all fields and resets the id counter
        /// </summary>
        public void ClearRecord()
        {
            this.ValueRecord.Clear();
            this.nextId = 1;
        }

        /// <summary>
        /// Collects the fields that parameters of the given components (including all sub-components) point into
        /// </summary>
        /// <param name="components">The components; null gives an empty set</param>
        public static HashSet<MultiValue> GetUsedValueFields(IEnumerable<ComponentType> components)
        {
            var result = new HashSet<MultiValue>();
            if (components == null)
                return result;

            foreach (var component in components.SelectMany(ComponentStructure.GetSubtree))
            {
                foreach (var parameter in component.ContainedParameters.Values)
                {
                    var field = parameter?.MultiValuePointer?.ValueField;
                    if (field != null)
                        result.Add(field);
                }
            }
            return result;
        }

        #endregion

        private void Add(MultiValue field, Guid projectId)
        {
            field.GlobalID = projectId;
            this.ValueRecord.Add(field);
        }

        private static Guid ProjectId(HierarchicalProjectType project)
        {
            return project == null ? Guid.Empty : project.GlobalID;
        }

        /// <summary>
        /// Called by <see cref="ValueRecord"/> for every field that enters it
        /// </summary>
        private void Register(MultiValue field)
        {
            if (field == null)
                throw new ArgumentNullException(nameof(field));
            if (field.Factory == this && this.ValueRecord.Contains(field))
                throw new ArgumentException("The field is already part of this record", nameof(field));
            if (field.Factory != null && field.Factory != this)
                throw new ArgumentException("The field belongs to another record", nameof(field));

            if (field.ID <= 0 || this.ValueRecord.Any(x => x.ID == field.ID))
                field.ID = this.nextId;
            this.nextId = Math.Max(this.nextId, field.ID + 1);
            field.Factory = this;
        }
    }
}
