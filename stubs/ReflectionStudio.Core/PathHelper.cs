// Stand-in for the host program's PathHelper: the folder the program runs from.
using System;

namespace ReflectionStudio.Core
{
    public static class PathHelper
    {
        public static string ApplicationPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }
}
