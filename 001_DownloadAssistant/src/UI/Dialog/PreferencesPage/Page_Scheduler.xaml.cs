using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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
}
