using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DownloadAssistant.ViewModel;

namespace DownloadAssistant.UI.Dialog.PreferencesPage
{
    /// <summary>
    /// Holds one scheduler entry: a weekday name with an index and a value, all set at
    /// construction.
    /// </summary>
    internal class TempSchData
    {
        public TempSchData(string weekDay, int index, int value)
        {
            this.WeekDay = weekDay;
            this.Index = index;
            this.Value = value;
        }

        public string WeekDay { get; set; }
        public int Index { get; set; }
        public int Value { get; set; } 
    }

    /// <summary>
    /// Interaction logic for Page_Scheduler.xaml
    /// </summary>
    public partial class Page_Scheduler : UserControl
    {
        /// <summary>
        /// A cell holds 0 (full speed), 1 (limited to the scheduler's speeds) or 2 (stopped).
        /// </summary>
        private const Int32 ScheValueCount = 3;

        /// <summary>
        /// Scheduler page; its DataContext is PreferenceVM.SchedulerData.
        /// </summary>
        public Page_Scheduler()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Moves the clicked hour cell on to its next value, back to 0 after the last one.
        /// </summary>
        private void On_ScheCell_Click(object sender, RoutedEventArgs e)
        {
            ScheHourDataVM cell = (sender as Button).DataContext as ScheHourDataVM;
            cell.Value = (cell.Value + 1) % ScheValueCount;
        }
    }
}
