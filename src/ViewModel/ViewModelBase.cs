/*
 * Gives view models the bindable model base plus an empty, overridable Dispose.
 */
using System;
using IRwin.Models;
using NLog;
using System.Collections.Concurrent;

namespace IRwin.ViewModel
{
    abstract class ViewModelBase : BindableModelBase, IDisposable
    {
        public virtual void Dispose()
        {
        }
    }
}
