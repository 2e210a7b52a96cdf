using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ParameterStructure.Component
{
    /// <summary>
    /// Base class of the named objects of the component model: a name, a description and an id, with change
    /// notification.
    /// </summary>
    public abstract class SimObject : INotifyPropertyChanged
    {
        private string name = string.Empty;
        /// <summary>
        /// The name of the object
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.NotifyPropertyChanged(nameof(Name));
                }
            }
        }

        private string description = string.Empty;
        /// <summary>
        /// A free text describing the object
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        private SimObjectId id = SimObjectId.Empty;
        /// <summary>
        /// The id of the object. Changes raise PropertyChanged for "ID" and for "Id".
        /// </summary>
        public SimObjectId ID
        {
            get { return this.id; }
            internal set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.NotifyPropertyChanged(nameof(ID));
                    this.NotifyPropertyChanged("Id");
                }
            }
        }

        /// <inheritdoc/>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event
        /// </summary>
        /// <param name="propertyName">Name of the changed property</param>
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
