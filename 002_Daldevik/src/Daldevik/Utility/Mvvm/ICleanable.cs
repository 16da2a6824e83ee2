using System;

namespace Daldevik.Utility.Mvvm
{
    /// <summary>
    /// Implemented by objects that release their state when the given event is raised.
    /// </summary>
    interface ICleanable
    {
        void Clean(object sender, EventArgs e);
    }
}
