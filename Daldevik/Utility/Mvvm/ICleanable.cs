/*
 * Internal contract whose Clean method has the standard event-handler signature.
 */
using System;

namespace Daldevik.Utility.Mvvm
{
    interface ICleanable
    {
        void Clean(object sender, EventArgs e);
    }
}
