using System.ComponentModel;

namespace LORRIVEX.Core.Interfaces
{
    /// <summary>
    /// Interface for entitys with an ID
    /// </summary>
    public interface IEntity<TKey>: INotifyPropertyChanged
    {

        TKey RecordId { get; set; }
        /// <summary>
        /// Implementers decide whether to clear this flag after persisting.
        /// </summary>
        bool IsModified { get; set; }
    }
}
