/*
 * A WPF progress window. UpdateProgress sets the bar value and the step text through the window's
 * Dispatcher, using delegates bound in the constructor to the SetValue methods of PB_Main and
 * Tbl_CurrentStep.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DORRENO.Revit.COBie.COBieExtension
{
    /// <summary>
    /// Interaction logic for Dlg_Progress.xaml
    /// </summary>
    public partial class Dlg_Progress : Window
    {
        #region Methods

        #region Update

        public void UpdateProgress(double stepPct, string curStep)
        {
            // Dispatcher.Invoke is synchronous, so each call returns only after the value has been
            // set on the window's own thread, at Background priority.
            this.Dispatcher.Invoke(updatePB, DispatcherPriority.Background, ProgressBar.ValueProperty, stepPct);
            this.Dispatcher.Invoke(updateCS, DispatcherPriority.Background, TextBlock.TextProperty, curStep);
            
        }
        private delegate void UpdateProgressBarDelegate(System.Windows.DependencyProperty dp, Object value);
        private UpdateProgressBarDelegate updatePB;
        private delegate void UpdateCurrentStepDelegate(System.Windows.DependencyProperty dp, Object value);
        private UpdateCurrentStepDelegate updateCS;
      
        #endregion

        #endregion

        #region Constructor

        public Dlg_Progress()
        {
            InitializeComponent();
            // The delegates exist only after InitializeComponent has created the controls, so
            // UpdateProgress must not be called before construction finishes.
            updatePB = new UpdateProgressBarDelegate(PB_Main.SetValue);
            updateCS = new UpdateCurrentStepDelegate(Tbl_CurrentStep.SetValue);
        }
        
        #endregion
    }
}
