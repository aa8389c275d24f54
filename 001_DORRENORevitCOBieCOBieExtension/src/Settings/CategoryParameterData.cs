/*
 * Stores, for one Revit built-in category, its parameters split into an Instance list and a Type
 * list, and rolls their state up for a bound UI. Each list added to ParamLists has its
 * PropertyChanged hooked, so a change to a child's IsChecked is raised again here. AddParameter
 * files a parameter by instance or type and skips names already in that list. Clone builds a copy
 * through the private constructor, which wires handlers the same way and clones every list.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    [DebuggerDisplay("{CatName} : {Cat}")]
    public class CategoryParameterData : NotifyBase
    {
        private bool _isExpanded;

        public ObservableCollection<ParamList> ParamLists { get; set; }

        public BuiltInCategory Cat { get; set; }

        public string CatName { get; set; }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Returning early on an equal value keeps bindings from getting a change notice
                // when nothing changed.
                if (_isExpanded == value) return;
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// True if any PL contains any params
        /// </summary>
        public bool HasParameters
        {
            get
            {
                // False when ParamLists is empty; true as soon as one list reports HasParams.
                return ParamLists.FirstOrDefault((x) => x.HasParams) != null;
            }
        }

        /// <summary>
        /// True if any PL is checked
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return ParamLists.FirstOrDefault((x) => x.IsChecked) != null;
            }
            set
            {
                // Setting pushes one value into every list, while the getter is true if at least
                // one list is checked, so with no lists it stays false.
                foreach (var pl in ParamLists)
                {
                    pl.IsChecked = value;
                }
            }
        }

        public bool IsDirty
        {
            get
            {
                return ParamLists.FirstOrDefault((x) => x.IsDirty) != null;
            }
            set
            {
                foreach (var pl in ParamLists)
                {
                    pl.IsDirty = value;
                }
            }
        }

        public CategoryParameterData(BuiltInCategory c)
        {
            Cat = c;
            ParamLists = new ObservableCollection<ParamList>();

            // Subscribing before any Add means every list added later gets its PropertyChanged
            // hooked in ColChange.
            ParamLists.CollectionChanged += ColChange;

        }

        private CategoryParameterData(CategoryParameterData cloneBase)
        {
            Cat = cloneBase.Cat;
            CatName = cloneBase.CatName;
            ParamLists = new ObservableCollection<ParamList>();

            ParamLists.CollectionChanged += ColChange;

            foreach (var pl in cloneBase.ParamLists)
            {
                // Lists are cloned rather than shared, so edits to the copy's lists don't reach
                // the source.
                ParamLists.Add(pl.Clone());
            }
        }

        public CategoryParameterData Clone()
        {
            return new CategoryParameterData(this);
        }

        public void AddParameter(Parameter p, bool isInstance)
        {
            ParamList.ParameterTypes targetType = isInstance ? ParamList.ParameterTypes.Instance : ParamList.ParameterTypes.Type;

            // The first list with a matching ParamType is reused; a list of that kind is created
            // only when none exists yet.
            var pl = ParamLists.FirstOrDefault((x) => x.ParamType == targetType);
            if (pl == null)
            {
                pl = new ParamList(targetType);
                ParamLists.Add(pl);
            }
            // Names are unique only within the chosen list, so one name can still appear in both
            // the Instance and Type lists.
            var searchName = p.Definition.Name;
            
                //unique
            if (pl.Params.FirstOrDefault((x) => x.ParamName == searchName) == null)
                    pl.Params.Add(new ParameterData(p, isInstance));
        }

        private void ColChange(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Removals and resets carry no NewItems, so only additions are handled.
            if (e.NewItems == null) return;
            foreach (ParamList pl in e.NewItems)
            {
                pl.PropertyChanged += PropChange;
            }
        }

        private void PropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only IsChecked is forwarded; a child's IsDirty changes raise nothing here.
            if (e.PropertyName == nameof(IsChecked))
                OnPropertyChanged(nameof(IsChecked));
        }
    }
}
