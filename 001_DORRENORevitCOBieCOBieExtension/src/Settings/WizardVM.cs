using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;

namespace DORRENO.Revit.COBie.COBieExtension.Settings
{
    /// <summary>
    /// Holds a document's settings and, for the settings wizard, its pages. The exporter reads the
    /// settings through SettingMgr many times, so the pages (WPF controls) are built only on the
    /// first read of Pages or CurrentPage.
    /// </summary>
    [DebuggerDisplay("{_current}")]
    public class WizardVM : NotifyBase
    {
        #region fields
        private static readonly SharedData.Pages[] PageOrder = (SharedData.Pages[])Enum.GetValues(typeof(SharedData.Pages));

        private SettingManager _mgr;
        private ObservableCollection<SettingPage> _pages;
        private SharedData.Pages _current = SharedData.Pages.General;
        #endregion

        #region properties
        /// <summary>
        /// Replacing the manager (an import) drops the built pages, so the next read builds them
        /// bound to the new manager's settings; the current page stays.
        /// </summary>
        public SettingManager SettingMgr
        {
            get { return _mgr; }
            set
            {
                _mgr = value;
                if (_pages != null)
                {
                    _pages = null;
                    OnPropertyChanged("Pages");
                    OnPropertyChanged("CurrentPage");
                }
            }
        }

        /// <summary>
        /// One page per SharedData.Pages value, in that order.
        /// </summary>
        public ObservableCollection<SettingPage> Pages
        {
            get
            {
                if (_pages == null)
                {
                    _pages = new ObservableCollection<SettingPage>();
                    foreach (SharedData.Pages page in PageOrder)
                    {
                        SettingPage sp = new SettingPage(page, _mgr);
                        sp.isSelected = (page == _current);
                        _pages.Add(sp);
                    }
                }
                return _pages;
            }
        }

        /// <summary>
        /// The page shown; setting it selects that page.
        /// </summary>
        public SettingPage CurrentPage
        {
            get { return Pages.First(x => x.Page == _current); }
            set { if (value != null) SelectPage(value.Page); }
        }

        public bool BackAvailable
        {
            get { return Array.IndexOf(PageOrder, _current) > 0; }
        }

        public bool ForwardAvailable
        {
            get { return Array.IndexOf(PageOrder, _current) < PageOrder.Length - 1; }
        }
        #endregion

        #region constructors
        public WizardVM() : this(new SettingManager())
        {
        }

        public WizardVM(SettingManager mgr)
        {
            _mgr = mgr;
        }
        #endregion

        #region methods
        /// <summary>
        /// Loads the settings of a document: the parameter lists first, since the stored XML only
        /// checks parameters already listed, then the stored XML, then the document's category
        /// names. What was loaded counts as saved.
        /// </summary>
        public void Initialize(Document doc, string storedXml, COBieXS docXS, ParameterMap docParameterMap)
        {
            SettingMgr.InitializeAttributes(doc, docXS, docParameterMap);
            SettingMgr.SetFromXml(storedXml);
            SettingMgr.General.UpdateCategoryNames(doc);
            SettingMgr.Clean();
        }

        public void NextPage()
        {
            if (ForwardAvailable) SelectPage(PageOrder[Array.IndexOf(PageOrder, _current) + 1]);
        }

        public void PreviousPage()
        {
            if (BackAvailable) SelectPage(PageOrder[Array.IndexOf(PageOrder, _current) - 1]);
        }

        /// <summary>
        /// Makes the page current and the only selected one.
        /// </summary>
        public void SelectPage(SharedData.Pages page)
        {
            _current = page;
            if (_pages != null)
            {
                foreach (SettingPage sp in _pages)
                {
                    sp.isSelected = (sp.Page == page);
                }
            }
            OnPropertyChanged("CurrentPage");
        }
        #endregion
    }
}
