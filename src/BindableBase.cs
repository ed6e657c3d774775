/*
 * Lets derived classes raise PropertyChanged from setters by routing writes through SetProperty,
 * which skips both storing and notifying when the value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PLMusicFileCollecter
{
    /// <summary>
    /// INotifyPropertyChangedの実装を簡単にする基本クラス
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Static object.Equals treats two nulls as equal, so a null-to-null write raises
            // nothing.
            if (Equals(storage, value)) return;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
