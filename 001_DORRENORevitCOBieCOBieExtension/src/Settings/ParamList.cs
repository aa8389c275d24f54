using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// The instance or the type parameters of one category.
    /// </summary>
    [DebuggerDisplay("{ParamType} : {Params.Count}")]
    public class ParamList : NotifyBase
    {
        public enum ParameterTypes
        {
            Instance,
            Type
        }

        private bool _isExpanded;

        public ParameterTypes ParamType { get; }

        public ObservableCollection<ParameterData> Params { get; }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool HasParams
        {
            get { return Params.Count > 0; }
        }

        /// <summary>
        /// True if any parameter is checked; setting checks or unchecks all of them.
        /// </summary>
        public bool IsChecked
        {
            get { return Params.FirstOrDefault(x => x.IsChecked) != null; }
            set
            {
                foreach (var p in Params)
                {
                    p.IsChecked = value;
                }
            }
        }

        /// <summary>
        /// Dirty if any parameter is dirty; setting pushes the value to every parameter.
        /// </summary>
        public bool IsDirty
        {
            get { return Params.FirstOrDefault(x => x.IsDirty) != null; }
            set
            {
                foreach (var p in Params)
                {
                    p.IsDirty = value;
                }
            }
        }

        public ParamList(ParameterTypes paramType)
        {
            ParamType = paramType;
            Params = new ObservableCollection<ParameterData>();
            Params.CollectionChanged += ColChange;
        }

        private ParamList(ParamList cloneBase) : this(cloneBase.ParamType)
        {
            _isExpanded = cloneBase._isExpanded;
            foreach (var p in cloneBase.Params)
            {
                Params.Add(p.Clone());
            }
        }

        public ParamList Clone()
        {
            return new ParamList(this);
        }

        private void ColChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (ParameterData p in e.NewItems)
                {
                    p.PropertyChanged += PropChange;
                }
            }
            OnPropertyChanged(nameof(HasParams));
            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// A parameter's check change changes this list's aggregate, which CategoryParameterData
        /// listens for under the same name.
        /// </summary>
        private void PropChange(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsChecked))
                OnPropertyChanged(nameof(IsChecked));
        }
    }
}
