/*
 * A store resource; both implementations here raise PropertyChanged on every IsLaunching set, and
 * watchers of launch state rely on that event.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Dazzle.Model
{
    /// <summary>
    /// A resource published by a store.
    /// </summary>
    public interface IResource : INotifyPropertyChanged
    {
        IProvider Provider { get; }
        IList<string> PublishedCategories { get; }
        string StartmenuFolder { get; }
        string FriendlyName { get; }
        bool IsLaunching { get; set; }
        string ErrorDetails { get; set; }
    }
}
