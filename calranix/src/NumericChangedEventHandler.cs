/*
 * Declares a handler signature receiving the sender object and NumericEventArgs.
 */
using System;

namespace calranix
{
    public delegate void NumericChangedEventHandler(Object sender, NumericEventArgs e);
}
