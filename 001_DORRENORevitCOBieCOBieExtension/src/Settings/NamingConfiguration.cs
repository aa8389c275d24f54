using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// How the exported name of one kind of element is put together: its fields in order, joined by
    /// the separator when UseSeparator is set.
    /// </summary>
    [DebuggerDisplay("{NamingType} Dirty={IsDirty}")]
    public class NamingConfiguration : NotifyBase
    {
        #region Fields
        private bool _dirty;
        private bool _useSeparator = true;
        private string _separator = "_";
        #endregion

        #region Properties
        public Enums.NamingTypes NamingType { get; }

        /// <summary>
        /// Adding, removing or moving a field, or changing one, marks the configuration dirty.
        /// </summary>
        public ObservableCollection<NamingFieldData> Fields { get; }

        public bool UseSeparator
        {
            get { return _useSeparator; }
            set
            {
                if (_useSeparator == value) return;
                _useSeparator = value;
                _dirty = true;
                OnPropertyChanged("UseSeparator");
            }
        }

        public string Separator
        {
            get { return _separator; }
            set
            {
                if (_separator == value) return;
                _separator = value;
                _dirty = true;
                OnPropertyChanged("Separator");
            }
        }

        public bool IsDirty { get { return _dirty; } }

        /// <summary>
        /// Display texts of every name field in enum declaration order, so list position matches
        /// the order of Enums.NameFields, as with the option lists of SettingsGeneral.
        /// </summary>
        public List<string> FieldOptions
        {
            get { return Enum.GetValues(typeof(Enums.NameFields)).Cast<Enums.NameFields>().Select(x => Enums.GetDisplayValue(x)).ToList(); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with the default fields of the naming type. Every slot the version 1 settings
        /// import fills exists; a slot it fills only on request starts as NA.
        /// </summary>
        public NamingConfiguration(Enums.NamingTypes namingType)
        {
            NamingType = namingType;
            Fields = new ObservableCollection<NamingFieldData>();
            Fields.CollectionChanged += FieldsChanged;
            switch (namingType)
            {
                case Enums.NamingTypes.Spaces:
                    AddDefaults(Enums.NameFields.Number, Enums.NameFields.NA);
                    break;
                case Enums.NamingTypes.Types:
                    AddDefaults(Enums.NameFields.Family, Enums.NameFields.Type, Enums.NameFields.NA);
                    break;
                case Enums.NamingTypes.Components:
                    AddDefaults(Enums.NameFields.RevitCategory, Enums.NameFields.ElementId);
                    break;
                case Enums.NamingTypes.Systems:
                    AddDefaults(Enums.NameFields.SystemName, Enums.NameFields.NA);
                    break;
            }
            _dirty = false;
        }
        #endregion

        #region Methods
        public void Clean()
        {
            _dirty = false;
        }

        /// <summary>
        /// A copy with its own fields, carrying this configuration's dirty state.
        /// </summary>
        public NamingConfiguration Clone()
        {
            var clone = new NamingConfiguration(NamingType);
            clone.Fields.Clear();
            foreach (NamingFieldData field in Fields)
            {
                clone.Fields.Add(field.Clone());
            }
            clone.UseSeparator = UseSeparator;
            clone.Separator = Separator;
            clone._dirty = _dirty;
            return clone;
        }

        private void AddDefaults(params Enums.NameFields[] fields)
        {
            foreach (Enums.NameFields field in fields)
            {
                Fields.Add(new NamingFieldData() { FieldValue = field });
            }
        }

        private void FieldsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (NamingFieldData field in e.NewItems)
                {
                    field.PropertyChanged += FieldChanged;
                }
            }
            _dirty = true;
        }

        private void FieldChanged(object sender, PropertyChangedEventArgs e)
        {
            _dirty = true;
        }
        #endregion
    }
}
