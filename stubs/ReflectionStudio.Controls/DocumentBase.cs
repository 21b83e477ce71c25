// Stand-in for the host program's document base class: a UserControl with a title that the
// host sets up with its connection and user.
using System.Collections.Generic;

namespace ReflectionStudio.Components.UserControls
{
    public class DocumentBase : System.Windows.Controls.UserControl
    {
        public string Title { get; set; }
        protected Dictionary<string, object> Parameters { get; private set; }

        public virtual void SetUp(Dictionary<string, object> dicParamater)
        {
            Parameters = dicParamater;
        }
    }
}
