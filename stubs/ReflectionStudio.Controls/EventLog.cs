// Stand-in for the host program's event log: a list of every message it receives.
using System;
using ReflectionStudio.Core.Events;

namespace IntexReportStudio.UserControls
{
    public class EventLog : System.Windows.Controls.ListBox
    {
        public void OnMessage(object sender, MessageEventArgs e)
        {
            // Messages come from the worker thread too, so they are added on the UI thread.
            Dispatcher.BeginInvoke(new Action(() => Items.Add(e.Message)));
        }
    }
}
