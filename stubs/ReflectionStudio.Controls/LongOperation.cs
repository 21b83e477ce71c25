// Stand-in for the host program's LongOperation: shows the wait cursor and the text while it lives.
using System;
using ReflectionStudio.Core.Events;

namespace ReflectionStudio.Core.Helpers
{
    public class LongOperation : IDisposable
    {
        private System.Windows.FrameworkElement element;
        private System.Windows.Input.Cursor cursor;

        public LongOperation(System.Windows.FrameworkElement element, string text)
        {
            this.element = element;
            cursor = element.Cursor;
            element.Cursor = System.Windows.Input.Cursors.Wait;
            EventDispatcher.Instance.RaiseStatus(text, StatusEventType.StartOp);
        }
        public void Dispose()
        {
            element.Cursor = cursor;
        }
    }
}
